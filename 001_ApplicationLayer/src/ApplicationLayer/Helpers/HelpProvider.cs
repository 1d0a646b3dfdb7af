/*
 * Routes the WPF Help command to a help file or an online help address. When the type is first
 * used, it registers a Help binding for every FrameworkElement; that binding reads the attached
 * HelpTopic, ModuleCode, ModuleVersion and ProductLine values from the sender and passes them to
 * ShowHelpTopic. ShowHelpTopic fills missing values from the static defaults, rewrites one group
 * of topic codes by product line or module, and then opens either a URL or Helpfile.
 * SdcHelpProvider builds the same URL shape for Windows Forms controls, and VisualTreeExtensions
 * finds a topic set on a child of DevExpress dialogs.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public class HelpProvider
    {
        /// <summary>
        /// An explicit static constructor runs only when HelpProvider is first touched, for example
        /// by setting an attached property. Until then, F1 has no binding.
        /// </summary>
        static HelpProvider()
        {
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
        }

        /// <summary>
        /// Help.ShowHelp receives the topic as a topic id through this navigator.
        /// </summary>
        private static System.Windows.Forms.HelpNavigator navigator = System.Windows.Forms.HelpNavigator.TopicId;

        /// <summary>
        /// These static values are process-wide defaults; OnlineHelp decides between a URL and the
        /// Helpfile path.
        /// </summary>
        public static string Helpfile;
        public static bool OnlineHelp = false;
        public static string ProductLine;

        public static string ModuleCode;
        public static string ModuleVersion;

        /// <summary>
        /// The property for HelpTopic is registered under the name "HelpString", not "HelpTopic".
        /// </summary>
        public static readonly DependencyProperty HelpTopicProperty = DependencyProperty.RegisterAttached("HelpString", typeof(string), typeof(HelpProvider));
        public static readonly DependencyProperty ModuleCodeProperty = DependencyProperty.RegisterAttached("ModuleCode", typeof(string), typeof(HelpProvider));
        public static readonly DependencyProperty ModuleVersionProperty = DependencyProperty.RegisterAttached("ModuleVersion", typeof(string), typeof(HelpProvider));
        public static readonly DependencyProperty ProductLineProperty = DependencyProperty.RegisterAttached("ProductLine", typeof(string), typeof(HelpProvider));



        /// <summary>
        /// Explicit arguments take precedence over the static defaults; moduleV replaces
        /// ModuleVersion only when building the online URL.
        /// </summary>
        public static void ShowHelpTopic(string helpTopic, string moduleC = null, string moduleV = null, string moduleP = null)
        {
            string moduleCode = moduleC ?? ModuleCode, productLine = moduleP ?? ProductLine;
            // For these five codes, the final topic is chosen by context. Product line "ERP" maps
            // any of them to 143500; otherwise module fp, hm, fk or mk picks 143501 to 143504. Any
            // other module keeps the topic as given.
            if (helpTopic == "143500" || helpTopic == "143501" || helpTopic == "143502" || helpTopic == "143503" || helpTopic == "143504")
            {
                if (productLine == "ERP")
                    helpTopic = "143500";
                else if (moduleCode == "fp")
                    helpTopic = "143501";
                else if (moduleCode == "hm")
                    helpTopic = "143502";
                else if (moduleCode == "fk")
                    helpTopic = "143503";
                else if (moduleCode == "mk")
                    helpTopic = "143504";
            }
            else
            {
                // Outside that group, the static ModuleCode and ProductLine are ignored; only
                // explicit arguments or these fixed values are used.
                moduleCode = moduleC ?? "ede";
                productLine = moduleP ?? "Lorvomex";
                // This writes the static ModuleVersion, so the fallback persists for later calls
                // and for the SdcHelpProvider-style URL.
                if (string.IsNullOrEmpty(ModuleVersion))
                    ModuleVersion = "2021";
            }


            string helpPath;
            // Online help joins base URL, module code, product line, version and topic with
            // slashes. For example, with no arguments and a topic outside the group, this gives
            // base/ede/Lorvomex/2021/topic.
            if (ApplicationLayer.Helpers.HelpProvider.OnlineHelp)
                helpPath = String.Join("/", GetHelpURL(), moduleCode, productLine, (moduleV != null? moduleV:ModuleVersion), helpTopic);
            else
                helpPath = ApplicationLayer.Helpers.HelpProvider.Helpfile;

            // With offline help and no Helpfile set, nothing is shown and no error is raised.
            if (!string.IsNullOrEmpty(helpPath))
                System.Windows.Forms.Help.ShowHelp(null, helpPath, ApplicationLayer.Helpers.HelpProvider.navigator, helpTopic);
        }

        /// <summary>
        /// CanExecute is only ever set to true here; an element without a topic leaves the routed
        /// default in place.
        /// </summary>
        private static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (GetHelpTopic(sender as FrameworkElement) != null)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Attached values missing on the sender arrive as null and fall back inside ShowHelpTopic.
        /// </summary>
        private static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowHelpTopic(GetHelpTopic(sender as FrameworkElement), GetModuleCode(sender as FrameworkElement), GetModuleVersion(sender as FrameworkElement), GetProductLine(sender as FrameworkElement));
        }

        /// <summary>
        /// The HelpURL app setting overrides the built-in base address; an empty or missing setting
        /// uses the default.
        /// </summary>
        private static string GetHelpURL()
        {
            string url = System.Configuration.ConfigurationManager.AppSettings.Get("HelpURL");
            if (string.IsNullOrEmpty(url))
                url = "https://help-portal.example/Help";

            return url;
        }


        /// <summary>
        /// Resets the static ProductLine to "-", which matches none of the checks in ShowHelpTopic.
        /// </summary>
        public static void SetProductLine()
        {
            ProductLine = "-";
        }


        #region Attached

        /// <summary>
        /// DevExpress dialogs do not carry the topic themselves, so it is looked up on the dialog
        /// or its visual children.
        /// </summary>
        public static string GetHelpTopic(DependencyObject obj)
        {
            if (obj is DXDialogWindow || obj is DXDialog)
            {
                return VisualTreeExtensions.FindAttachedPropertyValueDown<string>(obj, HelpTopicProperty);
            }

            return (string)obj.GetValue(HelpTopicProperty);
        }

        public static void SetHelpTopic(DependencyObject obj, string value)
        {
            obj.SetValue(HelpTopicProperty, value);
        }

        public static string GetModuleCode(DependencyObject obj)
        {
            return (string)obj.GetValue(ModuleCodeProperty);
        }

        public static void SetModuleCode(DependencyObject obj, string value)
        {
            obj.SetValue(ModuleCodeProperty, value);
        }
        public static string GetModuleVersion(DependencyObject obj)
        {
            return (string)obj.GetValue(ModuleVersionProperty);
        }

        public static void SetModuleVersion(DependencyObject obj, string value)
        {
            obj.SetValue(ModuleVersionProperty, value);
        }
        public static string GetProductLine(DependencyObject obj)
        {
            return (string)obj.GetValue(ProductLineProperty);
        }

        public static void SetProductLine(DependencyObject obj, string value)
        {
            obj.SetValue(ProductLineProperty, value);
        }
        #endregion
    }

    /// <summary>
    /// Windows Forms help provider that points HelpNamespace at an online address built from
    /// module, product line, version and the control's keyword.
    /// </summary>
    public class SdcHelpProvider : System.Windows.Forms.HelpProvider
    {
        string helpNamespaceOrg = "https://help-portal.example/Help";
        public string ModuleCode = "ede"; // ede fp hm fk mk
        public string ModuleVersion = "2021";
        public string ProductLine = "Lorvomex";

        /// <summary>
        /// Each lookup rewrites HelpNamespace to base/module/product/version/keyword before
        /// returning the keyword, so the address always matches the control just asked about.
        /// </summary>
        public override string GetHelpKeyword(System.Windows.Forms.Control ctl)
        {
            var helpTopic = base.GetHelpKeyword(ctl);

            if (helpNamespaceOrg != null)
            {
                HelpNamespace = string.Join("/", helpNamespaceOrg, ModuleCode, ProductLine, ModuleVersion, helpTopic);
            }

            return helpTopic;
        }

        public override string GetHelpString(System.Windows.Forms.Control ctl)
        {
            return base.GetHelpString(ctl);
        }

        protected override object GetService(Type service)
        {
            return base.GetService(service);
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }

    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Returns the first non-null value of the property that is of type T, taken from start or
        /// from the children found by WalkDown; otherwise it returns null.
        /// </summary>
        public static T FindAttachedPropertyValueDown<T>(DependencyObject start, DependencyProperty property)
            where T : class
        {
            T result = null;
            WalkDown(start, true, d =>
            {
                object value = d.GetValue(property);
                if (value == null)
                    return false;

                T castValue = value as T;
                if (castValue == null)
                    return false;

                result = castValue;
                return true;
            });
            return result;
        }

        /// <summary>
        /// Tests start first when includeStart is set. Otherwise it returns the first element from
        /// LayoutTreeHelper.GetVisualChildren that satisfies condition, or null.
        /// </summary>
        public static DependencyObject WalkDown(DependencyObject start, bool includeStart, Func<DependencyObject, bool> condition)
        {
            if (includeStart && condition(start))
                return start;

            return LayoutTreeHelper.GetVisualChildren(start).FirstOrDefault(v => condition(v));
        }
    }
}
