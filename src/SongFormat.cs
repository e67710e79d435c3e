/*
 * Five song forms, Popular through Rondo, valued 0 to 4.
 */
namespace NekoChord
{
    #region SongFormat列挙型

    public enum SongFormat
    {
        Popular,

        OnePart,

        TwoPart,

        ThreePart,

        Rondo,
    }
    #endregion
}
