namespace De.Lantavo.Installer
{
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("Package", Namespace="", IsNullable=false)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoPackage", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoPackage {
        
        private LantavoPackageFile fileField;
        
        private LantavoMaintenance maintenanceField;
        
        private string formatVersionField;
        
        private string productNameField;
        
        public LantavoPackage() {
            this.maintenanceField = new LantavoMaintenance();
            this.fileField = new LantavoPackageFile();
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        [System.Runtime.Serialization.DataMember()]
        public LantavoPackageFile File {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        [System.Runtime.Serialization.DataMember()]
        public LantavoMaintenance Maintenance {
            get {
                return this.maintenanceField;
            }
            set {
                this.maintenanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string FormatVersion {
            get {
                return this.formatVersionField;
            }
            set {
                this.formatVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string ProductName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoPackageFile", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoPackageFile {
        
        private LantavoPackageFileTypes fileTypeField;
        
        private string msiFileNameField;
        
        private string msiHashField;
        
        private string versionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public LantavoPackageFileTypes FileType {
            get {
                return this.fileTypeField;
            }
            set {
                this.fileTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string MsiFileName {
            get {
                return this.msiFileNameField;
            }
            set {
                this.msiFileNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string MsiHash {
            get {
                return this.msiHashField;
            }
            set {
                this.msiHashField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoPathEntry", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoPathEntry {
        
        private string pathField;
        
        private string commentField;

        private string localizationKeyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string Path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string LocalizationKey {
            get {
                return this.localizationKeyField;
            }
            set {
                this.localizationKeyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoExecutePathEntry", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoExecutePathEntry : LantavoPathEntry {
        
        private string commandLineField;
        
        private int maxWaitTimeField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string CommandLine {
            get {
                return this.commandLineField;
            }
            set {
                this.commandLineField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public int MaxWaitTime {
            get {
                return this.maxWaitTimeField;
            }
            set {
                this.maxWaitTimeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoMaintenance", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoMaintenance {
        
        private System.Collections.Generic.List<LantavoPathEntry> folderToDeleteField;
        
        private System.Collections.Generic.List<LantavoPathEntry> fileToDeleteField;
        
        private System.Collections.Generic.List<LantavoExecutePathEntry> fileToExecuteField;
        
        public LantavoMaintenance() {
            this.fileToExecuteField = new System.Collections.Generic.List<LantavoExecutePathEntry>();
            this.fileToDeleteField = new System.Collections.Generic.List<LantavoPathEntry>();
            this.folderToDeleteField = new System.Collections.Generic.List<LantavoPathEntry>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FolderToDelete", Order=0)]
        [System.Runtime.Serialization.DataMember()]
        public System.Collections.Generic.List<LantavoPathEntry> FolderToDelete {
            get {
                return this.folderToDeleteField;
            }
            set {
                this.folderToDeleteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FileToDelete", Order=1)]
        [System.Runtime.Serialization.DataMember()]
        public System.Collections.Generic.List<LantavoPathEntry> FileToDelete {
            get 
            {
                return this.fileToDeleteField; 
            }
            set 
            { 
                this.fileToDeleteField = value; 
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("FileToExecute", Order=2)]
        [System.Runtime.Serialization.DataMember()]
        public System.Collections.Generic.List<LantavoExecutePathEntry> FileToExecute {
            get {
                return this.fileToExecuteField;
            }
            set {
                this.fileToExecuteField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("PackageList", Namespace="", IsNullable=false)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoPackageInfoList", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoPackageInfoList {
        
        private System.Collections.Generic.List<LantavoPackageInfo> packageField;
        
        public LantavoPackageInfoList() {
            this.packageField = new System.Collections.Generic.List<LantavoPackageInfo>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Package", Order=0)]
        [System.Runtime.Serialization.DataMember()]
        public System.Collections.Generic.List<LantavoPackageInfo> Package {
            get {
                return this.packageField;
            }
            set {
                this.packageField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoPackageInfo", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoPackageInfo {
        
        private string packageNameField;
        
        private string projectNameField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string PackageName {
            get {
                return this.packageNameField;
            }
            set {
                this.packageNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.Runtime.Serialization.DataMember()]
        public string ProjectName {
            get {
                return this.projectNameField;
            }
            set {
                this.projectNameField = value;
            }
        }
    }
}
