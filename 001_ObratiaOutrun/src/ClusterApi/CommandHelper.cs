/*
 * A single shared instance, reachable only through Instance, loads an XML file and writes the name
 * attribute of each command element, found at any depth, to the console.
 */
using System.Collections.Generic;
using System.Xml;

namespace Obratia.Outrun.ClusterApi
{
    public sealed class CommandHelper
    {
        static readonly CommandHelper instance = new CommandHelper();

        private CommandHelper() { }

        public static CommandHelper Instance
        {
            get { return instance; }
        }

        public string ParseCommandXml(string filePath)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(filePath);
            XmlElement root = doc.DocumentElement;
            XmlNodeList commandNodes = root.SelectNodes("//command");
            List<string> cmdList = new List<string>();
            
            foreach (XmlNode value in commandNodes)
            {
                cmdList.Add(value.Attributes["name"].Value);
                System.Console.WriteLine(value.Attributes["name"].Value);
            }
            return "";
        }
    }
}
