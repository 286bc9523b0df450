/*
 * Builds a list of the XML report files in the reports folder and deletes a report through the
 * service layer. GetAllReports reads each file's metadata one helper at a time; each helper scans
 * the file for the first line holding its parameter and takes the text between that parameter and
 * the first "-->" on the line. SecureDeleteReport hands the file to ServiceInterface.RunList,
 * whose progress calls go to DelFileCallback and honour the stop flags in MessageChannel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

// ReSharper disable ArrangeThisQualifier

namespace FunctionNano
{
  public class XmlReportLite
  {
    // Properties
    // ====================================================
    public DateTime CreationDate;
    public string FileName;
    public bool IsAnalyse;
    public bool IsClean;
    public XmlReportStatus ReportStatus;
    public Collection<string> XmlReportTasks;

    // Methods
    // ====================================================
    private XmlReportLite()
    {
      ReportStatus = XmlReportStatus.Success;
      XmlReportTasks = new Collection<string>();
    }

    public bool SecureDeleteReport()
    {
      try
      {
        // The callback is a static field shared with every other RunList user, so it must be set
        // before each run.
        ServiceInterface._listCallback = DelFileCallback;
        ServiceInterface.RunList(FileName, SettingClass.StdMethod, false, !SettingClass.UseSolid);
        return true;
      }
      catch (Exception ex)
      {
        Helper.LogException(ex);
        throw;
      }
    }

    /// <summary>
    /// Returning 0 cancels the run and 1 continues; a cancel-only check gets the same answer as a
    /// normal step.
    /// </summary>
    private static int DelFileCallback(ServiceInterface.ListEventArgs args)
    {
      // Test ob der Vorgang doch abgebrochen werden soll
      if (MessageChannel.StopProcessingRequested)
      {
        // Reset the stop request unless an immediate stop was requested
        if (!MessageChannel.ImmediateStopRequested) MessageChannel.StopProcessingRequested = false;

        // Vorgang abbrechen
        return 0;
      }

      if (args.checkForCancelOnly) return 1;

      // Continue processing
      return 1;
    }

    public static List<XmlReportLite> GetAllReports()
    {
      var listReports = new List<XmlReportLite>();

      try
      {
        if (!Directory.Exists(SettingClass.ReportsFolder)) Directory.CreateDirectory(SettingClass.ReportsFolder);

        foreach (string reportFile in Directory.GetFiles(SettingClass.ReportsFolder, "*.xml"))
        {
          // Each helper opens and reads the file separately, so one report is read up to four
          // times.
          var report = new XmlReportLite
          {
            FileName = reportFile,
            CreationDate = File.GetLastWriteTime(reportFile),
            ReportStatus = GetStatusOutOfReport(reportFile),
            IsAnalyse = GetIsAnalyseReportOfReportFile(reportFile),
            IsClean = GetIsCleanReportOfReportFile(reportFile),
            XmlReportTasks = new Collection<string>(GetTasksOutOfReport(reportFile))
          };
          listReports.Add(report);
        }
      }
      catch (Exception ex)
      {
        Helper.LogException(ex);
        // A single unreadable file or unknown status aborts the whole listing after logging.
        throw;
      }

      return listReports;
    }

    private static string[] GetTasksOutOfReport(string pathToReport)
    {
      string metaDataLine = GetLineWithMetaDataParam(XmlReport.MetaDataTasksVariable, pathToReport);
      if (metaDataLine == string.Empty) return new string[0];

      // For a parameter text "P:" and the line "<!--P:a,b-->", startIndex is 4, endIndex is 9 and
      // the substring starts at 6 with length 3, giving "a,b" and the tasks "a" and "b". A
      // parameter at column 0 or a line without "-->" yields no tasks.
      int startIndex = metaDataLine.IndexOf(XmlReport.MetaDataTasksVariable, 0);
      int endIndex = metaDataLine.IndexOf("-->");

      if (startIndex > 0 && endIndex > 0)
      {
        int paramLength = XmlReport.MetaDataTasksVariable.Length;
        string tasks = metaDataLine.Substring(startIndex + paramLength, endIndex - startIndex - paramLength);
        return tasks.Split(',');
      }

      return new string[0];
    }

    private static XmlReportStatus GetStatusOutOfReport(string pathToReport)
    {
      string metaDataLine = GetLineWithMetaDataParam(XmlReport.MetaDataStatusVariable, pathToReport);
      if (metaDataLine == string.Empty) return XmlReportStatus.Success;

      int startIndex = metaDataLine.IndexOf(XmlReport.MetaDataStatusVariable, 0);
      int endIndex = metaDataLine.IndexOf("-->");

      if (startIndex > 0 && endIndex > 0)
      {
        int paramLength = XmlReport.MetaDataStatusVariable.Length;
        string status = metaDataLine.Substring(startIndex + paramLength, endIndex - startIndex - paramLength);
        // Enum.Parse throws if the text is not an XmlReportStatus name.
        return (XmlReportStatus)Enum.Parse(typeof(XmlReportStatus), status);
      }

      return XmlReportStatus.Success;
    }

    /// <summary>
    /// Returns the first line containing the parameter, or an empty string if none does, which
    /// callers treat as a missing value.
    /// </summary>
    private static string GetLineWithMetaDataParam(string paramToSearch, string pathToFile)
    {
      StreamReader streamRead = new StreamReader(pathToFile);
      string metaDataLine = string.Empty;

      while (streamRead.Peek() > 0)
      {
        string line = streamRead.ReadLine();

        if (line.Contains(paramToSearch))
        {
          metaDataLine = line;
          break;
        }
      }

      streamRead.Close();

      return metaDataLine;
    }

    private static bool GetIsAnalyseReportOfReportFile(string pathToReport)
    {
      string metaDataLine = GetLineWithMetaDataParam(XmlReport.MetaDataAnalyseVariable, pathToReport);
      if (metaDataLine == string.Empty) return false;

      int startIndex = metaDataLine.IndexOf(XmlReport.MetaDataAnalyseVariable, 0);
      int endIndex = metaDataLine.IndexOf("-->");

      if (startIndex > 0 && endIndex > 0)
      {
        int paramLength = XmlReport.MetaDataAnalyseVariable.Length;
        string status = metaDataLine.Substring(startIndex + paramLength, endIndex - startIndex - paramLength);
        // An empty value or text that bool.TryParse rejects both give false.
        if (string.IsNullOrWhiteSpace(status)) return false;

        bool result;
        bool.TryParse(status, out result);

        return result;
      }

      return false;
    }

    private static bool GetIsCleanReportOfReportFile(string pathToReport)
    {
      string metaDataLine = GetLineWithMetaDataParam(XmlReport.MetaDataCleanVariable, pathToReport);
      if (metaDataLine == string.Empty) return false;

      int startIndex = metaDataLine.IndexOf(XmlReport.MetaDataCleanVariable, 0);
      int endIndex = metaDataLine.IndexOf("-->");

      if (startIndex > 0 && endIndex > 0)
      {
        int paramLength = XmlReport.MetaDataCleanVariable.Length;
        string status = metaDataLine.Substring(startIndex + paramLength, endIndex - startIndex - paramLength);
        if (string.IsNullOrWhiteSpace(status)) return false;

        bool result;
        bool.TryParse(status, out result);

        return result;
      }

      return false;
    }
  }
}
