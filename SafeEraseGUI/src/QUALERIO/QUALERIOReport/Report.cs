/*
 * Describes a report by type and name with its data groups; only Name is initialised.
 */
using System.Collections.Generic;

namespace QUALERIO.QUALERIOReport;

public class Report
{
    public Report()
    {
        Name = "";
    }

    public string Type { get; set; }

    public string Name { get; set; }
    public List<DataGroup> DataGroups { get; set; }
}
