// Stand-in for the ERP's Fennotor.Common.Utils: the one helper the plug-in calls.
using System.IO;
using System.Xml.Serialization;

namespace Fennotor.Common.Utils
{
    public static class SerializeUtils
    {
        public static T FromXmlString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
