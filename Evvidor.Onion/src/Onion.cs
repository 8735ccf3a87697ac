/*
 * Static entry point that exposes cloning, serialization in several formats, and diffing of model
 * elements as generic methods. Clone, binary, YAML, JSON, Essential and Diff calls forward to
 * instance or static methods of ModelElement, while XML is handled here with an XmlSerializer
 * built for typeof(T). Most file-name overloads create or open the file here, pass the stream to
 * the stream overload, and dispose it afterwards; the YAML ones and EssentialDeserialize pass the
 * file name straight on to ModelElement.
 */
using System.IO;
using System.Text;
using System.Xml;
using Evvidor.Onion.Validation;

namespace Evvidor.Onion
{
    public static class Onion
    {
        public static T Clone<T>(T modelItem) where T : ModelElement
        {
            return modelItem.Clone<T>();
        }

        /// <summary>
        /// The serializer is built from the static type T, so a derived runtime type not known to
        /// that serializer cannot be written. The stream is left open for the caller.
        /// </summary>
        public static void XmlSerialize<T>(T modelItem, Stream st) where T : ModelElement
        {
            var xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            xs.Serialize(st, modelItem);
        }

        public static T XmlDeserialize<T>(Stream st) where T : ModelElement
        {
            var xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // DTD processing is prohibited and no resolver is set, so a document with a DOCTYPE is
            // rejected and no external resource is fetched while reading.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // CloseInput keeps its default of false, so disposing the reader leaves st open; the
            // caller owns the stream.
            using (XmlReader reader = XmlReader.Create(st, settings))
            {
                return (T)xs.Deserialize(reader);
            }
        }

        public static void XmlSerialize<T>(T modelItem, string fileName) where T : ModelElement
        {
            // File.Create overwrites an existing file, and the using block disposes the stream
            // even when serialization throws.
            using (Stream st = File.Create(fileName))
            {
                XmlSerialize(modelItem, st);
            }
        }

        public static T XmlDeserialize<T>(string fileName) where T : ModelElement
        {
            using (var st = File.OpenRead(fileName))
            {
                return XmlDeserialize<T>(st);
            }
        }

        public static void BinarySerialize<T>(T modelItem, Stream st) where T : ModelElement
        {
            modelItem.BinarySerialize<T>(st);
        }

        public static void BinarySerialize<T>(T modelItem, string fileName) where T : ModelElement
        {
            // The stream is disposed here after the element has written to it.
            using (var st = File.Create(fileName))
            {
                modelItem.BinarySerialize<T>(st);
            }
        }

        public static T BinaryDeserialize<T>(Stream st) where T : ModelElement
        {
            return ModelElement.BinaryDeserialize<T>(st);
        }

        public static T BinaryDeserialize<T>(string fileName) where T : ModelElement
        {
            using (var st = File.OpenRead(fileName))
            {
                return BinaryDeserialize<T>(st);
            }
        }

        /// <summary>
        /// Returns the YAML as text; the file-name overload leaves the writing to ModelElement.
        /// </summary>
        public static string YamlSerialize<T>(T modelItem) where T : ModelElement
        {
            return modelItem.YamlSerialize<T>();
        }

        public static void YamlSerialize<T>(T modelItem, string fileName) where T : ModelElement
        {
            modelItem.YamlSerialize<T>(fileName);
        }

        public static T YamlDeserialize<T>(StringReader sr) where T : ModelElement
        {
            return ModelElement.YamlDeserialize<T>(sr);
        }

        public static T YamlDeserialize<T>(string fileName) where T : ModelElement
        {
            return ModelElement.YamlDeserialize<T>(fileName);
        }

        public static T YamlDeserializeFromString<T>(string data) where T : ModelElement
        {
            return ModelElement.YamlDeserializeFromString<T>(data);
        }

        public static string JsonSerialize<T>(T modelItem) where T : ModelElement
        {
            return modelItem.JsonSerialize();
        }

        /// <summary>
        /// Unlike most methods here, T must also have a public parameterless constructor.
        /// </summary>
        public static T EssentialDeserialize<T>(string fileName) where T : ModelElement, new()
        {
            return ModelElement.EssentialDeserialize<T>(fileName);
        }

        public static T EssentialDeserializeFromString<T>(string data) where T : ModelElement, new()
        {
            return ModelElement.EssentialDeserializeFromString<T>(data);
        }

        /// <summary>
        /// Appends into the caller's builder at the given indent and returns the builder that
        /// EssentialSerialize returns, so calls can be chained; the other overloads start from an
        /// empty builder.
        /// </summary>
        public static StringBuilder EssentialSerialize<T>(T modelItem, StringBuilder sb, int indentLevel) where T : ModelElement
        {
            return modelItem.EssentialSerialize(sb, indentLevel);
        }

        /// <summary>
        /// Indent level 0 is the top level; the stream overload uses it too.
        /// </summary>
        public static string EssentialSerialize<T>(T modelItem) where T : ModelElement
        {
            return modelItem.EssentialSerialize(new StringBuilder(), 0).ToString();
        }

        public static string EssentialSerialize<T>(T modelItem, int indentLevel) where T : ModelElement
        {
            return modelItem.EssentialSerialize(new StringBuilder(), indentLevel).ToString();
        }

        public static void EssentialSerialize<T>(T modelItem, Stream st) where T : ModelElement
        {
            // Disposing the StreamWriter also closes st, unlike XmlSerialize. Encoding.UTF8
            // carries a byte-order-mark preamble, so the output can start with a BOM.
            using (var sw = new StreamWriter(st, Encoding.UTF8))
            {
                sw.Write(modelItem.EssentialSerialize(new StringBuilder(), 0).ToString());
            }
        }

        public static void EssentialSerialize<T>(T modelItem, string fileName) where T : ModelElement
        {
            using (var st = File.Create(fileName))
            {
                EssentialSerialize(modelItem, st);
            }
        }

        /// <summary>
        /// Both items and the reporter are forwarded to modelItem1's Diff, with modelItem1 as the
        /// left side.
        /// </summary>
        public static bool Diff<T>(T modelItem1, T modelItem2, IErrorReporter errorReporter) where T : ModelElement
        {
            return modelItem1.Diff(modelItem2, errorReporter);
        }
    }
}
