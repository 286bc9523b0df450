using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace FunctionNano
{

	[GeneratedCode("xsd", "2.0.50727.1432")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
	public class XmlProgram
	{
		private string nameField;

		private int[] majorVersionNumberField;

		private XmlTask[] tasksField;

		private XmlProgramType programTypeField;

		private string processNameField;

		private string executableNameField;

		private bool onlyShowIfInstalledField;

		private string uninstallRegistryNameField;

		private string uninstallRegistryPublisherField;

		private string additionalConfigFileField;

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

		[XmlElement("MajorVersionNumber")]
		public int[] MajorVersionNumber
		{
			get
			{
				return majorVersionNumberField;
			}
			set
			{
				majorVersionNumberField = value;
			}
		}

		[XmlElement("XmlTask")]
		public XmlTask[] XmlTask
		{
			get
			{
				return tasksField;
			}
			set
			{
				tasksField = value;
			}
		}

		public XmlProgramType ProgramType
		{
			get
			{
				return programTypeField;
			}
			set
			{
				programTypeField = value;
			}
		}

		public string ProcessName
		{
			get
			{
				return processNameField;
			}
			set
			{
				processNameField = value;
			}
		}

		public string ExecutableName
		{
			get
			{
				return executableNameField;
			}
			set
			{
				executableNameField = value;
			}
		}

		public bool OnlyShowIfInstalled
		{
			get
			{
				return onlyShowIfInstalledField;
			}
			set
			{
				onlyShowIfInstalledField = value;
			}
		}

		public string UninstallRegistryName
		{
			get
			{
				return uninstallRegistryNameField;
			}
			set
			{
				uninstallRegistryNameField = value;
			}
		}

		public string UninstallRegistryPublisher
		{
			get
			{
				return uninstallRegistryPublisherField;
			}
			set
			{
				uninstallRegistryPublisherField = value;
			}
		}

		public string AdditionalConfigFile
		{
			get
			{
				return additionalConfigFileField;
			}
			set
			{
				additionalConfigFileField = value;
			}
		}

        public List<string> ExecutableNames => ExecutableName == null ? new List<string>() : ExecutableName.Split(';').ToList();
	}

	[GeneratedCode("xsd", "2.0.50727.1432")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
	public class XmlTask
	{
		private XmlInternationalizedObject nameField;

		private XmlFileSystemObject[] objectsToDeleteField;

		private XmlSqLiteToModifyObject[] sqLiteToModifyField;

		private XmlInternationalizedObject descriptionField;

		private XmlInternationalizedObject nameForAnalyserField;

		private XmlInternetFileType internetFileTypeField;

		private string idField;

		private int ignoreIdField;

		public XmlInternationalizedObject Name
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

		[XmlElement("ObjectsToDelete")]
		public XmlFileSystemObject[] ObjectsToDelete
		{
			get
			{
				return objectsToDeleteField;
			}
			set
			{
				objectsToDeleteField = value;
			}
		}

		[XmlElement("SqLiteToModify")]
		public XmlSqLiteToModifyObject[] SqLiteToModify
		{
			get
			{
				return sqLiteToModifyField;
			}
			set
			{
				sqLiteToModifyField = value;
			}
		}

		public XmlInternationalizedObject Description
		{
			get
			{
				return descriptionField;
			}
			set
			{
				descriptionField = value;
			}
		}

		public XmlInternationalizedObject NameForAnalyser
		{
			get
			{
				return nameForAnalyserField;
			}
			set
			{
				nameForAnalyserField = value;
			}
		}

		public XmlInternetFileType InternetFileType
		{
			get
			{
				return internetFileTypeField;
			}
			set
			{
				internetFileTypeField = value;
			}
		}

		public string id
		{
			get
			{
				return idField;
			}
			set
			{
				idField = value;
			}
		}

		public int IgnoreId
		{
			get
			{
				return ignoreIdField;
			}
			set
			{
				ignoreIdField = value;
			}
		}
	}

	[GeneratedCode("xsd", "2.0.50727.1432")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://tempuri.org/XmlPrograms.xsd")]
	public class XmlInternationalizedObject
	{
		private string enField;

		private string deField;

		private string frField;

		private string jaField;

		public string en
		{
			get
			{
				return enField;
			}
			set
			{
				enField = value;
			}
		}

		public string de
		{
			get
			{
				return deField;
			}
			set
			{
				deField = value;
			}
		}

		public string fr
		{
			get
			{
				return frField;
			}
			set
			{
				frField = value;
			}
		}

		public string ja
		{
			get
			{
				return jaField;
			}
			set
			{
				jaField = value;
			}
		}
	}

	/// <summary>
	/// The programs whose data can be erased (the browsers), read from the XmlPrograms.xml data
	/// that ships inside this assembly, and their tasks.
	/// </summary>
	public static class XmlPrograms
	{
		private const string XmlNamespace = "http://tempuri.org/XmlPrograms.xsd";

		/// <summary>
		/// The tags that paths in the data may hold, with the folders they stand for.
		/// </summary>
		public static Dictionary<string, string> BasicKnownXmlTags => new Dictionary<string, string>
		{
			{ "%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) },
			{ "%LOCALAPPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) },
			{ "%USERPROFILE%", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) }
		};

		/// <summary>
		/// The programs in the data, in their order there.
		/// </summary>
		public static XmlProgram[] Programs
		{
			get
			{
				var serializer = new XmlSerializer(typeof(XmlProgram[]), new XmlRootAttribute("XmlPrograms") { Namespace = XmlNamespace });
				using Stream data = typeof(XmlPrograms).Assembly.GetManifestResourceStream("FunctionNano.XmlPrograms.xml");
				return (XmlProgram[])serializer.Deserialize(data);
			}
		}

		/// <summary>
		/// One task for each task of each program that is installed or shown anyway, named in the
		/// current language.
		/// </summary>
		public static List<BaseTask> ToTaskList()
		{
			var tasks = new List<BaseTask>();
			foreach (XmlProgram program in Programs)
			{
				string version = FindInstalledVersion(program, out bool registered);
				bool installed = registered || program.XmlTask.Any(task => ProgramDataExists(task, program.AdditionalConfigFile));
				if (program.OnlyShowIfInstalled && !installed) continue;
				bool supported = program.MajorVersionNumber == null || program.MajorVersionNumber.Length == 0 || !Version.TryParse(version, out Version parsed) || program.MajorVersionNumber.Contains(parsed.Major);
				foreach (XmlTask xmlTask in program.XmlTask)
				{
					var task = new BaseTask
					{
						Id = new Guid(xmlTask.id),
						Name = Translate(xmlTask.Name),
						NameForAnalyser = Translate(xmlTask.NameForAnalyser),
						Description = Translate(xmlTask.Description),
						ProgramName = program.Name,
						IgnoreId = (BaseTask.IgnoreID)xmlTask.IgnoreId,
						AdditionalConfigFile = program.AdditionalConfigFile,
						ProgramIsInstalled = installed,
						InstalledProgramMajorVersionIsSupported = supported,
						DisplayProgramVersion = version ?? string.Empty,
						IsNotAvailibleInBlueCon = true
					};
					foreach (XmlFileSystemObject obj in xmlTask.ObjectsToDelete ?? new XmlFileSystemObject[0])
						task.PredefinedFileSystemObjects.Add(obj);
					foreach (XmlSqLiteToModifyObject database in xmlTask.SqLiteToModify ?? new XmlSqLiteToModifyObject[0])
						foreach (string path in ResolvePath(database.Path, program.AdditionalConfigFile))
							task.SqLiteModifikationObjects.Add(new XmlSqLiteToModifyObject { Path = path, Script = database.Script });
					BaseTask.AllTasks[task.Id] = task;
					tasks.Add(task);
				}
			}
			return tasks;
		}

		/// <summary>
		/// The path with its tags replaced and, for a Firefox profile placeholder, one path per
		/// profile in configFile (none when there is no such file).
		/// </summary>
		public static string[] ResolvePath(string path, string configFile)
		{
			foreach (KeyValuePair<string, string> tag in BasicKnownXmlTags)
				path = path.Replace(tag.Key, tag.Value);
			string[] paths;
			// The data writes Windows paths; elsewhere the separators are turned round (the config
			// file's before it is read, the results' below).
			try
			{
				paths = ProgramSpecific.ReplaceFirefoxProfilePath((configFile ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar), path);
			}
			catch (FileNotFoundException)
			{
				paths = new string[0];
			}
			return paths.Select(p => p.Replace('\\', Path.DirectorySeparatorChar)).ToArray();
		}

		private static bool ProgramDataExists(XmlTask task, string configFile)
		{
			IEnumerable<string> paths = (task.ObjectsToDelete ?? new XmlFileSystemObject[0]).Select(obj => obj.ObjectPath)
				.Concat((task.SqLiteToModify ?? new XmlSqLiteToModifyObject[0]).Select(database => database.Path));
			return paths.SelectMany(path => ResolvePath(path, configFile)).Any(path => File.Exists(path) || Directory.Exists(path));
		}

		private static string Translate(XmlInternationalizedObject text)
		{
			if (text == null) return string.Empty;
			string translated = SettingClass.CurrentCulture.TwoLetterISOLanguageName switch
			{
				"de" => text.de,
				"fr" => text.fr,
				"ja" => text.ja,
				_ => null
			};
			return string.IsNullOrEmpty(translated) ? text.en : translated;
		}

		/// <summary>
		/// The version in the program's uninstall entry; null when Windows lists no such entry.
		/// </summary>
		private static string FindInstalledVersion(XmlProgram program, out bool registered)
		{
			registered = false;
			if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(program.UninstallRegistryName)) return null;
			const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
			foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
			{
				foreach (string keyPath in new[] { uninstall, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
				{
					using RegistryKey key = root.OpenSubKey(keyPath);
					if (key == null) continue;
					foreach (string name in key.GetSubKeyNames())
					{
						using RegistryKey entry = key.OpenSubKey(name);
						string displayName = entry?.GetValue("DisplayName") as string;
						string publisher = entry?.GetValue("Publisher") as string ?? string.Empty;
						if (displayName == null || !displayName.Contains(program.UninstallRegistryName)) continue;
						if (!string.IsNullOrEmpty(program.UninstallRegistryPublisher) && !publisher.Contains(program.UninstallRegistryPublisher)) continue;
						registered = true;
						return entry.GetValue("DisplayVersion") as string;
					}
				}
			}
			return null;
		}
	}
}
