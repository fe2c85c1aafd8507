using System.Windows;

namespace ProTESTApp
{
    /// <summary>
    /// The client program: it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
