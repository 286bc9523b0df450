// Stand-in for the NuGet package Microsoft.WindowsAPICodePack (not served here): the result
// of CommonOpenFileDialog.ShowDialog (WPF's bool? true = Ok, false = Cancel, null = None).
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }
}
