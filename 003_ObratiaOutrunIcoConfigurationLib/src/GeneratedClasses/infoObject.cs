namespace Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class infoObject {
        
        private string[] inField;
        
        private string[] outField;
        
        private int[] rateField;
        
        private int[] channelField;
        
        private string nameField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute("in")]
        public string[] @in {
            get {
                return this.inField;
            }
            set {
                this.inField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("out")]
        public string[] @out {
            get {
                return this.outField;
            }
            set {
                this.outField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("rate")]
        public int[] rate {
            get {
                return this.rateField;
            }
            set {
                this.rateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("channel")]
        public int[] channel {
            get {
                return this.channelField;
            }
            set {
                this.channelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
