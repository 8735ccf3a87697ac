using System.Windows;

namespace obraRen
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
    }
}
