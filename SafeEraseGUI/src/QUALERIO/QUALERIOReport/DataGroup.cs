namespace QUALERIO.QUALERIOReport;

/// <summary>
/// One group of rows in a report.
/// </summary>
public class DataGroup
{
}
