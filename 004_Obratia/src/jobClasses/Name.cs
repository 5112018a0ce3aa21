/*
 * Holds one object value written as an any child element; the Any property shares the field and is
 * skipped by the serializer.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class Name {
		
		[XmlElement]
		public object any;

		public Name ()
		{
		}
		
		[XmlIgnore]
		public object Any {
			get { return any; }
			set { any = value;  }
		}
	}
}
