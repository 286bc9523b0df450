/*
 * Holds one label and data line of a report, or a separator row; everything starts empty or false.
 */
namespace QUALERIO.QUALERIOReport;

public class InfoRow
{
    public InfoRow()
    {
        Label = "";
        Data = "";
        Separator = false;
    }

    public string Label { get; set; }
    public string Data { get; set; }
    public bool Separator { get; set; }
}
