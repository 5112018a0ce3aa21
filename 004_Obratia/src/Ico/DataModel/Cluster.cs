/*
 * Holds a cluster's name, which starts as an empty string, not null.
 */
using System;

namespace Obratia.Ico.DataModel
{
    public class Cluster
    {
        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        String name = "";

    }
}
