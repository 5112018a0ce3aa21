/*
 * Maps an element with one tokens attribute, typed as Meta-movie in XML; Tokens wraps the same
 * field and is skipped by the serializer.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(
        Namespace="", 
        TypeName="Meta-movie")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class Metamovie {
		
		[XmlAttribute]
		public string tokens;

		public Metamovie ()
		{ }
		
		[XmlIgnore]
		public string Tokens {
			get { return tokens; }
			set { tokens = value;  }
		}
	}
}
