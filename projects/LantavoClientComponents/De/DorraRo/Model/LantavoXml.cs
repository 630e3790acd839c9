namespace De.DorraRo.Model {
    using System.Linq;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoStep", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoStep {
        
        private string imageFileNameField;
        
        private System.Collections.Generic.List<LantavoTextWithLanguage> textField;
        
        private int idField;
        
        public LantavoStep() {
            this.textField = new System.Collections.Generic.List<LantavoTextWithLanguage>();
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ImageFileName {
            get {
                return this.imageFileNameField;
            }
            set {
                this.imageFileNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Text", Order=1)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<LantavoTextWithLanguage> Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoTextWithLanguage", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoTextWithLanguage {
        
        private string bodyField;
        
        private string languageIdField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Body {
            get {
                return this.bodyField;
            }
            set {
                this.bodyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LanguageId {
            get {
                return this.languageIdField;
            }
            set {
                this.languageIdField = value;
            }
        }

        public static string GetLocalizedText(System.Collections.Generic.IEnumerable<LantavoTextWithLanguage> allTexts, string languageId)
        {
            if (allTexts != null && allTexts.Count() > 0)
            {
                var localizedText = allTexts.FirstOrDefault(x => !string.IsNullOrEmpty(x.LanguageId) && x.LanguageId.StartsWith(languageId));
                if (localizedText == null)
                {
                    var baseLanguage = languageId.Substring(0, 2);
                    localizedText = allTexts.FirstOrDefault(x => !string.IsNullOrEmpty(x.LanguageId) && x.LanguageId.StartsWith(baseLanguage));
                }
                if(localizedText == null)
                {
                    localizedText = allTexts.FirstOrDefault(x => string.IsNullOrEmpty(x.LanguageId));
                }
                if(localizedText == null)
                {
                    localizedText = allTexts.FirstOrDefault(x => x.LanguageId == "en-US");
                }
                if (localizedText == null)
                {
                    localizedText = allTexts.First();
                }
                return localizedText.Body;
            }

            return null;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoCECallCodes", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoCECallCodes {
        
        private System.Collections.Generic.List<string> codeField;
        
        public LantavoCECallCodes() {
            this.codeField = new System.Collections.Generic.List<string>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Code", Order=0)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<string> Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoJamCodes", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoJamCodes {
        
        private System.Collections.Generic.List<string> codeField;
        
        public LantavoJamCodes() {
            this.codeField = new System.Collections.Generic.List<string>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Code", Order=0)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<string> Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=true)]
    [System.Runtime.Serialization.DataContractAttribute(Name="LantavoDoorOpenCodes", Namespace="http://tempuri.org/LantavoXml.xsd", IsReference=true)]
    public class LantavoDoorOpenCodes {
        
        private System.Collections.Generic.List<string> codeField;
        
        public LantavoDoorOpenCodes() {
            this.codeField = new System.Collections.Generic.List<string>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Code", Order=0)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<string> Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }
}
