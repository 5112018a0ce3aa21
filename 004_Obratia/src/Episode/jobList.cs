/*
 * Holds job objects in a BindingList exposed as a data object, with select, insert and delete
 * methods and lookups keyed on each job's filePath. LoadJob only builds a new job carrying the
 * path, and the static Find helpers read the exporter extension or the description from such a
 * job.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;

namespace Obratia.Episode
{
	[DataObject()]
	public class jobList : BindingList<jobClasses.job>
	{
		#region Data Methods

		[DataObjectMethod(DataObjectMethodType.Select, true)] 
		public List<jobClasses.job> GetJobList()
		{
			// With the default constructor Items wraps a List, so the cast hands back the live
			// backing list rather than a copy, and changes made through it raise no ListChanged
			// events.
			return (List<jobClasses.job>)this.Items;
		}

		[DataObjectMethod(DataObjectMethodType.Insert, true)] 
		public bool AddJob(jobClasses.job j)
		{
			this.Add(j);
			return true;
		}
		
        [DataObjectMethod(DataObjectMethodType.Delete, true)]
		public bool RemoveJob(string filePath)
		{
			// Removes only the first job with that path and returns at once, so the loop never
			// goes on over the changed collection.
			foreach (jobClasses.job j in this.Items)
			{
				if (j.filePath == filePath) 
				{
					this.Remove(j);
					return true;
				}
			}
			return false;
		}
		#endregion
		
		#region Helper Methods
		
		public jobClasses.job GetJob(string filePath)
		{
			foreach (jobClasses.job j in this.Items)
			{
				if (j.filePath == filePath) 
				{
					return j;
				}
			}
			return null;
		}

		public bool LoadAndAddJob(string filePath)
		{
			try
			{
				jobClasses.job newJob = LoadJob(filePath);
				if (newJob != null) AddJob(newJob);
			}
			catch (Exception)
			{
			}
			return true;
		}

		public static jobClasses.job LoadJob(string filePath)
		{
			jobClasses.job theJob = null;
				theJob = new jobClasses.job ();
				theJob.FilePath = filePath;

			return theJob;
		}
 
		public static string FindSettingsExtension (string filePath)
 		{
 			jobClasses.job theJob = LoadJob (filePath);

 			jobClasses.Exporter exporter = theJob.Exporter [0];
 			return Path.GetExtension (exporter.Out_ID);
 		}

 		public static string FindSettingsDescription (string nodetext, string filePath)
 		{
 			jobClasses.job theJob = LoadJob (filePath);
 			if (theJob == null)
 			    return "Could Not Load Job";
 			if (theJob.Description == null || theJob.Description == "")
 				return nodetext;
 			else
 				return theJob.Description;
 		}
		#endregion		
	}
}
