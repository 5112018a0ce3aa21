/*
 * Holds the id attribute of an out element; the Id property shares the field and is skipped by the
 * serializer.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class Out_ID {
		
		[XmlAttribute]
		public string id;

		public Out_ID ()
		{
		}
		
		[XmlIgnore]
		public string Id {
			get { return id; }
			set { id = value;  }
		}
	}
}
