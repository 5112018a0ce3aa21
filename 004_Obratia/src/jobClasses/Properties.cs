/*
 * XML data classes for a list of properties: Properties maps each property child element to a
 * Property, and each Property holds a name element, a value element and any number of target
 * elements. The public fields carry the XmlSerializer mapping, while the same-named properties are
 * marked XmlIgnore so each value is written only once.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace jobClasses
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [Serializable]
    public class Properties {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("property", typeof(Property))]
        public List<Property> property;

        /// <remarks/>
        [XmlIgnore]
        public List<Property> Property {
            // Returns the same list object as the field, so changes made through either are seen
            // by the serializer.
            get {
                return property;
            }
            set {
                property = value;
            }
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.Xml.Serialization.XmlInclude(typeof(Name))]
    [System.Xml.Serialization.XmlInclude(typeof(Value))]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [Serializable]
    public class Property {
        [System.Xml.Serialization.XmlElementAttribute("name")]
        public Name name;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("value")]
        public Value value;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("target", typeof(Target))]
        public Target[] target;
        
        [XmlIgnore]
        public Name Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
        
        [XmlIgnore]
        public Value Value {
            get {
                return value;
            }
            set {
                // The setter parameter value hides the field of the same name, so this.value is
                // needed to assign the field.
                this.value = value;
            }
        }
        
        /// <remarks/>
        [XmlIgnore]
        public Target[] Target {
            get {
                return target;
            }
            set {
                target = value;
            }
        }
    }
}
