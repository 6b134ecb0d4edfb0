/*
 * Declares public reading and writing of MethodModifications as XML: Serialize and
 * SerializeAlternate each take either a logger or a result path, and Deserialize reads from a full
 * file path.
 */
using Microsoft.Extensions.Logging;

namespace Brimerel.Xcalibur.External.DataProcess.Interface
{
    public interface IListAccessor
    {
        void Serialize(string outputXml, MethodModifications methodModifications, ILogger logger);
        void Serialize(string resultPath, string outputXml, MethodModifications methodModifications);

        void SerializeAlternate(string outputXml, MethodModifications methodModifications, ILogger logger);
        void SerializeAlternate(string resultPath, string outputXml, MethodModifications methodModifications);

        MethodModifications Deserialize(string massListXmlFullPath);
    }
}
