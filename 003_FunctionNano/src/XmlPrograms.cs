using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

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
}
