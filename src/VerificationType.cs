/*
 * Two verification kinds, AllCombination and StackedChoed, valued 0 and 1.
 */
using System.Windows;


namespace NekoChord
{
    #region VerificationType列挙型

    public enum VerificationType
    {
        AllCombination,

        StackedChoed
    }

    #endregion
}
