// Stand-in for DevExpress.Mvvm.UI.LayoutTreeHelper (DevExpress WPF, not on NuGet): only GetVisualChildren,
// which Helpers/HelpProvider.cs uses to walk down a dialog's visual tree to the element holding the help topic.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Mvvm.UI
{
    public static class LayoutTreeHelper
    {
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var descendant in GetVisualChildren(child))
                    yield return descendant;
            }
        }
    }
}
