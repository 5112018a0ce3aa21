/*
 * Maps an element with one tokens attribute, typed as Meta-audio-track in XML; the Tokens property
 * shares the field and is skipped by the serializer.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(
        Namespace="", 
        TypeName="Meta-audio-track")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class Metaaudiotrack {
		
		[XmlAttribute]
		public string tokens;

		public Metaaudiotrack ()
		{ }
		
		[XmlIgnore]
		public string Tokens {
			get { return tokens; }
			set { tokens = value;  }
		}
	}
}
