/*
 * Two tuning choices, Hz440 and Hz442, valued 0 and 1.
 */
namespace NekoChord
{
    #region TuningMode列挙型

    public enum TuningMode
    {
        Hz440,

        Hz442
    }

    #endregion
}
