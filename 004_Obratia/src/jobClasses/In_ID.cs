/*
 * Holds the id attribute of an in element; the Id property reads and writes the same field and is
 * skipped by the serializer.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class In_ID {
		
		[XmlAttribute]
		public string id;

		public In_ID ()
		{
		}
		
		[XmlIgnore]
		public string Id {
			get { return id; }
			set { id = value;  }
		}
	}
}
