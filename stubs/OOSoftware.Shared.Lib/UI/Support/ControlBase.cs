// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): ControlBase.
// Hides a TabControl's tab headers through WPF's ItemContainerStyle (TabItem Visibility
// Collapsed); the selected tab's content still shows. The callers' imports leave its
// namespace open; it is put in UI.Support.
using System;
using System.Windows;
using System.Windows.Controls;

namespace OOSoftware.Shared.Lib.UI.Support
{
    public static class ControlBase
    {
        public static void HideTabControlHeader(TabControl tabControl)
        {
            ArgumentNullException.ThrowIfNull(tabControl);
            var style = new Style(typeof(TabItem), tabControl.ItemContainerStyle);
            style.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            tabControl.ItemContainerStyle = style;
        }
    }
}
