/*
 * Maps a name and value pair to two XML attributes; the properties share those fields and are
 * skipped by the serializer.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class Meta {
		
		[XmlAttribute]
		public string name;
		
		[XmlAttribute]
		public string value;

		public Meta ()
		{ }
		
		[XmlIgnore]
		public string Name {
			get { return name; }
			set { name = value;  }
		}

		[XmlIgnore]
		public string Value {
			get { return value; }
			// The this prefix is needed because the setter parameter named value hides the field.
			set { this.value = value;  }
		}
	}
}
