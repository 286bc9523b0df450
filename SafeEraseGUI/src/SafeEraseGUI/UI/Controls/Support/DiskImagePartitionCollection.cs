using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using FunctionNano;

namespace SafeEraseGUI.UI.Controls.Support;

/// <summary>
/// The rows of the drive list: each disk followed by its regions. Regions whose disk is not in the
/// list (the free-space list holds regions only) stand alone.
/// </summary>
public class DiskImagePartitionCollection : ObservableCollection<DiskPartition>
{
    public void Init(ObservableCollection<XmlFileSystemObject>? items)
    {
        Clear();
        if (items == null)
            return;

        foreach (var item in items)
        {
            if (item.ObjectType == XmlFileSystemObjectType.Disk)
            {
                var disk = new DiskPartition(item, null);
                Add(disk);
                foreach (var region in items.Where(r => r.ObjectType == XmlFileSystemObjectType.Region && r.DiskId == item.DiskId))
                {
                    var partition = new DiskPartition(region, disk);
                    disk.Children.Add(partition);
                    Add(partition);
                }
            }
            else if (!items.Any(d => d.ObjectType == XmlFileSystemObjectType.Disk && d.DiskId == item.DiskId))
            {
                Add(new DiskPartition(item, null));
            }
        }
    }

    /// <summary>
    /// Marks or unmarks every row.
    /// </summary>
    public bool Selected
    {
        set
        {
            foreach (var row in this)
            {
                row.Selected = value;
            }
        }
    }

    public bool AnySelected => this.Any(row => row.Selected);
}

/// <summary>
/// One row of the drive list: a disk or a region, and whether the user marked it.
/// </summary>
public class DiskPartition(XmlFileSystemObject item, DiskPartition? parentDisk) : INotifyPropertyChanged
{
    private bool _selected;

    public event PropertyChangedEventHandler? PropertyChanged;

    public XmlFileSystemObject Item { get; } = item;

    public DiskPartition? ParentDisk { get; } = parentDisk;

    /// <summary>
    /// The regions of a disk row; empty for a region row.
    /// </summary>
    public List<DiskPartition> Children { get; } = [];

    public bool Selected
    {
        get => _selected;
        set
        {
            _selected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
        }
    }

    public bool IsDrive => Item.ObjectType == XmlFileSystemObjectType.Disk;

    public bool IsNotBusTypeUsb => Item.BusType != XmlBusType.ebtBusTypeUsb;

    public bool IsNotDiskTypeFloppy => Item.DiskType != XmlDiskType.FLOPPY;

    public bool IsNotDiskTypeUnknown => Item.DiskType != XmlDiskType.Unknown;
}
