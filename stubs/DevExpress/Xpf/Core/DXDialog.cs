// Stand-in for DevExpress.Xpf.Core.DXDialog (DevExpress WPF, not on NuGet): only the type,
// which Helpers/HelpProvider.cs tests for when it looks for a help topic inside a dialog.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public class DXDialog : Window
    {
    }
}
