/*
 * Declares InitializeComponent so MainWindow can be used through this interface.
 */
namespace VSMD
{
    interface IMainWindow
    {
        void InitializeComponent();
    }
}
