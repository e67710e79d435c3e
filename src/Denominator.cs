/*
 * Denominator choices whose underlying value equals their number, powers of two through 64.
 */
namespace NekoChord
{
    #region Denominator列挙型

    public enum Denominator
    {
        _1 = 1,
        _2 = 2,
        _4 = 4,
        _8 = 8,
        _16 = 16,
        _32 = 32,
        _64 = 64,
    }

    #endregion
}
