/*
 * Holds one destination choice as a display name and a guid string, each a plain get and set
 * property with no checks.
 */
using System;

namespace Obratia.Ico.Editor
{
    public class DestinationSelections
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string guid;
        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }
    }
}
