/*
 * Carries a constraint as text, built by Constraint.encode and turned back into a Constraint by
 * Constraint.decode in ToConstraint. In a binary stream it is a four-byte big-endian length
 * followed by the UTF-8 bytes. In text form it is URI-escaped, and Property.decode_string
 * unescapes it.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace Obratia.Outrun
{
    [Serializable]
    public class PropertyConstraint : IProperty
    {
        private string stringValue;

        public PropertyConstraint() { stringValue = ""; }

        public PropertyConstraint(Constraint c)
        {
            StringBuilder str = new StringBuilder();
            Constraint.encode(str, c);
            stringValue = str.ToString();
        }

        public PropertyConstraint(string aValue) { stringValue = aValue; }

        public PropertyKind kind() { return PropertyKind.Constraint; }

        #region IProperty  Members
        public void encode(MemoryStream stream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(stringValue);
            int length = bytes.Length;
            // HostToNetworkOrder makes the length big-endian, so 5 bytes of text are preceded by
            // 00 00 00 05.
            stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(length)), 0, 4);
            stream.Write(bytes, 0, length);
        }

        public void decode(MemoryStream stream)
        {
            byte[] bytes = new byte[4];
            stream.Read(bytes, 0, 4);
            int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes, 0));
            // A negative length, or one longer than the bytes left in the stream, is rejected
            // before the buffer is allocated.
            if (length < 0 || length > stream.Length - stream.Position)
            {
                throw new Exception("Invalid constraint length: " + length);
            }
            byte[] retBytes = new byte[length];
            stream.Read(retBytes, 0, length);

            stringValue = Encoding.UTF8.GetString(retBytes);
        }
        public void encode(StringBuilder str)
        {
            str.Append(Uri.EscapeDataString(stringValue));
        }
        #endregion

		public override string ToString()
		{
			return stringValue;
		}

        public Constraint ToConstraint()
        {
            return Constraint.decode(stringValue);
        }


        public String Value
        {
            get { return this.stringValue; }
        }
    }
}
