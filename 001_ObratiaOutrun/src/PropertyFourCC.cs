using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyFourCC : IProperty
    {
        int fourcc;

        public PropertyFourCC()
        {
            fourcc = 0;
        }

        public PropertyFourCC(string aValue)
        {
            // Uses the first four UTF-8 bytes. Input shorter than four bytes throws
            // IndexOutOfRangeException, and bytes past the fourth are ignored.
            var bytes = Encoding.UTF8.GetBytes(aValue);
            fourcc = bytes[3] + (bytes[2] << 8) + (bytes[1] << 16) + (bytes[0] << 24);
        }
  
        public PropertyFourCC(int aValue)
        {
            fourcc = aValue;
        }
		
		public PropertyKind kind() {
			return PropertyKind.FourCC;
		}
		
		public void encode(MemoryStream stream) { 
		    stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(fourcc)), 0, 4);		
		}
		
		public void decode(MemoryStream stream) {
		    byte[] sizebuffer = new byte[4];
		    stream.Read(sizebuffer, 0, 4);
		    fourcc = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sizebuffer, 0));                                
		}
		
		public void encode(StringBuilder str)
		{
			str.Append(ToString());
		}
		
		public override string ToString() {
			// Network order puts the high byte first, so the characters come out in the order the
			// string constructor read them.
			byte[] buffer = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(fourcc));
            return String.Format("{0}{1}{2}{3}", (char)buffer[0], (char)buffer[1], (char)buffer[2], (char)buffer[3]);
		}
		
		public int Value {
            get { return fourcc; }
		}

    };
}
