using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyReal : IProperty
    {
        double doubleValue;

        public PropertyReal()
        {
            doubleValue = 0.0;
        }

        public PropertyReal(double aValue)
        {
            doubleValue = aValue;
        }
		
		public PropertyKind kind() {
			return PropertyKind.Real;
		}
		
        public void encode(MemoryStream stream)
        {
            // BitConverter follows host byte order. Reversing it puts the most significant byte
            // first on a little-endian host, in line with the big-endian integers of the other
            // property types.
            var bytes = BitConverter.GetBytes(doubleValue);
            stream.WriteByte(bytes[7]);
            stream.WriteByte(bytes[6]);
            stream.WriteByte(bytes[5]);
            stream.WriteByte(bytes[4]);
            stream.WriteByte(bytes[3]);
            stream.WriteByte(bytes[2]);
            stream.WriteByte(bytes[1]);
            stream.WriteByte(bytes[0]);
        }
		
		public void decode(MemoryStream stream) {
		    byte[] buffer = new byte[8];
		    // Fills the buffer back to front, undoing the reversal done in encode.
		    buffer[7] = (byte) stream.ReadByte();
		    buffer[6] = (byte) stream.ReadByte();
		    buffer[5] = (byte) stream.ReadByte();
		    buffer[4] = (byte) stream.ReadByte();
		    buffer[3] = (byte) stream.ReadByte();
		    buffer[2] = (byte) stream.ReadByte();
		    buffer[1] = (byte) stream.ReadByte();
		    buffer[0] = (byte) stream.ReadByte();                                
		    doubleValue = BitConverter.ToDouble(buffer, 0);
		}
		
        public void encode(StringBuilder str)
        {
            // The current culture may use a comma as the decimal separator; for 2.5 that prints
            // 2,5, which becomes 2.5 here.
            str.Append(ToString().Replace(',', '.'));
        }
		
		public override string ToString() {
            return doubleValue.ToString();
		}
		
		public double Value {
            get { return doubleValue; }
            set { doubleValue = value; }
		}
    };
}
