/*
 * Holds a storage entry's name and path, and gives a display form of the path that is URL-decoded
 * with any embedded password masked.
 */
using System;
using System.Web;

using Obratia.Ico.DataModel;

namespace Obratia.Ico
{
	public class StorageViewModel : ViewModelBase
	{
		private String name;
		public String Name
		{
			get { return name; }
			set { name = value; }
		}

		private String path;
		public String Path
		{
			get { return path; }
			set { path = value; }
		}

		public String DecodedPath
		{
			get {
				// decode any url encoded items
				string str = path;
				string pw = Obratia.Ico.DataModel.UrlModel.UrlPassword(str);
				str = HttpUtility.UrlDecode(str);
				// A null or empty password skips masking; a password "abc" would appear as "***".
				if (pw != null && String.Empty != pw)
				{
					str = str.Replace(pw, new String('*', pw.Length));
				}
				return str;
			}
		}
	} // end class StorageViewModel
} // end namespace
