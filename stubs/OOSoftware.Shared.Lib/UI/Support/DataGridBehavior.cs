// Stand-in for the maker's shared UI library (OOSoftware.Shared.Lib): DataGridBehavior.
// The attached property Autoscroll: while true, the grid scrolls to its last item whenever
// items are added (hands on to DataGrid.ScrollIntoView). The callers' imports leave its
// namespace open; it is put in UI.Support.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace OOSoftware.Shared.Lib.UI.Support
{
    public static class DataGridBehavior
    {
        public static readonly DependencyProperty AutoscrollProperty =
            DependencyProperty.RegisterAttached(
                "Autoscroll", typeof(bool), typeof(DataGridBehavior),
                new PropertyMetadata(false, OnAutoscrollChanged));

        // The collection handler of each grid, kept so that it can be removed again.
        private static readonly DependencyProperty AutoscrollHandlerProperty =
            DependencyProperty.RegisterAttached(
                "AutoscrollHandler", typeof(NotifyCollectionChangedEventHandler), typeof(DataGridBehavior),
                new PropertyMetadata(null));

        public static bool GetAutoscroll(DataGrid dataGrid)
        {
            return (bool)dataGrid.GetValue(AutoscrollProperty);
        }

        public static void SetAutoscroll(DataGrid dataGrid, bool value)
        {
            dataGrid.SetValue(AutoscrollProperty, value);
        }

        private static void OnAutoscrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dataGrid)
                return;

            INotifyCollectionChanged items = dataGrid.Items;
            var handler = (NotifyCollectionChangedEventHandler)dataGrid.GetValue(AutoscrollHandlerProperty);
            if (handler != null)
            {
                items.CollectionChanged -= handler;
                dataGrid.ClearValue(AutoscrollHandlerProperty);
            }

            if ((bool)e.NewValue)
            {
                handler = (sender, args) =>
                {
                    if (args.Action == NotifyCollectionChangedAction.Add && dataGrid.Items.Count > 0)
                        dataGrid.ScrollIntoView(dataGrid.Items[dataGrid.Items.Count - 1]);
                };
                items.CollectionChanged += handler;
                dataGrid.SetValue(AutoscrollHandlerProperty, handler);
            }
        }
    }
}
