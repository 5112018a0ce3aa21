/*
 * Classes for XML serialization: Value holds an arbitrary element, Videoout maps to the
 * "Video-out" type with flags and id attributes, and Winmedia wraps a properties element. Each
 * class serializes a public field and exposes a matching property marked XmlIgnore, so each piece
 * of data is written once. All root elements use the empty namespace.
 */
namespace jobClasses {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Value {
        
        /// <summary>
        /// No element name is given, so the field name "any" is used. Because it is declared as
        /// object, the output depends on the runtime type of the stored value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute()]
        public object any;
        
        /// <summary>
        /// XmlIgnore stops this wrapper from producing a second element next to the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public object Any {
            get {
                return this.any;
            }
            set {
                this.any = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="", TypeName="Video-out")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Videoout {
        
        /// <summary>
        /// Both fields are written as attributes, giving for example &lt;Video-out flags="a"
        /// id="b"/&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string flags;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Flags {
            get {
                return this.flags;
            }
            set {
                this.flags = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Id {
            get {
                return this.id;
            }
            set {
                this.id = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Properties))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class Winmedia {
        
        /// <summary>
        /// Written as a "properties" element. The XmlInclude on the class registers the Properties
        /// type with the serializer.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("properties")]
        public Properties properties;

        /// <summary>
        /// Shares its name with its type and is ignored, so only the field appears in the XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Properties Properties
        {
            get
            {
                return properties;
            }
            set
            {
                properties = value;
            }
        }
    }
}
