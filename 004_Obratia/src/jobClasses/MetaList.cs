/*
 * Holds Meta entries in a BindingList exposed as a data object, with select, insert and delete
 * methods and a lookup that match on Name.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace jobClasses
{
	[DataObject()]
	public class MetaList : BindingList<jobClasses.Meta>
	{
		#region Data Methods

		[DataObjectMethod(DataObjectMethodType.Select, true)] 
		public List<jobClasses.Meta> GetMetaList()
		{
			return (List<jobClasses.Meta>)this.Items;
		}

		[DataObjectMethod(DataObjectMethodType.Insert, true)] 
		public bool AddMeta(jobClasses.Meta m)
		{
			this.Add(m);
			return true;
		}

		[DataObjectMethod(DataObjectMethodType.Insert, true)] 
		public bool AddMeta(string name, string value)
		{
			// Rejects a null or empty name but does not look for an existing one, so a name can be
			// added twice, and then GetMeta and RemoveMeta act on the first.
			if ((name==null) ||(name.Length==0)) 
				throw new ArgumentException("name cannot be null or string.Empty");
			Meta m = new jobClasses.Meta();
			m.Name		= name;
			m.Value		= value;
			this.Add(m);
			
			return true;
		}


        [DataObjectMethod(DataObjectMethodType.Delete, true)]
		 public bool RemoveMeta(string name)
		 {
		 	// Returns right after Remove so the loop never moves on over the changed collection.
		 	foreach (jobClasses.Meta m in Items) 
		 	{
		 		if ((m.Name!=null) && (m.Name==name)) 
		 		{
		 			this.Remove(m);
		 			return true;
		 		}
		 	}
		 	return false;
		 }
		#endregion
		
		#region Helper Methods
		
		public jobClasses.Meta GetMeta(string name)
		{
			foreach (jobClasses.Meta m in Items)
			{
				if ((m.Name!=null) && (m.Name==name)) 
				{
					return m;
				}
			}
			return null;
		}
		
		#endregion		

	}
}
