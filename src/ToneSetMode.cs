/*
 * Three tone-setting choices, All, KeynoteAndOvertones and DecayCurve, valued 0 to 2.
 */
namespace NekoChord
{
    #region ToneSetModeListbox列挙型

    public enum ToneSetMode
    {
        All,

        KeynoteAndOvertones,

        DecayCurve
    }

    #endregion
}
