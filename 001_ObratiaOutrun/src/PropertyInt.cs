using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyInt: IProperty
    {
	    long intValue;

	    public PropertyInt() {
		    intValue = 0;
	    }

	    public PropertyInt(long aValue) {
		    intValue = aValue;
	    }
		
	    public PropertyKind kind() {
		    return PropertyKind.Int;
	    }
	
	    /// <summary>
	    /// HostToNetworkOrder on a long swaps all 8 bytes, so the count passed to Write must stay
	    /// 8.
	    /// </summary>
	    public void encode(MemoryStream stream) {
		    stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(intValue)), 0, 8);
	    }
	
	    public void decode(MemoryStream stream) {
		    byte[] buffer = new byte[8];
            stream.Read(buffer, 0, 8);
		    intValue = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, 0)); 
	    }
	    	
	    public void encode(StringBuilder str)
	    {
            str.Append(intValue);
	    }
	    
	    public override string ToString() {
            return intValue.ToString();
	    }
	    
	    /// <summary>
	    /// Unlike most property types here, the value can be changed after construction.
	    /// </summary>
	    public long Value
	    {
            get { return intValue; }
            set { intValue = value; }
	    }	    
    };

}
