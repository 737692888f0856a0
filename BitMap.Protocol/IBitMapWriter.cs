/*
 * Output contract for data blocks: a text dump, XML, stream serialization and a raw byte image.
 */
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace BitMap.Protocol
{
    public interface IBitMapWriter
    {
        void WriteToStream(StreamWriter sw);
        void WriteToXML(XmlWriter writer);

        void Serialize(Stream fs);
        void Deserialize(Stream fs);

        byte[] ToBinaryBytes();
    }
}
