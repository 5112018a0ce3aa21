namespace Obratia.Ico.EnvironmentMonitor
{
	/// <summary>
	/// Represents a single item in the entries in the Job Filter combo box
	/// </summary>
	public class JobFilterItem
	{
		/// <summary>
		/// The field we use to display the item in the combo box
		/// </summary>
		string _title;

		/// <summary>
		/// The field we use to identify the type of object
		/// </summary>
		object _value = null;


		/// <summary>
		/// Gets/sets the Title
		/// </summary>
		public string Title 
		{ 
			// No checks on the title, so a null or duplicate title is accepted as is.
			set { _title = value; }
			get { return _title; }
		}


		/// <summary>
		/// Gets/sets the Value
		/// </summary>
		public object Value
		{
			// Value starts null and takes any object, so code reading it must allow for null.
			set { _value = value; }
			get { return _value; }
		}
	}
}
