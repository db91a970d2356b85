using System.IO;
using System.Xml.Serialization;

namespace PELDEBEX.Utils.Common
{
	/// <summary>
	/// Reads values stored as XML.
	/// </summary>
	public static class XmlDataClass
	{
		public static T FromXml<T>(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}
	}
}
