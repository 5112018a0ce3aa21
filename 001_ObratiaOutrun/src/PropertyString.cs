using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyString: IProperty
    {
	    string stringValue;	
	
	    public PropertyString() {
		    stringValue = "";
	    }
	
	    public PropertyString(string aValue) {
		    stringValue = aValue;
	    }
		
	    public PropertyKind kind() {
		    return PropertyKind.String;
	    }
	
	    public void encode(MemoryStream stream) {
            // A null value is replaced by an empty string, and the field keeps that change, so
            // Value reads as empty after encoding.
            if (stringValue == null)
            {
                stringValue = "";
            }
		    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(stringValue);
		    // The prefix counts UTF-8 bytes, not characters; for example, é is one character but
		    // two bytes.
		    int size = buffer.Length;
		    stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(size)), 0, 4);
		    stream.Write(buffer, 0, size);		
	    }
	
	    public void decode(MemoryStream stream) {
		    byte[] sizebuffer = new byte[4];
		    stream.Read(sizebuffer, 0, 4);
		    int size = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sizebuffer, 0));
		    if (size < 0 || size > stream.Length - stream.Position) {
			    throw new InvalidDataException("Invalid string length in property stream.");
		    }
		    byte[] buffer = new byte[size];
		    stream.Read(buffer, 0, size);
		    stringValue = System.Text.Encoding.UTF8.GetString(buffer);
	    }
	    	    
	    public void encode(StringBuilder str)
	    {
		    // Percent-escapes reserved characters, so a comma in the value cannot be mistaken for
		    // the separator PropertyList puts between elements; a b becomes a%20b.
		    str.Append(Uri.EscapeDataString(stringValue));
	    }
	    
	    public override string ToString() {
		    return stringValue;
	    }
	    
	    public string Value
	    {
            get { return stringValue; }
	    }
	    
    };

}
