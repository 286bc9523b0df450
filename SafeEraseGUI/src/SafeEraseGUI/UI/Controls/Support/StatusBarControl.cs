using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SafeEraseGUI.UI.Controls.Support;

/// <summary>
/// The main window's status bar: one line of status text.
/// </summary>
public class StatusBarControl : UserControl
{
    private readonly TextBlock _status = new();

    public StatusBarControl()
    {
        Content = new StatusBar { Items = { new StatusBarItem { Content = _status } } };
    }

    public void SetStatus(string status)
    {
        _status.Text = status;
    }
}
