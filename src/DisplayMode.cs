/*
 * Four display choices, Intersect, Stacked, Union and Disable, valued 0 to 3.
 */
namespace NekoChord
{
    #region DisplayMode列挙型

    public enum DisplayMode
    {
        Intersect,

        Stacked,

        Union,

        Disable
    }
    #endregion
}
