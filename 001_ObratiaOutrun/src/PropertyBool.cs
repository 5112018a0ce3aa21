using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyBool: IProperty
    {
	    bool boolValue;
	
	    public PropertyBool() {
		    boolValue = false;
	    }
	
	    public PropertyBool(bool aValue) {
		    boolValue = aValue;
	    }
		
	    public PropertyKind kind() {
		    return PropertyKind.Boolean;
	    }
	
	    public void encode(MemoryStream stream) {
		    // BitConverter gives a one-byte array for a bool, 1 for true and 0 for false.
		    stream.Write(BitConverter.GetBytes(boolValue), 0, 1);		
	    }
	
	    public void decode(MemoryStream stream) {
		    byte[] buffer = new byte[1];
            stream.Read(buffer, 0, 1);
		    // Any nonzero byte reads as true; only 0 gives false.
		    boolValue = true;
		    if (buffer[0] == 0) {
			    boolValue = false;
		    }
	    }
	    
	    public void encode(StringBuilder str)
	    {
            str.Append(boolValue ? "1" : "0");
	    }

        /// <summary>
        /// Gives True or False, unlike the 1 or 0 that the text encoder writes.
        /// </summary>
        public override string ToString()
        {
            return boolValue.ToString();
        }

        public bool Value
        {
            get { return boolValue; }
        }
    };
}
