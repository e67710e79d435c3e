namespace NekoChord
{
    /// <summary>
    /// Test helper: the program keeps its model in the WPF main window; the linked logic files
    /// read it from here.
    /// </summary>
    public partial class MainWindow
    {
        internal static AppModel Model;
    }
}
