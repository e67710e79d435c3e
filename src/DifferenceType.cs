namespace NekoChord
{
    #region DifferenceType列挙型

    /// <summary>
    /// Without explicit values, Added is 0 and Same is 4. Inserting a member renumbers those after
    /// it.
    /// </summary>
    public enum DifferenceType
    {
        /// <summary>
        /// 該当する要素が追加されたことを表します。
        /// </summary>
        Added,

        /// <summary>
        /// 該当する要素が削除されたことを表します。
        /// </summary>
        Removed,

        /// <summary>
        /// 該当する要素に変更が加えられたことを表します。
        /// </summary>
        Modified,

        /// <summary>
        /// 該当する要素が代替されたことを表します。
        /// </summary>
        Replaced,

        /// <summary>
        /// 該当する要素に変更がないことを表します。
        /// </summary>
        Same
    }

    #endregion
}
