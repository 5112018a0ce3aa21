namespace Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class info {
        
        private infoCommon commonField;
        
        private infoImporter importerField;
        
        private infoObject[] objectsField;
        
        public infoCommon common {
            get {
                return this.commonField;
            }
            set {
                this.commonField = value;
            }
        }
        
        public infoImporter importer {
            get {
                return this.importerField;
            }
            set {
                this.importerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("object", IsNullable=false)]
        public infoObject[] objects {
            get {
                return this.objectsField;
            }
            set {
                this.objectsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class infoCommon {
        
        private string typeField;
        
        private string subTypeField;
        
        private string mediaField;
        
        private string nameField;
        
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public string subType {
            get {
                return this.subTypeField;
            }
            set {
                this.subTypeField = value;
            }
        }
        
        public string media {
            get {
                return this.mediaField;
            }
            set {
                this.mediaField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
