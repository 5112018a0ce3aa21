using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyList : IProperty
    {
        List<IProperty> listValue = new List<IProperty>();

        public PropertyList()
        {
            listValue = new List<IProperty>();
        }

        /// <summary>
        /// Keeps the caller's list rather than a copy, so changes made on either side are shared.
        /// </summary>
        public PropertyList(List<IProperty> aValue)
        {
            listValue = aValue;
        }

        public PropertyList(string aValue)
        {
            listValue = new List<IProperty>();
            List<string> tokens = new List<string>();
            // Passes comma as the separator and square brackets as delimiters to the tokenizer,
            // then parses each resulting token with Property.decode_string.
            StringUtils.TokenizeString(aValue, ",", "[", "]", tokens);
            foreach (var token in tokens)
            {
                listValue.Add(Property.decode_string(token));
            }
        }

        public PropertyKind kind() {
            return PropertyKind.List;        	
        }
        
        public void encode(MemoryStream stream) {
            stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(listValue.Count)), 0, 4);
            foreach (var prop in listValue) {
                // The kind tag goes before each element so the decoder knows which type to create.
                stream.Write(BitConverter.GetBytes((char)(byte)(prop.kind())), 0, 1);
                prop.encode(stream);
            }		
        }
        
        public void decode(MemoryStream stream) {
            byte[] buffer = new byte[4];
            stream.Read(buffer, 0, 4);
            int numberOfProps = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
            for (int i = 0; i < numberOfProps; ++i) {
                // Appends to the existing list, so decoding into a non-empty instance keeps its
                // earlier items.
                listValue.Add(Property.decode_property(stream));
            }
        }
		
        public void encode(StringBuilder str)
        {
            for (int i = 0; i < listValue.Count; i++)
            {
                Property.encode_string(str, listValue[i]);
                if (i != listValue.Count - 1)
                {
                    str.Append(",");
                }
            }
        }

        public override string ToString()
        {
            string str = "[";
            for (int i = 0; i < listValue.Count; i++)
            {
                str += listValue[i].ToString();
                if (i != listValue.Count-1)
                {
                    str += ", ";
                }                
            }
            return str + "]";
        }

        public List<IProperty> Value
        {
            get { return listValue; }
        }
    };
}
