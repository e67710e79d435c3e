/*
 * Four part kinds, Melody, Root, Chord and Chorus, valued 0 to 3.
 */
using System.Windows;

namespace NekoChord
{
    #region PartType列挙型

    public enum PartType
    {
        Melody,

        Root,

        Chord,

        Chorus
    }

    #endregion
}
