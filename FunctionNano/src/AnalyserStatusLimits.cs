using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
namespace FunctionNano
{

    #pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/AnalyserStatusLimits.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vendor.example/AnalyserStatusLimits.xsd", IsNullable=false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class AnalyserStatusLimits {
        
        private AnalyserStatusLimit warningLevelZeroField;
        
        private AnalyserStatusLimit warningLevelOneField;
        
        private AnalyserStatusLimit warningLevelTwoField;
        
        private AnalyserStatusLimit warningLevelThreeField;
        
        private AnalyserStatusLimit warningLevelFourField;
        
        public AnalyserStatusLimit WarningLevelZero
        {
            get
            {
                return this.warningLevelZeroField;
            }
            set
            {
                this.warningLevelZeroField = value;
            }
        }

        public AnalyserStatusLimit WarningLevelOne
        {
            get
            {
                return this.warningLevelOneField;
            }
            set
            {
                this.warningLevelOneField = value;
            }
        }

        public AnalyserStatusLimit WarningLevelTwo
        {
            get
            {
                return this.warningLevelTwoField;
            }
            set
            {
                this.warningLevelTwoField = value;
            }
        }
        
        public AnalyserStatusLimit WarningLevelThree
        {
            get
            {
                return this.warningLevelThreeField;
            }
            set
            {
                this.warningLevelThreeField = value;
            }
        }

        public AnalyserStatusLimit WarningLevelFour
        {
            get
            {
                return this.warningLevelFourField;
            }
            set
            {
                this.warningLevelFourField = value;
            }
        }

        public static AnalyserStatusLimits ToObject(string xmlData)
        {
            StringReader sr = null;
            XmlTextReader xr = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(AnalyserStatusLimits));
                sr = new StringReader(xmlData);
                xr = new XmlTextReader(sr);
                xr.XmlResolver = null;
                return (AnalyserStatusLimits)xs.Deserialize(xr);
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                return null;
            }
            finally
            {
                if (sr != null) sr.Close();
                if (xr != null) xr.Close();
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/AnalyserStatusLimits.xsd")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class AnalyserStatusLimit {
        
        private long foundInternetFilesThresholdField;
        
        private long foundWindowsFilesThresholdField;
        
        private long foundNotProperlyDeletedFilesThresholdField;
        
        private int timeThresholdField;
        
        public long FoundInternetFilesThreshold
        {
            get
            {
                return this.foundInternetFilesThresholdField;
            }
            set
            {
                this.foundInternetFilesThresholdField = value;
            }
        }
    
        public long FoundWindowsFilesThreshold
        {
            get
            {
                return this.foundWindowsFilesThresholdField;
            }
            set
            {
                this.foundWindowsFilesThresholdField = value;
            }
        }
    
        public long FoundNotProperlyDeletedFilesThreshold
        {
            get
            {
                return this.foundNotProperlyDeletedFilesThresholdField;
            }
            set
            {
                this.foundNotProperlyDeletedFilesThresholdField = value;
            }
        }
    
        public int TimeThreshold
        {
            get
            {
                return this.timeThresholdField;
            }
            set
            {
                this.timeThresholdField = value;
            }
        }
    }
    
    #pragma warning restore 1591
}
