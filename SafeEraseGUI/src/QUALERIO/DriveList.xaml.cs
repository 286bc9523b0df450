#region

using System.Windows.Controls;
using SafeEraseGUI.UI.Controls.Support;

#endregion

namespace QUALERIO;

#region

#endregion

/// <summary>
///     Interaction logic for DriveList.xaml
/// </summary>
public partial class DriveList : BaseFilesControl
{
}
