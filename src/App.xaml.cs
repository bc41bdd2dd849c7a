using System.Windows;

namespace WFS_Commander
{
    /// <summary>
    /// Starts the program: App.xaml opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
