/*
 * Holds an opaque byte payload and converts it to and from two forms: a stream record of a 4-byte
 * big-endian length followed by the raw bytes, and Base64 text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyBinary : IProperty
    {
	    byte[] data;

	    public PropertyBinary() {
		    data = null;
	    }
	
	    /// <summary>
	    /// Copies the caller's array, so later changes to that array do not reach the stored bytes.
	    /// </summary>
	    public PropertyBinary(byte[] aValue) {
            data = new byte[aValue.Length];
            Buffer.BlockCopy(aValue, 0, data, 0, aValue.Length);
	    }
	
	    public PropertyBinary(string aValue) {
            data = Convert.FromBase64String(aValue);
	    }
		
	    public PropertyKind kind() {
		    return PropertyKind.Binary;
	    }
	
	    public void encode(MemoryStream stream) {
		    if (data != null) {
			    stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length)), 0, 4);
			    stream.Write(data, 0, data.Length);
		    }
	    }
	
	    public void decode(MemoryStream stream) {
		    byte[] sizebuffer = new byte[4];
		    stream.Read(sizebuffer, 0, 4);
		    int size = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sizebuffer, 0));
		    // Rejects negative lengths and lengths beyond the bytes left; in a 10-byte stream at
		    // position 4, a size of 7 exceeds the 6 remaining bytes and throws.
		    if (size < 0 || size > stream.Length - stream.Position) {
			    throw new InvalidDataException("Invalid binary length in property stream.");
		    }
		    data = new byte[size];
            stream.Read(data, 0, size);
	    }
	    	
	    public void encode(StringBuilder str)
	    {
            str.Append(Convert.ToBase64String(data));
	    }

        public override string ToString()
        {
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public byte[] Value
        {
            get { return data; }
        }
    };

}
