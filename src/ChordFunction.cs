/*
 * Four chord roles, Tonic, SubDominant, Dominant and Non, valued 0 to 3.
 */
namespace NekoChord
{
    #region ChordFunction列挙型

    public enum ChordFunction
    {
        Tonic,
        SubDominant,
        Dominant,
        Non
    }

    #endregion
}
