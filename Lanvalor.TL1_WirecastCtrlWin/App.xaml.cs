using System.Windows;

namespace Lanvalor.TL1_WirecastCtrlWin
{
    /// <summary>
    /// Starts with the main window (StartupUri in App.xaml).
    /// </summary>
    public partial class App : Application
    {
    }
}
