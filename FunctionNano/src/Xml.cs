using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using SafeEraseResources;
namespace FunctionNano
{
	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.1432")]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
	public class XmlSqLiteToModifyObject
	{
		public string Path { get; set; }
		public string Script { get; set; }
	}

	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.1432")]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
	public class XmlFileSystemObject
	{
		public string ObjectPath { get; set; }
		public XmlFileSystemObjectType ObjectType { get; set; }
		public bool DoNotDeleteRoot { get; set; }
		public long Size { get; set; }
		public string ReadableSizeString { get; set; }
		public string ObjectName
		{
			get
			{
				if (ObjectType == XmlFileSystemObjectType.Disk)
				{
					return DiskName ?? string.Empty;
				}
				string objectName = string.IsNullOrEmpty(this.VolumeName) ? this.VolumeLetter : (string.IsNullOrEmpty(this.VolumeLetter) ? this.VolumeName : string.Format("{0} ({1})", VolumeName, VolumeLetter));
				return objectName ?? string.Empty;
			}
		}
		public string VolumeLetter
		{
			get
			{
				return (ObjectMnemonicName != null && ObjectMnemonicName.Length > 2) ? ObjectMnemonicName.Substring(0, 2) : (ObjectMnemonicName ?? string.Empty);
			}
		}
		public string DiskName { get; set; }
		public string VolumeName { get; set; }
		public long StartCluster { get; set; }
		public int DriveNumber { get; set; }
		public int RegionNumber { get; set; }
		public bool ObjectIsDisabled { get; set; }
		public string FileSystem { get; set; }
		public bool IsSystemDrive { get; set; }
		public bool IsActiv { get; set; }
		public bool IsPageFileDrive { get; set; }
		public string SerialNumber { get; set; }
		public string VendorName { get; set; }
		public string Revision { get; set; }
		public string ObjectMnemonicName { get; set; }
		public string CommentText { get; set; }
		public int DiskId { get; set; }
		public XmlDiskType DiskType { get; set; }
		public XmlBusType BusType { get; set; }
		public bool IsUneraseable { get; set; }
		public bool IsReparsePoint { get; set; }
		public bool IsOnlyDestructableOffline { get; set; }
		public int RegionId { get; set; }
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		private void StoreObjectNameFromPath(string path)
		{
			try
			{
				switch (ObjectType)
				{
					case XmlFileSystemObjectType.Folder:
						if (!Directory.Exists(path))
						{
							return;
						}
						VolumeName = new DirectoryInfo(path).Name;
						return;
					case XmlFileSystemObjectType.File:
						if (!File.Exists(path))
						{
							return;
						}
						VolumeName = new FileInfo(path).Name;
						return;
				}
			}
			catch (Exception)
			{
			}
		}
		public XmlFileSystemObject(string objectPath, XmlFileSystemObjectType objectType)
		{
			ObjectPath = objectPath;
			ObjectType = objectType;
			StoreObjectNameFromPath(objectPath);
		}
		public XmlFileSystemObject(string objectPath, XmlFileSystemObjectType objectType, long size)
		{
			Size = size;
			ObjectPath = objectPath;
			ObjectType = objectType;
			StoreObjectNameFromPath(objectPath);
		}
		public XmlFileSystemObject(string objectPath, XmlFileSystemObjectType objectType, bool doNotDeleteRoot, long size)
		{
			Size = size;
			ObjectPath = objectPath;
			ObjectType = objectType;
			DoNotDeleteRoot = doNotDeleteRoot;
			StoreObjectNameFromPath(objectPath);
		}
		public XmlFileSystemObject(string objectPath, XmlFileSystemObjectType objectType, bool doNotDeleteRoot)
		{
			ObjectPath = objectPath;
			ObjectType = objectType;
			DoNotDeleteRoot = doNotDeleteRoot;
			StoreObjectNameFromPath(objectPath);
		}
		public XmlFileSystemObject()
		{
		}
		public bool ObjectExists
		{
			get
			{
				switch (ObjectType)
				{
					case XmlFileSystemObjectType.Region:
					{
						foreach (XmlFileSystemObject allDrive in ManagedMethods.GetDrivesAndRegions(false, false, false, false))
						{
							if (allDrive.Equals(this))
							{
								return true;
							}
						}
						break;
					}
					case XmlFileSystemObjectType.File:
						return File.Exists(ObjectPath);
					case XmlFileSystemObjectType.Folder:
						return Directory.Exists(ObjectPath);
					case XmlFileSystemObjectType.RegistryKey:
						return Helper.CheckIfRegKeyExists(ObjectPath);
					case XmlFileSystemObjectType.Disk:
					{
						foreach (XmlFileSystemObject allDrive in ManagedMethods.GetDrivesAndRegions(false, false, false, false))
						{
							if (allDrive.Equals(this))
							{
								return true;
							}
						}
						break;
					}
				}
				return false;
			}
		}
		public static string CreateListForSafeEraseEngine(IEnumerable<XmlFileSystemObject> objects, XmlFileSystemObjectType[] typesToInclude)
		{
			Collection<XmlFileSystemObjectType> objectTypes = new Collection<XmlFileSystemObjectType>(typesToInclude);
			List<XmlFileSystemObject> listOfAllDrives = ManagedMethods.GetDrivesAndRegions(false, false, false, false);
			StringBuilder builderResult = new StringBuilder();
			foreach (XmlFileSystemObject xmlFsObject in objects)
			{
				if (objectTypes.Contains(xmlFsObject.ObjectType))
				{
					ServiceInterface.WriteToLog("processing object " + xmlFsObject.ObjectPath + " " + xmlFsObject.ObjectName);
					string objectPath = xmlFsObject.ObjectPath;
					if (xmlFsObject.ObjectType == XmlFileSystemObjectType.RegistryKey)
					{
						objectPath = objectPath.Insert(0, "@");
					}
					if (xmlFsObject.ObjectType == XmlFileSystemObjectType.Folder && xmlFsObject.IsReparsePoint)
					{
						objectPath = objectPath.Insert(0, "\"");
					}
					if (xmlFsObject.ObjectType == XmlFileSystemObjectType.Folder)
					{
						objectPath = objectPath.Insert(objectPath.Length, "\\");
					}
					if (XmlFileSystemObject.CheckIfObjectIsOnSSD(xmlFsObject, listOfAllDrives))
					{
						objectPath = objectPath.Insert(0, "^");
					}
					builderResult.Append("|");
					builderResult.Append(objectPath);
				}
			}
			return builderResult.ToString().TrimStart(new char[]
			{
				'|'
			});
		}
		private static bool CheckIfObjectIsOnSSD(XmlFileSystemObject objectToCheck, IEnumerable<XmlFileSystemObject> listOfAllDrives)
		{
			if (string.IsNullOrEmpty(objectToCheck.ObjectPath))
			{
				return false;
			}
			if (objectToCheck.ObjectType != XmlFileSystemObjectType.File && objectToCheck.ObjectType != XmlFileSystemObjectType.Folder)
			{
				return false;
			}
			foreach (XmlFileSystemObject allDrive in listOfAllDrives)
			{
				if (!string.IsNullOrEmpty(allDrive.ObjectMnemonicName))
				{
					bool IsRegion = allDrive.ObjectType == XmlFileSystemObjectType.Region;
					bool hasTheSameMnemonicString = allDrive.ObjectMnemonicName[0].ToString().ToUpper().Equals(objectToCheck.ObjectPath[0].ToString().ToUpper());
					bool IsSSD = allDrive.DiskType == XmlDiskType.SSD;
					if (IsRegion && hasTheSameMnemonicString && IsSSD)
					{
						return true;
					}
				}
			}
			return false;
		}
		public static Collection<XmlFileSystemObject> RetrieveExistingObjects(IEnumerable<XmlFileSystemObject> objectsToResolve)
		{
			Collection<XmlFileSystemObject> res = new Collection<XmlFileSystemObject>();
			foreach (XmlFileSystemObject obj in objectsToResolve)
			{
				if (!obj.ObjectExists)
				{
					ServiceInterface.WriteToLog("object " + obj.ObjectPath + " " + obj.ObjectName + " is missing!");
				}
				else
				{
					res.Add(obj);
				}
			}
			return res;
		}
		public bool Contains(XmlFileSystemObject obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ObjectType == XmlFileSystemObjectType.Disk && obj.ObjectType == XmlFileSystemObjectType.Region)
			{
				List<XmlFileSystemObject> regions = ManagedMethods.GetRegionsOfDisk(DiskId);
				foreach (XmlFileSystemObject region in regions)
				{
					if (region.Equals(obj))
					{
						return true;
					}
				}
			}
			if (ObjectType == XmlFileSystemObjectType.Disk && (obj.ObjectType == XmlFileSystemObjectType.File || obj.ObjectType == XmlFileSystemObjectType.Folder))
			{
				List<XmlFileSystemObject> regions = ManagedMethods.GetRegionsOfDisk(DiskId);
				foreach (XmlFileSystemObject region in regions)
				{
					if (!string.IsNullOrEmpty(region.ObjectMnemonicName) && region.ObjectMnemonicName.Equals(Path.GetPathRoot(obj.ObjectPath)))
					{
						return true;
					}
				}
			}
			if (ObjectType != XmlFileSystemObjectType.Region)
			{
				return false;
			}
			if (obj.ObjectType != XmlFileSystemObjectType.File && obj.ObjectType != XmlFileSystemObjectType.Folder)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(ObjectMnemonicName) && ObjectMnemonicName.Equals(Path.GetPathRoot(obj.ObjectPath)))
			{
				return true;
			}
			return false;
		}
		public override bool Equals(object obj)
		{
			XmlFileSystemObject other = obj as XmlFileSystemObject;
			if (other == null)
			{
				return false;
			}
			if (other.ObjectType == XmlFileSystemObjectType.Disk && ObjectType == XmlFileSystemObjectType.Disk)
			{
				return string.Equals(SerialNumber, other.SerialNumber) && DiskId == other.DiskId;
			}
			if (other.ObjectType == XmlFileSystemObjectType.Region && ObjectType == XmlFileSystemObjectType.Region)
			{
				bool isSerialTheSame = true;
				if (SerialNumber != null)
				{
					isSerialTheSame = SerialNumber.Equals(other.SerialNumber);
				}
				return isSerialTheSame && StartCluster == other.StartCluster && DiskId == other.DiskId;
			}
			if (other.ObjectType == XmlFileSystemObjectType.File && ObjectType == XmlFileSystemObjectType.File)
			{
				return ObjectPath.Equals(other.ObjectPath);
			}
			if (other.ObjectType == XmlFileSystemObjectType.Folder && ObjectType == XmlFileSystemObjectType.Folder)
			{
				return ObjectPath.Equals(other.ObjectPath);
			}
			return other.ObjectType == XmlFileSystemObjectType.RegistryKey && ObjectType == XmlFileSystemObjectType.RegistryKey && ObjectPath.Equals(other.ObjectPath);
		}
	}

	public static class BrowserTexts
	{
		public static string BrowserNameVersionTemplate { get; set; }
		public static string BrowserNameVersionAddTemplate { get; set; }
		public static string BrowserChromeName { get; set; }
		public static string BrowserChromeBetaName { get; set; }
		public static string BrowserFirefoxName { get; set; }
		public static string BrowserEdgeName { get; set; }
		public static string BrowserEdgeBetaName { get; set; }
		public static string BrowserInternetExplorerName { get; set; }
	}

	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.1432")]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://www.vendor.example/")]
	[XmlRoot(Namespace = "http://www.vendor.example/", IsNullable = false)]
	public class XmlReport
	{
		private readonly object _lockObject = new object();

		private string productVersionField;

		private string usernameField;

		private string deleteMethodField;

		private string deleteMethodBriefDescriptionField;

		private string analyzeOnlyWarningField;

		private string startTimeField;

		private string endTimeField;

		private XmlReportStatus statusField;

		private string productNameField;

		private XmlReportTask[] xmlReportTaskField;

		private string statusStringField;

		private bool showLocationAndSignatureField;

		private bool isAutoClean;

		private string computerNameField;

		internal static string MetaDataStatusVariable = "$Status";

		internal static string MetaDataTasksVariable = "$Tasks";

		internal static string MetaDataAnalyseVariable = "$IsAnalyse";

		internal static string MetaDataCleanVariable = "$IsClean";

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

		public XmlReportStatus Status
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

		[XmlElement("XmlReportTask")]
		public XmlReportTask[] XmlReportTask
		{
			get
			{
				return xmlReportTaskField;
			}
			set
			{
				xmlReportTaskField = value;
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

		public bool IsAutoClean
		{
			get
			{
				return isAutoClean;
			}
			set
			{
				isAutoClean = value;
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

		public static Dictionary<XmlReportStatus, string> ReportStatusTranslations
		{
			get
			{
				return new Dictionary<XmlReportStatus, string>
				{
					{ XmlReportStatus.Aborted, Strings.CancelledByUser },
					{ XmlReportStatus.Error, Strings.Error },
					{ XmlReportStatus.Success, Strings.Successful },
					{ XmlReportStatus.Warning, Strings.Warning }
				};
			}
		}
		public static string ToFileSystem(XmlReport report)
		{
			return ToFileSystem(report, string.Empty);
		}

		public static string CreateFullReportNameWithPath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				path = SettingClass.ReportsFolder;
			}
			string shortFormattedName = string.Format(Strings.TotalEraseReportWithDate, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
			return Path.Combine(path, shortFormattedName);
		}

		public static string ToFileSystem(XmlReport report, string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				path = CreateFullReportNameWithPath(string.Empty);
			}
			report.StatusString = XmlReport.ReportStatusTranslations[report.Status];
			try
			{
				string folder = Path.GetDirectoryName(path);
				if (!Directory.Exists(folder))
				{
					Directory.CreateDirectory(folder);
				}
				XmlReport.SequentialSave(path, report);
			}
			catch (Exception ex)
			{
				Helper.LogException(ex);
				if (MessageChannel.QuestionEventListenersExist)
				{
					throw;
				}
				if (ex is UnauthorizedAccessException || ex is IOException)
				{
					string messageText = string.Format(Strings.ReportCannotWriteToGivenPath, SettingClass.ReportsFolder);
					MessageChannel.QuestionEventArgs questionParameters = new MessageChannel.QuestionEventArgs
					{
						QuestionParameters = 
						{
							Caption = Strings.Error,
							MessageText = messageText,
							ButtonRightText = Strings.DontSaveReport,
							ButtonRightResult = Strings.Ignore,
							ButtonMiddleText = "",
							ButtonMiddleResult = "",
							ButtonLeftText = Strings.Retry,
							ButtonLeftResult = Strings.Retry,
							MessageIcon = MessageChannel.EIcon.Error
						}
					};
					MessageChannel.SendQuestionEvent(questionParameters, true);
					if (MessageChannel.PressedButtonResult == Strings.Retry)
					{
						path = XmlReport.ToFileSystem(report);
						return path;
					}
					if (MessageChannel.PressedButtonResult == Strings.Yes)
					{
						MessageChannel.PathResult = string.Empty;
						string otherPath = XmlReport.AskForANewPath();
						path = (string.IsNullOrEmpty(otherPath) ? XmlReport.ToFileSystem(report) : XmlReport.ToFileSystem(report, otherPath));
						return path;
					}
					// Not written: no path.
					return string.Empty;
				}
				else
				{
					throw;
				}
			}
			return path;
		}

		private static void WriteMetaData(TextWriter sw, XmlReport report)
		{
			string report_status = "<!-- " + XmlReport.MetaDataStatusVariable + report.Status + " -->";
			sw.WriteLine(report_status);
			string var_isanalyse = "<!-- " + XmlReport.MetaDataAnalyseVariable + "false" + " -->";
			sw.WriteLine(var_isanalyse);
			string var_isauto = "<!-- " + XmlReport.MetaDataCleanVariable + report.IsAutoClean.ToString() + " -->";
			sw.WriteLine(var_isauto);
			string var_tasks = "<!-- " + XmlReport.MetaDataTasksVariable;
			if (report.XmlReportTask != null)
			{
				XmlReportTask[] xmlReportTask = report.XmlReportTask;
				for (int i = 0; i < xmlReportTask.Length; i++)
				{
					XmlReportTask xrt = xmlReportTask[i];
					var_tasks = var_tasks + xrt.Name + ",";
				}
				var_tasks = var_tasks.TrimEnd(new char[]
				{
					','
				});
			}
			var_tasks += "-->";
			sw.WriteLine(var_tasks);
		}

		private static void SequentialSave(string path, XmlReport report)
		{
			string folder = Path.GetDirectoryName(path);
			string name = Path.GetFileNameWithoutExtension(path);
			string xmlPath = Path.Combine(folder, name + ".xml");
			File.WriteAllText(xmlPath, XmlReport.GetXmlFromObject(report));
		}

		public static string GetXmlFromObject(XmlReport o)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter writer = null;
			try
			{
				XmlSerializer serializer = new XmlSerializer(o.GetType());
				writer = new XmlTextWriter(sw)
				{
					Formatting = Formatting.Indented
				};
				serializer.Serialize(writer, o);
			}
			catch (Exception ex)
			{
				Helper.LogException(ex);
				throw;
			}
			finally
			{
				XmlReport.WriteMetaData(sw, o);
				sw.Close();
				if (writer != null)
				{
					writer.Close();
				}
			}
			return sw.ToString();
		}

		private static string AskForANewPath()
		{
			if (MessageChannel.PathNessaryEvent != null)
			{
				MessageChannel.WaitHandle.Reset();
				MessageChannel.PathNessaryEvent(null, new MessageChannel.PathNessaryEventArgs());
				MessageChannel.WaitHandle.WaitOne();
			}
			return MessageChannel.PathResult;
		}

		public void InsertNewReportTask(BaseTask task)
		{
			if (this.XmlReportTask == null)
			{
				this.XmlReportTask = new XmlReportTask[0];
			}
			XmlReportTask[] tasksNew = new XmlReportTask[this.XmlReportTask.Length];
			this.XmlReportTask.CopyTo(tasksNew, 0);
			this.XmlReportTask = new XmlReportTask[tasksNew.Length + 1];
			tasksNew.CopyTo(this.XmlReportTask, 0);
			int lastIndex = this.XmlReportTask.Length - 1;
			this.XmlReportTask[lastIndex] = new XmlReportTask
			{
				Name = (string.IsNullOrEmpty(task.ProgramName) ? task.Name : (task.Name + " (" + task.ProgramName + ") "))
			};
		}

		public void InsertNewReportTaskObject(string firstCol, string secondCol, bool isSubTask)
		{
			this.InsertNewReportTaskObject(firstCol, secondCol, isSubTask, Constants.DISKID_NOT_DEFINED);
		}

		public void InsertNewReportTaskObject(string firstCol, string secondCol, bool isSubTask, int diskId)
		{
			lock (this._lockObject)
			{
				XmlReportDeletedObject objectToInsert = new XmlReportDeletedObject
				{
					IsSubTask = isSubTask,
					ObjectName = firstCol,
					ObjectSize = secondCol,
					DiskId = diskId
				};
				this.WriteNewReportTaskObject(objectToInsert, diskId);
			}
		}

		public void InsertNewReportTaskObject(string objectName, long size, DateTime dt, string result, bool isSubTask, int diskId)
		{
			lock (this._lockObject)
			{
				XmlReportDeletedObject objectToInsert = new XmlReportDeletedObject();
				if (SettingClass.AnonymizeReports)
				{
					objectName = Regex.Replace(objectName, "\\\\[^\\\\\\.]+", "\\*");
				}
				objectToInsert.ObjectName = objectName;
				objectToInsert.IsSubTask = isSubTask;
				objectToInsert.DiskId = diskId;
				if (size > 0L)
				{
					objectToInsert.ObjectSize = Helper.GetReadableFileSize(size);
				}
				objectToInsert.AdditionalMessage = result;
				if (dt != default(DateTime))
				{
					objectToInsert.ObjectTime = dt.ToString();
				}
				this.WriteNewReportTaskObject(objectToInsert, diskId);
			}
		}

		private void WriteNewReportTaskObject(XmlReportDeletedObject objectToInsert, int diskId)
		{
			int lastIndex = this.XmlReportTask.Length - 1;
			if (this.XmlReportTask[lastIndex].XmlReportDeletedObject == null)
			{
				this.XmlReportTask[lastIndex].XmlReportDeletedObject = new XmlReportDeletedObject[0];
			}
			XmlReportDeletedObject[] entriesNew = new XmlReportDeletedObject[this.XmlReportTask[lastIndex].XmlReportDeletedObject.Length];
			this.XmlReportTask[lastIndex].XmlReportDeletedObject.CopyTo(entriesNew, 0);
			this.XmlReportTask[lastIndex].XmlReportDeletedObject = new XmlReportDeletedObject[entriesNew.Length + 1];
			int indexOfLatestObject = -1;
			for (int j = entriesNew.Length - 1; j >= 0; j--)
			{
				if (entriesNew[j].DiskId == diskId)
				{
					indexOfLatestObject = j;
					break;
				}
			}
			if (entriesNew.Length > 0 && indexOfLatestObject == -1)
			{
				indexOfLatestObject = entriesNew.Length - 1;
			}
			Array.Copy(entriesNew, 0, this.XmlReportTask[lastIndex].XmlReportDeletedObject, 0, indexOfLatestObject + 1);
			this.XmlReportTask[lastIndex].XmlReportDeletedObject[indexOfLatestObject + 1] = objectToInsert;
			Array.Copy(entriesNew, indexOfLatestObject + 1, this.XmlReportTask[lastIndex].XmlReportDeletedObject, indexOfLatestObject + 2, entriesNew.Length - (indexOfLatestObject + 1));
		}

		public void InsertXmlFileSystemObjectIntoReport(XmlFileSystemObject objectToInsert, int diskId)
		{
			string size_dir = Helper.GetReadableFileSize(objectToInsert.Size);
			this.InsertNewReportTaskObject(string.Empty, string.Empty, true, diskId);
			if (objectToInsert.ObjectType == XmlFileSystemObjectType.Region)
			{
				this.InsertNewReportTaskObject(Strings.Drive + ": " + objectToInsert.VendorName, string.Empty, true, diskId);
				this.InsertNewReportTaskObject(Strings.Region + ": (" + objectToInsert.ObjectName + ")", size_dir, true, diskId);
				this.InsertNewReportTaskObject(Strings.FileSystem + ": " + objectToInsert.FileSystem, string.Empty, true, diskId);
				return;
			}
			this.InsertNewReportTaskObject(Strings.DeletingDrive + ": " + objectToInsert.VendorName, size_dir, true, diskId);
			this.InsertNewReportTaskObject(Strings.DriveSerialNumber + ": " + objectToInsert.SerialNumber, string.Empty, true, diskId);
			this.InsertNewReportTaskObject(Strings.DriveRevision + ": " + objectToInsert.Revision, string.Empty, true, diskId);
		}
	}

	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.1432")]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://www.vendor.example/")]
	public class XmlReportTask
	{
		private string nameField;

		private XmlReportDeletedObject[] xmlReportDeletedObjectField;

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

		[XmlElement("XmlReportDeletedObject")]
		public XmlReportDeletedObject[] XmlReportDeletedObject
		{
			get
			{
				return xmlReportDeletedObjectField;
			}
			set
			{
				xmlReportDeletedObjectField = value;
			}
		}
	}

	[Serializable]
	[GeneratedCode("xsd", "2.0.50727.1432")]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://www.vendor.example/")]
	public class XmlReportDeletedObject
	{
		private string objectNameField;

		private string objectSizeField;

		private string additionalMessageField;

		private string objectTimeField;

		private int diskIdField;

		private bool isSubTaskField;

		public string ObjectName
		{
			get
			{
				return objectNameField;
			}
			set
			{
				objectNameField = value;
			}
		}

		public string ObjectSize
		{
			get
			{
				return objectSizeField;
			}
			set
			{
				objectSizeField = value;
			}
		}

		public string AdditionalMessage
		{
			get
			{
				return additionalMessageField;
			}
			set
			{
				additionalMessageField = value;
			}
		}

		public string ObjectTime
		{
			get
			{
				return objectTimeField;
			}
			set
			{
				objectTimeField = value;
			}
		}

		public int DiskId
		{
			get
			{
				return diskIdField;
			}
			set
			{
				diskIdField = value;
			}
		}

		public bool IsSubTask
		{
			get
			{
				return isSubTaskField;
			}
			set
			{
				isSubTaskField = value;
			}
		}
	}
}
