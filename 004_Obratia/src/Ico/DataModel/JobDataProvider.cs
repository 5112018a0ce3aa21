/*
 * Builds a fixed set of sample batches, workflows, tasks and jobs once, and exposes them through
 * static collections and simple query methods. The static constructor fills the collections on
 * first use of the class. Each batch gets two source files and its own workflow of four tasks, and
 * one job is created for every task and source-file pair. GetJobs filters the shared job list by
 * cluster and batch name, and the small Batch, Workflow and Task classes hold plain settable
 * state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Obratia.Ico.Editor;

namespace Obratia.Ico.DataModel
{
	public static class JobDataProvider
	{
		/// <summary>
		/// C# runs the static field initializers (counter, jobs, workflows, batches) before this
		/// body, even though they are declared below it, so CreateData finds the collections
		/// already created.
		/// </summary>
		static JobDataProvider()
		{
			CreateData();
		}
		private static void CreateData()
		{
			// Four batches (i from 1 to 4), each with two source files such as "video1_1.m4v" and
			// "video1_2.m4v".
			for (int i = 1; i < 5; i++)
			{
				Batch batch = new Batch() { Id = "" + i, Name = "Batch " + i };
				for (int k = 1; k < 3; k++)
					batch.SourceFiles.Add("video" + i + "_" + k + ".m4v");
				// This is string concatenation from left to right, so for i = 1 the Id becomes "1"
				// and then "1100", not 101.
				Workflow workflow = new Workflow() { Id = "" + i + 100, Name = "Workflow " + i };
				workflow.AddTask("Encode H264");
				workflow.AddTask("Upload iTunes");
				workflow.AddTask("Encode Flash");
				workflow.AddTask("Upload Vimeo");
				// Four tasks times two source files gives eight jobs per batch, thirty-two in all.
				foreach (Task task in workflow.Tasks)
				{
					// The shared counter advances five times per job, starting from 1. The first
					// job starts at +2 minutes, completes at +11 and was last updated at +7, with
					// Id "5" and progress 6, and the next job starts from 7. Batches 3 and 4 go to
					// "Test", the others to "Production".
					foreach(string source in batch.SourceFiles)
					jobs.Add(new Job(task, batch, source)
					{
						StartTime = DateTime.Now + TimeSpan.FromMinutes(++counter),
						CompletedTime = DateTime.Now + TimeSpan.FromMinutes(++counter + 8),
						LastUpdate = DateTime.Now + TimeSpan.FromMinutes(++counter + 3),
						Id = "" + ++counter,
						Progress = ++counter % 100,
						Submitter = "client" + i,
						StatusMessage = "Complete",
											 Cluster = (i > 2) ? "Test" : "Production"
					});
				}
				Batches.Add(batch);
			}
		}

		/// <summary>
		/// Shared by every generated job, so their ids and times all differ.
		/// </summary>
		private static int counter = 1;
		private static ObservableCollection<Job> jobs = new ObservableCollection<Job>();
		public static ObservableCollection<Job> Jobs
		{
			get { return JobDataProvider.jobs; }
			set { JobDataProvider.jobs = value; }
		}
		private static ObservableCollection<Workflow> workflows = new ObservableCollection<Workflow>();
		public static ObservableCollection<Workflow> Workflows
		{
			get { return JobDataProvider.workflows; }
			set { JobDataProvider.workflows = value; }
		}
		private static ObservableCollection<Batch> batches = new ObservableCollection<Batch>();
		public static ObservableCollection<Batch> Batches
		{
			get { return JobDataProvider.batches; }
			set { JobDataProvider.batches = value; }
		}

		#region Data methods
		/// <summary>
		/// Ignores its argument and builds a new list of the same two clusters on each call.
		/// </summary>
		public static List<Cluster> GetClusters(int test)
		{
			return new List<Cluster>() { new Cluster() { Name = "Local" }, new Cluster() { Name = "Obratia Encoding Service" } };
		}

		/// <summary>
		/// An empty filter string matches everything, and any other value must be a substring of
		/// the job's Cluster or of its batch's Name. The query is deferred, so it reads Jobs when
		/// it is enumerated rather than when GetJobs is called.
		/// </summary>
		public static IEnumerable<Job> GetJobs(string clusterString, string batchName)
		{
			Console.WriteLine(clusterString + " " + batchName);
			IEnumerable<Job> jobList = from data in Jobs
															where (data.Cluster.Contains(clusterString) || clusterString == "") &&
															(data.Batch.Name.Contains(batchName) || batchName == "")
															select data;
			return jobList;
		}
		/// <summary>
		/// Ignores its argument and returns a deferred pass-through over Batches.
		/// </summary>
		public static IEnumerable<Batch> GetBatches(int test)
		{
			IEnumerable<Batch> batchList = from data in Batches
																		 select data;
			return batchList;
		}

		#endregion

	}

	public class Batch
	{
		private string id = "1";
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		private string name = "sdfs";
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private Workflow workflow;
		public Workflow Workflow
		{
			get { return workflow; }
			set { workflow = value; }
		}

		private List<string> sourceFiles = new List<string>();

		public List<string> SourceFiles
		{
			get { return sourceFiles; }
			set { sourceFiles = value; }
		}
	}
	public class Workflow
	{
		private string id = "1";
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		private string name = "sdfs";
		public string Name
		{
			get { return name; }
			set { name = value; }
		}


		private List<Task> tasks = new List<Task>();
		public List<Task> Tasks
		{
			get { return tasks; }
			set { tasks = value; }
		}
		/// <summary>
		/// The new task keeps a back-reference to this workflow.
		/// </summary>
		public void AddTask(string description)
		{
			Tasks.Add(new Task() { Workflow = this, Description = description });
		}
	}
	public class Task
	{
		private GraphNode.NodeTypes type = GraphNode.NodeTypes.source;
		public GraphNode.NodeTypes Type
		{
			get { return type; }
			set { type = value; }
		}

		private Workflow workflow;
		public Workflow Workflow
		{
			get { return workflow; }
			set { workflow = value; }
		}

		private string description = "";
		public string Description
		{
			get { return description; }
			set { description = value; }
		}
	}
}
