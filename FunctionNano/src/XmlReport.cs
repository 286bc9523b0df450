using System;
using System.IO;

namespace FunctionNano
{
  [Serializable()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/")]
  public enum XmlAnalyserReportStatus {
    
    Success,
    
    Error,
    
    Warning,
    
    Aborted,
  }
  
  [Serializable()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/")]
  public enum XmlAnalyserReportTaskType {
    
    Internet,
    
    Windows,
    
    UnsafeDeletedFiles,
  }
  
  [Serializable()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/")]
  public enum XmlReportStatus {
    
    Success,
    
    Error,
    
    Warning,
    
    Aborted,
  }
  
  [Serializable()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/XmlPrograms.xsd")]
  public enum XmlBusType {
    
    ebtBusTypeUsb,
    
    ebtBusTypeSd,
    
    ebtBusTypeMmc,
    
    ebtBusTypeFileBackedVirtual,
    
    ebtLegacy,
    
    ebtUnknown,
  }
  
  [Serializable()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/XmlPrograms.xsd")]
  public enum XmlDiskType {
    
    HDD,
    
    FLOPPY,
    
    SSD,
    
    Unknown,
  }
  
  [Serializable()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/XmlPrograms.xsd")]
  public enum XmlFileSystemObjectType {
    
    Region,
    
    Disk,
    
    RegistryKey,
    
    File,
    
    Folder,
  }
  
  [Serializable()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/XmlPrograms.xsd")]
  public enum XmlInternetFileType {
    
    Cookies,
    
    Favorites,
    
    TempFiles,
    
    BrowsingHistory,
    
    FormData,
    
    TypedUrls,
    
    Other,
    
    SiteSpecificData,
  }
  
  [Serializable()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/XmlPrograms.xsd")]
  public enum XmlProgramType {
    
    Internet,
    
    Windows,
  }
}
