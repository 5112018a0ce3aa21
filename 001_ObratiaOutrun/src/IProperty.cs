/*
 * Contract for property values: kind tag, binary stream codec, text encoding.
 */
using System.IO;
using System.Text;

namespace Obratia.Outrun
{
	public interface IProperty
	{
		PropertyKind kind();

		void encode(MemoryStream stream);
		void decode(MemoryStream stream);

		void encode(StringBuilder str);

		string ToString();
	}
}
