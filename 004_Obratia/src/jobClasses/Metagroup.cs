/*
 * Maps a meta-group element holding repeated meta children and a type attribute, with methods that
 * find, upsert and remove entries by exact name. The constructor does not create the meta list, so
 * those methods need it assigned or deserialized first.
 */
using System;
using System.Xml.Serialization;

namespace jobClasses
{
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(
        Namespace="", 
        TypeName="Meta-group")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class Metagroup {
		
		[XmlElement("meta", typeof(Meta))]
		public System.Collections.Generic.List<Meta> meta;
		
		[XmlAttribute]
		public string type;

		public Metagroup ()
		{ }
		
		[XmlIgnore]
		public System.Collections.Generic.List<Meta> Meta {
			get { return meta; }
			set { meta = value;  }
		}

		[XmlIgnore]
		public string Type {
			get { return type; }
			set { type = value;  }
		}
		
		/// <summary>
		/// Updates the first entry with that name in place, or else appends a new Meta, so names
		/// stay unique as long as only this method adds them.
		/// </summary>
		public Meta AddMeta(String metaName, String metaValue)
		{
		   foreach (Meta o in this.Meta)
		   {
		       if (o.Name == metaName)
		       {
				 o.Value = metaValue;
		         return o;
		       }
		   }
           Meta newMeta = new Meta();
		   newMeta.name = metaName;
		   newMeta.value = metaValue;
		   
   		   this.Meta.Add(newMeta);
		   return newMeta;
		}
		
		public Meta GetMeta(String metaName)
		{
		   foreach (Meta o in this.Meta)
		   {
		       if (o.Name == metaName) return o;
		   }
		   return null;
		}
		
		public void RemoveMeta(String metaName)
		{
		   foreach (Meta o in this.Meta)
		   {
		       if (o.Name == metaName) 
			   {
			      this.Meta.Remove(o);
				  return;
			   }
		   }
		}
	}
}
