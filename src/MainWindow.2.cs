namespace NekoChord
{
    public partial class MainWindow
    {
        internal static AppModel Model;
        internal static MainWindow Instance;
    }
}
