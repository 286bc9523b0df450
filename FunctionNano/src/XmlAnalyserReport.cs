using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SafeEraseResources;

namespace FunctionNano
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.vendor.example/", IsNullable = false)]
	public class XmlAnalyserReport
	{
		private string productVersionField;

		private string usernameField;

		private string deleteMethodField;

		private string deleteMethodBriefDescriptionField;

		private string analyzeOnlyWarningField;

		private string startTimeField;

		private string endTimeField;

		private XmlAnalyserReportStatus statusField;

		private string productNameField;

		private XmlAnalyserReportTask[] xmlAnalyserReportTaskField;

		private string statusStringField;

		private bool showLocationAndSignatureField;

		private string computerNameField;

		private string additionalErrorMessageField;

		private object _lockobject = new object();

		public string ProductVersion
		{
			get
			{
				return productVersionField;
			}
			set
			{
				productVersionField = value;
			}
		}

		public string Username
		{
			get
			{
				return usernameField;
			}
			set
			{
				usernameField = value;
			}
		}

		public string DeleteMethod
		{
			get
			{
				return deleteMethodField;
			}
			set
			{
				deleteMethodField = value;
			}
		}

		public string DeleteMethodBriefDescription
		{
			get
			{
				return deleteMethodBriefDescriptionField;
			}
			set
			{
				deleteMethodBriefDescriptionField = value;
			}
		}

		public string AnalyzeOnlyWarning
		{
			get
			{
				return analyzeOnlyWarningField;
			}
			set
			{
				analyzeOnlyWarningField = value;
			}
		}

		public string StartTime
		{
			get
			{
				return startTimeField;
			}
			set
			{
				startTimeField = value;
			}
		}

		public string EndTime
		{
			get
			{
				return endTimeField;
			}
			set
			{
				endTimeField = value;
			}
		}

		public XmlAnalyserReportStatus Status
		{
			get
			{
				return statusField;
			}
			set
			{
				statusField = value;
			}
		}

		public string ProductName
		{
			get
			{
				return productNameField;
			}
			set
			{
				productNameField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("XmlAnalyserReportTask")]
		public XmlAnalyserReportTask[] XmlAnalyserReportTask
		{
			get
			{
				return xmlAnalyserReportTaskField;
			}
			set
			{
				xmlAnalyserReportTaskField = value;
			}
		}

		public string StatusString
		{
			get
			{
				return statusStringField;
			}
			set
			{
				statusStringField = value;
			}
		}

		public bool ShowLocationAndSignature
		{
			get
			{
				return showLocationAndSignatureField;
			}
			set
			{
				showLocationAndSignatureField = value;
			}
		}

		public string ComputerName
		{
			get
			{
				return computerNameField;
			}
			set
			{
				computerNameField = value;
			}
		}

		public string AdditionalErrorMessage
		{
			get
			{
				return additionalErrorMessageField;
			}
			set
			{
				additionalErrorMessageField = value;
			}
		}

		public string FileNameOfReport { get; set; }

		public static Dictionary<XmlAnalyserReportStatus, string> ReportStatusTranslations => new Dictionary<XmlAnalyserReportStatus, string>
		{
			{
				XmlAnalyserReportStatus.Aborted,
				Strings.CancelledByUser
			},
			{
				XmlAnalyserReportStatus.Error,
				Strings.Error
			},
			{
				XmlAnalyserReportStatus.Success,
				Strings.Successful
			},
			{
				XmlAnalyserReportStatus.Warning,
				Strings.Warning
			}
		};

		internal static string MetaDataStatusVariable = "$Status";

		internal static string MetaDataTasksVariable = "$Tasks";

		internal static string MetaDataAnalyseVariable = "$IsAnalyse";

		internal static string MetaDataCleanVariable = "$IsClean";

		public static string ToFileSystem(XmlAnalyserReport report)
		{
			var fullFilenameWithPath = CreateFullReportNameWithPath(SettingClass.ReportsFolder);

			if (!ToFileSystem(report, fullFilenameWithPath))
			{
				fullFilenameWithPath = string.Empty;
			}
			report.FileNameOfReport = Path.GetFileName(fullFilenameWithPath);

			return fullFilenameWithPath;
		}

		public static string CreateFullReportNameWithPath(string path)
		{
			return CreateFullReportNameWithPath(path, DateTime.Now);
		}

		public static string CreateFullReportNameWithPath(string path, DateTime dateTime)
		{
			if (string.IsNullOrEmpty(path))
			{
				path = SettingClass.ReportsFolder;
			}

			const string extension = "xml";

			var fileName = $"{dateTime.Year}-{dateTime.Month}-{dateTime.Day}-{dateTime.Hour}-{dateTime.Minute}-{dateTime.Second}.{extension}";

			return Path.Combine(path, fileName);
		}

		private static void WriteMetaData(TextWriter sw, XmlAnalyserReport report)
		{
			var metaDataString = "<!-- " + MetaDataStatusVariable + report.Status + " -->";
			sw.WriteLine(metaDataString);

			var metaDataStringIsAnalyze = "<!-- " + MetaDataAnalyseVariable + "true" + " -->";
			sw.WriteLine(metaDataStringIsAnalyze);

			var metaDataStringIsClean = "<!-- " + MetaDataCleanVariable + "false" + " -->";
			sw.WriteLine(metaDataStringIsClean);

			var metaDataTasksString = "<!-- " + MetaDataTasksVariable;
			if (report.XmlAnalyserReportTask != null)
			{
				foreach (var task in report.XmlAnalyserReportTask)
				{
					metaDataTasksString += task.Name + ",";
				}

				metaDataTasksString = metaDataTasksString.TrimEnd(',');
			}

			metaDataTasksString += "-->";
			sw.WriteLine(metaDataTasksString);
		}

		public static bool ToFileSystem(XmlAnalyserReport report, string path)
		{
			report.StatusString = ReportStatusTranslations[report.Status];

			try
			{
				if (!Directory.Exists(Path.GetDirectoryName(path)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
				}

				SequentialSave(path, report);
			}
			catch (Exception ex)
			{
				Helper.LogException(ex);

				if (ex is UnauthorizedAccessException || ex is IOException)
				{
					if (MessageChannel.QuestionEventListenersExist)
					{
						var msg = string.Format(Strings.ReportCannotWriteToGivenPath, SettingClass.ReportsFolder);

						var qe = new MessageChannel.QuestionEventArgs();
						qe.QuestionParameters.Caption = Strings.Error;
						qe.QuestionParameters.MessageText = msg;
						qe.QuestionParameters.ButtonRightText = Strings.DontSaveReport;
						qe.QuestionParameters.ButtonRightResult = Strings.Ignore;
						qe.QuestionParameters.ButtonMiddleText = "";
						qe.QuestionParameters.ButtonMiddleResult = "";
						qe.QuestionParameters.ButtonLeftText = Strings.Retry;
						qe.QuestionParameters.ButtonLeftResult = Strings.Retry;
						qe.QuestionParameters.MessageIcon = MessageChannel.EIcon.Error;

						MessageChannel.SendQuestionEvent(qe, true);

						if (MessageChannel.PressedButtonResult == Strings.Retry)
						{
							return ToFileSystem(report, path);
						}
						else if (MessageChannel.PressedButtonResult == Strings.Yes)
						{
							MessageChannel.PathResult = string.Empty;
							var newPath = AskForANewPath();
							if (string.IsNullOrEmpty(newPath))
							{
								ToFileSystem(report);
							}
							else
							{
								ToFileSystem(report, newPath);
							}
						}

						return false;
					}

					throw;
				}

				return false;
			}

			return true;
		}

		private static void SequentialSave(string path, XmlAnalyserReport report)
		{
			var directory = Path.GetDirectoryName(path);
			var fileName = Path.GetFileNameWithoutExtension(path);
			var newPath = Path.Combine(directory, fileName + ".xml");

			var xml = GetXmlFromObject(report);
			File.WriteAllText(newPath, xml);
		}

		public static string GetXmlFromObject(XmlAnalyserReport o)
		{
			var sw = new StringWriter();
			XmlTextWriter tw = null;
			try
			{
				var serializer = new XmlSerializer(o.GetType());
				tw = new XmlTextWriter(sw) { Formatting = Formatting.Indented };
				serializer.Serialize(tw, o);
			}
			catch (Exception ex)
			{
				Helper.LogException(ex);
				throw;
			}
			finally
			{
				WriteMetaData(sw, o);
				sw.Close();
				tw?.Close();
			}
			return sw.ToString();
		}

		private static string AskForANewPath()
		{
			if (MessageChannel.PathNessaryEvent == null)
			{
				return MessageChannel.PathResult;
			}
			MessageChannel.WaitHandle.Reset();
			MessageChannel.PathNessaryEvent.Invoke(null, new MessageChannel.PathNessaryEventArgs());
			MessageChannel.WaitHandle.WaitOne();
			return MessageChannel.PathResult;
		}

		public void InsertNewReportTask(string taskName, string programName, XmlAnalyserReportTaskType taskType)
		{
			lock (_lockobject)
			{
				var ob = new XmlAnalyserReportTask[XmlAnalyserReportTask.Length];
				XmlAnalyserReportTask.CopyTo(ob, 0);
				XmlAnalyserReportTask = new XmlAnalyserReportTask[ob.Length + 1];
				ob.CopyTo(XmlAnalyserReportTask, 0);
				XmlAnalyserReportTask[XmlAnalyserReportTask.Length - 1] = new XmlAnalyserReportTask
				{
					Name = !string.IsNullOrEmpty(programName) ? taskName + " (" + programName + ") " : taskName,
					XmlAnalyserReportTaskType = taskType
				};
			}
		}

		public void InsertNewReportTaskObject(string firstCol)
		{
			lock (_lockobject)
			{
				var i = XmlAnalyserReportTask.Length - 1;

				if (XmlAnalyserReportTask[i].XMLAnalyserReportObject == null)
				{
					XmlAnalyserReportTask[i].XMLAnalyserReportObject = new string[0];
				}

				var ob = new string[XmlAnalyserReportTask[i].XMLAnalyserReportObject.Length];
				XmlAnalyserReportTask[i].XMLAnalyserReportObject.CopyTo(ob, 0);
				XmlAnalyserReportTask[i].XMLAnalyserReportObject = new string[ob.Length + 1];
				ob.CopyTo(XmlAnalyserReportTask[i].XMLAnalyserReportObject, 0);
				XmlAnalyserReportTask[XmlAnalyserReportTask.Length - 1].XMLAnalyserReportObject[ob.Length] = firstCol;
			}
		}

		public void InsertNewReportTaskObject(List<string> firstColList)
		{
			lock (_lockobject)
			{
				var count = firstColList.Count;
				var more = 0;
				if (SettingClass.Max10000Files)
				{
					more = firstColList.Count - 10000;
					if (more < 0)
					{
						more = 0;
					}
					else if (more > 0)
					{
						count = 10000;
					}
				}

				var fList = new List<string>(count);
				for (var i = 0; i < count; i++)
				{
					fList.Add(firstColList[i]);
				}

				if (more > 0)
				{
					fList.Add(string.Format(Strings.FoundXMoreFiles, more));
				}

				var lastIndex = XmlAnalyserReportTask.Length - 1;

				if (XmlAnalyserReportTask[lastIndex].XMLAnalyserReportObject == null)
				{
					XmlAnalyserReportTask[lastIndex].XMLAnalyserReportObject = new string[fList.Count];
				}

				fList.CopyTo(XmlAnalyserReportTask[lastIndex].XMLAnalyserReportObject, 0);
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
	[System.SerializableAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.vendor.example/")]
	public class XmlAnalyserReportTask
	{
		private string nameField;

		private XmlAnalyserReportTaskType xmlAnalyserReportTaskTypeField;

		private string[] XMLAnalyserReportObjectField;

		public string Name
		{
			get
			{
				return nameField;
			}
			set
			{
				nameField = value;
			}
		}

		public XmlAnalyserReportTaskType XmlAnalyserReportTaskType
		{
			get
			{
				return xmlAnalyserReportTaskTypeField;
			}
			set
			{
				xmlAnalyserReportTaskTypeField = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("XMLAnalyserReportObject")]
		public string[] XMLAnalyserReportObject
		{
			get
			{
				return XMLAnalyserReportObjectField;
			}
			set
			{
				XMLAnalyserReportObjectField = value;
			}
		}
	}
}
