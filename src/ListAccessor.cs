/*
 * Writes MethodModifications objects to XML files with XmlSerializer and reads them back. The
 * overloads that take an ILogger catch every exception and only log it. The overloads that take a
 * result directory create that directory and let exceptions reach the caller. The
 * SerializeAlternate pair writes the same content under a name ending in "b.xml".
 */
namespace Brimerel.Xcalibur.External.DataProcess
{
    using Microsoft.Extensions.Logging;
    using Interface;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Xml.Serialization;


    /// <summary>
    /// Accesses the XML List
    /// </summary>
    [ExcludeFromCodeCoverage]
    class ListAccessor : IListAccessor
    {
        /// <summary>
        /// Creates or overwrites outputXml. When methodModifications is null the file is still
        /// created but left empty. Afterwards it logs the record counts of the first experiment in
        /// Modification entry 1 (exclusion) and entry 0 (inclusion).
        /// </summary>
        public void Serialize(string outputXml, MethodModifications methodModifications, ILogger logger)
        {
            FileStream fs = null;
            try
            {
                XmlSerializer xser = new XmlSerializer(typeof(MethodModifications));
                fs = new FileStream(outputXml, FileMode.Create);
                logger?.LogInformation($"Writing to outputXml {outputXml}");
                if (methodModifications != null)
                {
                    xser.Serialize(fs, methodModifications);
                    fs.Flush();
                }
                
                if (methodModifications?.Modification[1]?.Experiment.Length > 0 && logger != null)
                {
                    logger.LogInformation(
                        $"Exclusion Modification list size is {methodModifications.Modification[1]?.Experiment[0]?.MassListFilter?.MassList?.MassListRecord?.Length}");
                }
                
                if (methodModifications?.Modification[0]?.Experiment.Length > 0 && logger != null)
                {
                    logger.LogInformation(
                        $"Inclusion Modification list size is {methodModifications.Modification[0]?.Experiment[0]?.MassListFilter?.MassList?.MassListRecord?.Length}");
                }
            }
            catch (Exception exception)
            {
                // Failures are logged at information level and not rethrown, so the caller cannot
                // tell whether the file was written.
                logger?.LogInformation(exception.Message + exception.StackTrace);
            }
            finally
            {
                // fs stays null when the stream could not be opened, so the conditional close
                // avoids a second exception here.
                fs?.Close();
            }
        }

        public void Serialize(string resultPath, string outputXml, MethodModifications methodModifications)
        {
            XmlSerializer xser = new XmlSerializer(typeof(MethodModifications));

            // Does nothing when the directory already exists; in this overload IO and
            // serialization errors propagate to the caller.
            Directory.CreateDirectory(resultPath);
            using (FileStream fs = new FileStream(Path.Combine(resultPath, outputXml), FileMode.Create))
            {
                xser.Serialize(fs, methodModifications);
                fs.Flush();

                fs.Close();
            }
        }

        public void SerializeAlternate(string outputXmlFullPath, MethodModifications methodModifications, ILogger logger)
        {
            FileStream fs = null;
            try
            {
                XmlSerializer xser = new XmlSerializer(typeof(MethodModifications));
                // Inserts b before the extension, so "out/list.xml" becomes "listb.xml" and is
                // then rejoined with "out".
                string fileName = Path.GetFileNameWithoutExtension(outputXmlFullPath) + "b.xml";

                fileName = Path.Combine(Path.GetDirectoryName(outputXmlFullPath), fileName);
                fs = new FileStream(fileName, FileMode.Create);
                logger?.LogInformation($"Writing to outputXml {fileName}");
                xser.Serialize(fs, methodModifications);
                fs.Flush();
            }
            catch (Exception exception)
            {
                logger?.LogInformation(exception.Message + exception.StackTrace);
            }
            finally
            {
                fs?.Close();
            }
        }

        public void SerializeAlternate(string resultPath, string outputXml, MethodModifications methodModifications)
        {
            // Only the file name part of outputXml is kept, so "sub/list.xml" is written as
            // "listb.xml" directly under resultPath.
            string fileName = Path.GetFileNameWithoutExtension(outputXml) + "b.xml";

            XmlSerializer xser = new XmlSerializer(typeof(MethodModifications));

            Directory.CreateDirectory(resultPath);
            using (FileStream fs = new FileStream(Path.Combine(resultPath, fileName), FileMode.Create))
            {
                xser.Serialize(fs, methodModifications);
                fs.Flush();

                fs.Close();
            }
        }

        public MethodModifications Deserialize(string massListXmlFullPath)
        {
            XmlSerializer xser = new XmlSerializer(typeof(MethodModifications));

            MethodModifications methodModifications;
            // Opens an existing file only; a missing file or malformed XML throws to the caller,
            // since nothing here catches.
            using (FileStream fs = new FileStream(massListXmlFullPath, FileMode.Open))
            {
                methodModifications = (MethodModifications)xser.Deserialize(fs);
                fs.Flush();
                fs.Close();
            }

            return methodModifications;
        }
    }
}
