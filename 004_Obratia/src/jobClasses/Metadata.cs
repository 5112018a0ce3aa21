/*
 * Maps the Meta-data type: repeated meta-group elements, one optional meta-movie-info element and
 * a metafile attribute. The constructor creates nothing, so the group list and the movie info stay
 * null until assigned or read from XML, and a null movie info is left out on write.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(
        Namespace="", 
        TypeName="Meta-data")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(Metamovieinfo))]
	public class Metadata {
		
		[XmlElement("meta-group", typeof(Metagroup))]
		public System.Collections.Generic.List<Metagroup> metagroup;
		
		[XmlElement("meta-movie-info")]
		public Metamovieinfo metamovieinfo;
		
		[XmlAttribute]
		public string metafile;

		public Metadata ()
		{ }
		
		[XmlIgnore]
		public System.Collections.Generic.List<Metagroup> Metagroup {
			get { return metagroup; }
			set { metagroup = value;  }
		}

		[XmlIgnore]
		public Metamovieinfo Metamovieinfo {
			get { return metamovieinfo; }
			set { metamovieinfo = value;  }
		}
		
		[XmlIgnore]
		public string Metafile {
			get { return metafile; }
			set { metafile = value;  }
		}
	}
}
