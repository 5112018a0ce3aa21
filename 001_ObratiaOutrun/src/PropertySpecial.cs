using System;
using System.IO;
using System.Net;
using System.Text;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertySpecial: IProperty
    {
        /// <summary>
        /// The byte values are written directly to streams, so changing a number changes the wire
        /// format.
        /// </summary>
        public enum PropertySpecialType : byte
        {
            Null = 0,
            Undefined = 1,
            Deferred = 2,
            Reference = 3,
            Wrapped = 4
        }

        public enum PropertySpecialSubType : byte
        {
            None = 0,
            DeferredUrl = 1,
            DeferredContext = 2,
            WrappedBase64 = 3,
            WrappedEncrypted = 4,
            WrappedUrlap = 5,
            WrappedUrlpp = 6,
            WrappedUrlupp = 7
        }
	
	    byte type;
	    byte subType;
	    byte propertyKind;
	    string stringValue;	
	
	    /// <summary>
	    /// The Null type with the None subtype is the pair IsNull tests for.
	    /// </summary>
	    public PropertySpecial() {
		    type = 0;
		    subType = 0;
		    propertyKind = 0;
		    stringValue = "null";
	    }
	
	    /// <summary>
	    /// Sets the Deferred type with the WrappedBase64 subtype and stores the text unchanged.
	    /// </summary>
	    public PropertySpecial(string aValue) {
		    type = (byte) PropertySpecialType.Deferred;
		    subType = (byte) PropertySpecialSubType.WrappedBase64;
		    propertyKind = 1;
		    stringValue = aValue;
	    }
		
	    public PropertyKind kind() {
		    return PropertyKind.Special;
	    }
	
	    public void encode(MemoryStream stream) {
		    stream.WriteByte(type);
		    stream.WriteByte(subType);
		    stream.WriteByte(propertyKind);
		    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(stringValue);
		    int size = buffer.Length;
		    stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(size)), 0, 4);
		    stream.Write(buffer, 0, size);		
	    }
	
	    public void decode(MemoryStream stream) {
		    type = (byte) stream.ReadByte();
		    subType = (byte) stream.ReadByte();
		    propertyKind = (byte)stream.ReadByte();
		    byte[] sizebuffer = new byte[4];
		    stream.Read(sizebuffer, 0, 4);
		    int size = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(sizebuffer, 0));
		    // Same bound as the other length-prefixed types: a negative size, or one larger than
		    // the remaining bytes, throws before any allocation.
		    if (size < 0 || size > stream.Length - stream.Position) {
			    throw new InvalidDataException("Invalid string length in property stream.");
		    }
		    byte[] buffer = new byte[size];
		    stream.Read(buffer, 0, size);
		    stringValue = System.Text.Encoding.UTF8.GetString(buffer);
	    }
	    
	    public void encode(StringBuilder str)
	    {
	    }

        public override string ToString()
        {
            return stringValue;
        }

        public string Value
        {
            get { return stringValue;  }
        }

        /// <summary>
        /// Checks the kind before casting, so other property types return false instead of failing
        /// the cast.
        /// </summary>
        public static bool IsNull(IProperty p)
        {
            if (p.kind() == PropertyKind.Special)
            {
                var sp = (PropertySpecial) p;
                if (sp.type == (byte) PropertySpecial.PropertySpecialType.Null &&
                    sp.subType == (byte) PropertySpecial.PropertySpecialSubType.None)
                {
                    return true;
                }
            }
            return false;
        }


    };
}
