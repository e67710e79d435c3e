

/*
 * Two loop choices, Release and Continue, valued 0 and 1.
 */
namespace NekoChord
{
    #region LoopType列挙型

    public enum LoopType
    {
        Release,

        Continue
    }

    #endregion
}
