namespace NekoChord
{
    #region DetectionMode列挙型

    /// <summary>
    /// 指定した楽曲に適する音調設定方法の種類を表します。
    /// </summary>
    public enum DetectionMode
    {
        /// <summary>
        /// 自動推定を行います。
        /// </summary>
        Auto,

        /// <summary>
        /// 主音を長調の主音とみなし、長音階に基づいて音調設定を行います。
        /// </summary>
        Major,

        /// <summary>
        /// 主音を短調の主音とみなし、自然短音階に基づいて音調設定を行います。
        /// </summary>
        Minor,
    }
    
    #endregion
}
