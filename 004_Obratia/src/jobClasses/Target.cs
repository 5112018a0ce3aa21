/*
 * Wraps one arbitrary object that XmlSerializer writes as a child element named after the field,
 * any; the Any property mirrors the field and is excluded from XML.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [Serializable]
    public class Target {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public object any;

        /// <remarks/>
        [XmlIgnore]
        public object Any {
            get {
                return any;
            }
            set {
                any = value;
            }
        }
    }
}
