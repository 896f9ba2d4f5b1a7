// Stand-in for the XAML Islands host of the Windows Community Toolkit (package
// Microsoft.Toolkit.Wpf.UI.XamlHost), which no registry here serves. A plain WPF element that
// holds the UWP child the player gives it; hosting and drawing that child on Windows is left to
// the real package.
using System;
using System.Windows.Controls;

namespace Microsoft.Toolkit.Wpf.UI.XamlHost
{
    public class WindowsXamlHostBase : ContentControl
    {
        /// <summary>The UWP element this host shows.</summary>
        protected global::Windows.UI.Xaml.UIElement ChildInternal { get; set; }

        /// <summary>Makes ChildInternal the host's content.</summary>
        protected void SetContent()
        {
            Tag = ChildInternal;
        }
    }
}

namespace Microsoft.Toolkit.Win32.UI.XamlHost
{
    public static class UWPTypeFactory
    {
        /// <summary>Creates a UWP element from its full type name, e.g. "Windows.UI.Xaml.Controls.Grid".</summary>
        public static global::Windows.UI.Xaml.FrameworkElement CreateXamlContentByType(string typeName)
        {
            Type type = typeof(global::Windows.UI.Xaml.FrameworkElement).Assembly.GetType(typeName, true);
            return (global::Windows.UI.Xaml.FrameworkElement)Activator.CreateInstance(type);
        }
    }
}
