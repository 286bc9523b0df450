using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace SafeEraseGUI.UI.Controls.Support;

/// <summary>
/// A DataGrid that keeps the user's sort order when its items are replaced, and filters its items
/// through FilterItemCallback.
/// </summary>
public class SortKeepingDataGrid : DataGrid
{
    private SortDescription[] _sortDescriptions = [];

    /// <summary>
    /// Items for which it returns false are hidden. It is applied whenever the items source is set.
    /// </summary>
    public Predicate<object>? FilterItemCallback { get; set; }

    protected override void OnSorting(DataGridSortingEventArgs eventArgs)
    {
        base.OnSorting(eventArgs);
        _sortDescriptions = Items.SortDescriptions.ToArray();
    }

    protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        base.OnItemsSourceChanged(oldValue, newValue);

        foreach (var sortDescription in _sortDescriptions)
        {
            Items.SortDescriptions.Add(sortDescription);
        }

        if (FilterItemCallback != null)
        {
            Items.Filter = FilterItemCallback;
        }
    }
}
