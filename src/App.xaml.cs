using System.Windows;
using System.IO.Ports;
using System.Security;

namespace VSMD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
       
    }
}
