using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SafeEraseGUI.UI.Controls.Support;

/// <summary>
/// Base of the lists whose rows are marked with a check box (DiskPartition rows), with a mark-all
/// check box in the grid's header.
/// </summary>
public class BaseFilesControl : UserControl
{
    /// <summary>
    /// Set while the header box is brought in line with the rows, so that its Checked and Unchecked
    /// events do not mark or unmark all rows.
    /// </summary>
    private bool _updatingMarkAllHeader;

    public SortKeepingDataGrid? SortKeepingDataGrid { get; set; }

    public CheckBox? MarkAllCheckBox { get; set; }

    /// <summary>
    /// The rows of the grid that can be marked.
    /// </summary>
    protected virtual IEnumerable GetFileObjectCollection(IEnumerable fileObjectCollection)
    {
        return fileObjectCollection;
    }

    public virtual void UpdateDataContext()
    {
    }

    /// <summary>
    /// Checks the header box when every row is marked, and unchecks it otherwise.
    /// </summary>
    public void UpdateDataGridMarkAllHeaders()
    {
        if (SortKeepingDataGrid == null || MarkAllCheckBox == null)
            return;

        var rows = GetFileObjectCollection(SortKeepingDataGrid.Items).OfType<DiskPartition>().ToList();
        bool allMarked = rows.Count > 0 && rows.All(row => row.Selected);

        if (MarkAllCheckBox.IsChecked != allMarked)
        {
            _updatingMarkAllHeader = true;
            MarkAllCheckBox.IsChecked = allMarked;
            _updatingMarkAllHeader = false;
        }
    }

    protected void MarkedHeader_Checked(object sender, RoutedEventArgs e)
    {
        MarkAll(true);
    }

    protected void MarkedHeader_Unchecked(object sender, RoutedEventArgs e)
    {
        MarkAll(false);
    }

    private void MarkAll(bool value)
    {
        if (_updatingMarkAllHeader || SortKeepingDataGrid == null)
            return;

        foreach (var row in GetFileObjectCollection(SortKeepingDataGrid.Items).OfType<DiskPartition>())
        {
            row.Selected = value;
        }
    }

    /// <summary>
    /// A row is marked by single clicks; a double click does nothing more.
    /// </summary>
    protected void BaseFilesControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
    }
}
