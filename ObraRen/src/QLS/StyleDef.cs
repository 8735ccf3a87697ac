using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using ProtoBuf;
using YamlDotNet.RepresentationModel;
using System.Text;

using ObraRen.QLS;
namespace ObraRen.QLS
{
    /// <summary>
    /// StyleDef
    /// </summary> 
    [XmlInclude(typeof(QuestionStyle))]
    [XmlInclude(typeof(SectionStyle))]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    [DataContract]
    [ProtoInclude(2, typeof(QuestionStyle))]
    [ProtoInclude(3, typeof(SectionStyle))]
    [Serializable]
    public class StyleDef : ModelElement, IHasGlobalId
    {
        public StyleDef()
        {
        }
        #region Fields
        private Guid _id;
        private string _Name;
        #endregion Fields

        #region Public properties
        [YamlIgnore]
        [DataMember(Order = 1)]
        public override Guid Id
        {
            get { return _id; }
            // The setter returns early when the value is unchanged, so OnPropertyChanged fires
            // only on a real change; Equals here resolves to the static Equals of this class,
            // which compares the two values.
            set { if (Equals(_id, value)) return; _id = value; OnPropertyChanged("Id"); }
        }

        [DataMember(Order = 4)]
        public string Name
        {
            get { return _Name; }
            // Same change check as Id: listeners are notified only when Name actually differs.
            set { if (Equals(_Name, value)) return; _Name = value; OnPropertyChanged("Name"); }
        }

        #endregion

        #region Implementation
        string DebuggerDisplay
        {
            get { return string.Format("StyleDef: {0}", this.ToString()); }
        }

        public override void Visit(Action<IModelElement> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            action(this);
        }
        #endregion

        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <returns>System.String.</returns>
        public string TypeName
        {
            get
            {
                // The runtime type name is returned, so QuestionStyle or SectionStyle instances
                // report their own name.
                return GetType().Name;
            }
        }

        /// <summary>
        /// Gets the local identifier.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetLocalId()
        {
            // The local id is the Name alone, so it is null or empty when Name is unset.
            return Name;
        }

        /// <summary>
        /// Gets the global identifier.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetGlobalId()
        {
            // The parent must be a Style, and BuildElementIndexes must have set it first;
            // otherwise the cast or the call fails. A parent with global id "A" and Name "x" gives
            // "A.x".
            return ((Style)ContainerModelElement).GetGlobalId() + "." + Name;
        }

        /// <summary>
        /// Validates model element and reports any violations to the error reporter.
        /// </summary>
        /// <param name="errorReporter">The error reporter.</param>
        public override void ValidateElement(IErrorReporter errorReporter)
        {
            if (errorReporter == null)
                throw new ArgumentNullException("errorReporter");

            // The global id is built before the Name check so the message can name the element; it
            // needs a Style parent even when Name is empty.
            string globalId = GetGlobalId();
            // A null or empty Name is reported as an error instead of thrown, so validation goes
            // on for the other elements.
            if (string.IsNullOrEmpty(Name)) errorReporter.ReportError(ErrorType.Error, string.Format(CultureInfo.InvariantCulture, "Name is mandatory in StyleDef: {0} but has no value.", globalId), this, globalId);
        }

        /// <summary>
        /// Builds the search indexes of the children, also sets the parent and owner references of the children.
        /// </summary>
        /// <param name="model">The owning model.</param>
        /// <param name="parent">The parent element.</param>
        public override void BuildElementIndexes(IModel model, IModelElement parent)
        {
            // The model and parent are set here; GetGlobalId depends on the parent.
            Model = model;
            ContainerModelElement = parent;
        }

        /// <summary>
        /// Merges an item with the left (writable) item.
        /// </summary>
        /// <param name="rightItem">The right item to merge into this one.</param>
        /// <param name="errorReporter">The error reporter.</param>
        public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
        {
            if (errorReporter == null)
                throw new ArgumentNullException("errorReporter");

            var rightObject = rightItem as StyleDef;
            // An element that is not a StyleDef, or a null one, is ignored and leaves this element
            // unchanged.
            if (rightObject == null) return;

            // Only Name is merged; Id keeps the value of this (left) element.
            Name = MergeUtils.Merge(Name, rightObject.Name);
        }

        #region StyleDef serialization

        /// <summary>
        /// Deserializes from a file or returns null if deserialization fails.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="serializationFormat"><see cref="ESerializationFormat"/></param>
        /// <param name="errorReporter">The error reporter.</param>
        /// <returns>The deserialized object or null.</returns>
        public static StyleDef DeserializeFile(string fileName, ESerializationFormat serializationFormat,
            IErrorReporter errorReporter)
        {
            try
            {
                // Auto is resolved from the file extension before the switch, so the switch never
                // sees Auto.
                if (serializationFormat == ESerializationFormat.Auto)
                    serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
                switch (serializationFormat)
                {
                    case ESerializationFormat.Xml:
                        return XmlDeserialize(fileName);
                    case ESerializationFormat.Json:
                        return JsonDeserialize(fileName);
                    case ESerializationFormat.Yaml:
                        return YamlDeserialize(fileName);
                    case ESerializationFormat.Binary:
                        return BinaryDeserialize(fileName);
                    case ESerializationFormat.XmlGzip:
                        return XmlGzipDeserialize(fileName);
                    case ESerializationFormat.EssentialGzip:
                        return EssentialGzipDeserialize(fileName);
                    case ESerializationFormat.EssentialGzipBase64:
                        return EssentialGzipBase64Deserialize(fileName);
                    case ESerializationFormat.Essential:
                    // Essential is also the fallback for any value the switch does not list.
                    default:
                        return EssentialDeserialize(fileName);
                }
            }
            catch (Exception e)
            {
                // With a reporter, any failure becomes a fatal error and the result is null;
                // without one, the exception is rethrown with its stack trace kept.
                if (errorReporter != null)
                {
                    errorReporter.ReportError(ErrorType.Fatal, e.Message);
                    return null;
                }
                throw;
            }
        }


        /// <summary>
        /// Serializes to a file. When the format is auto, it is resolved by the extension of the file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="serializationFormat"><see cref="ESerializationFormat"/></param>        
        /// <param name="errorReporter">The error reporter.</param>
        public void SerializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
        {
            try
            {
                if (serializationFormat == ESerializationFormat.Auto)
                    serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
                switch (serializationFormat)
                {
                    case ESerializationFormat.Xml:
                        XmlSerialize(fileName);
                        break;
                    case ESerializationFormat.Json:
                        JsonSerialize(fileName);
                        break;
                    case ESerializationFormat.Yaml:
                        YamlSerialize(fileName);
                        break;
                    case ESerializationFormat.Binary:
                        BinarySerialize(fileName);
                        break;
                    case ESerializationFormat.XmlGzip:
                        XmlGzipSerialize(fileName);
                        break;
                    case ESerializationFormat.EssentialGzip:
                        EssentialGzipSerialize(fileName);
                        break;
                    case ESerializationFormat.EssentialGzipBase64:
                        EssentialGzipBase64Serialize(fileName);
                        break;
                    case ESerializationFormat.Essential:
                    case ESerializationFormat.Auto:
                        EssentialSerialize(fileName);
                        break;
                    default:
                        // A value outside the listed cases is written as Essential only when it
                        // falls below Xml in the enum order; anything else writes nothing.
                        if (serializationFormat >= 0 && serializationFormat < ESerializationFormat.Xml)
                            EssentialSerialize(fileName);
                        break;
                }
            }
            catch (Exception e)
            {
                // As with loading, a reporter turns any failure into a fatal error and nothing is
                // thrown.
                if (errorReporter != null)
                {
                    errorReporter.ReportError(ErrorType.Fatal, e.Message);
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Deserializes from a stream. XML serialization format is used.
        /// </summary>
        /// <param name="st">The stream.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef XmlDeserialize(Stream st)
        {
            return XmlDeserialize<StyleDef>(st);
        }

        /// <summary>
        /// Deserializes from a file. XML serialization format is used.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef XmlDeserialize(string fileName)
        {
            return XmlDeserialize<StyleDef>(fileName);
        }

        /// <summary>
        /// Deserializes from a Gzipped file. XML serialization format is used.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef XmlGzipDeserialize(string fileName)
        {
            // The file stream is closed after the decompressing stream, since the using blocks
            // unwind inner first.
            using (var f = File.OpenRead(fileName))
                using (var st = SerializationUtil.UnGzip(f))
                    return XmlDeserialize(st);
        }

        /// <summary>
        /// Serializes to a stream using protocol buffers.
        /// </summary>
        /// <param name="st">The stream.</param>
        public void BinarySerialize(Stream st)
        {
            BinarySerialize<StyleDef>(st);
        }

        /// <summary>
        /// Deserializes from a stream using protocol buffers.
        /// </summary>
        /// <param name="st">The stream.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef BinaryDeserialize(Stream st)
        {
            return BinaryDeserialize<StyleDef>(st);
        }

        /// <summary>
        /// Serializes to a file using protocol buffers.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void BinarySerialize(string fileName)
        {
            BinarySerialize<StyleDef>(fileName);
        }

        /// <summary>
        /// Deserializes from a file using protocol buffers.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef BinaryDeserialize(string fileName)
        {
            return BinaryDeserialize<StyleDef>(fileName);
        }

        /// <summary>
        /// Deserializes from a YAML string payload.
        /// </summary>
        /// <param name="payload">YAML payload.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef YamlDeserializeFromString(string payload)
        {
            return YamlDeserializeFromString<StyleDef>(payload);
        }
        /// <summary>
        /// Deserializes from a file in YAML format.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef YamlDeserialize(string fileName)
        {
            var payload = File.ReadAllText(fileName);
            return YamlDeserializeFromString<StyleDef>(payload);
        }

        /// <summary>
        /// Deserializes from a string in JSON format.
        /// </summary>
        /// <param name="payload">JSON payload.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef JsonDeserializeFromString(string payload)
        {
            return YamlDeserializeFromString<StyleDef>(payload);
        }
        /// <summary>
        /// Deserializes from a file in JSON format.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef JsonDeserialize(string fileName)
        {
            return JsonDeserializeFromString(File.ReadAllText(fileName));
        }

        /// <summary>
        /// Serializes to a file in JSON format containing indent and new lines.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void JsonSerialize(string fileName)
        {
            File.WriteAllText(fileName, JsonSerialize());
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            var hash = 1;
            unchecked
            {
                // Only Name feeds the hash; Id is left out, so renaming an element changes its
                // hash while changing Id does not. A null Name contributes a fixed constant, so
                // all nameless definitions hash alike.
                hash = hash ^ (((Name != null ? Name.GetHashCode() : 7907) * 7919));
            }
            return hash;
        }

        public int GetDataHashCode()
        {
            var hash = 1;
            unchecked
            {
                // Like GetHashCode, this covers only Name, but with different constants, so the
                // two hashes of one instance need not match.
                hash = hash ^ (((Name != null ? Name.GetHashCode() : 7883) * 7901));
            }
            return hash;
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Two definitions of the same type with the same Name are equal even when their Id
            // values differ.
            return obj is StyleDef other && GetType() == other.GetType() && Name == other.Name;
        }

        /// <summary>
        /// Indicates whether two objects are equal.
        /// </summary>
        /// <param name="obj1">The object1.</param>
        /// <param name="obj2">The object2.</param>
        /// <returns>true if the objects are equal; otherwise, false.</returns>
        public static bool Equals(object obj1, object obj2)
        {
            // Two nulls are equal and one null is unequal; this runs before any GetHashCode call
            // so a null argument never throws.
            if (obj1 == null && obj2 == null) return true;
            if (obj1 == null || obj2 == null) return false;
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Implements the == operator.
        /// </summary>
        /// <param name="obj1">The object1.</param>
        /// <param name="obj2">The object2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(StyleDef obj1, StyleDef obj2)
        {
            // This goes through the static Equals, which handles null on either side; comparing
            // with == inside these operators would call the operator again.
            return Equals(obj1, obj2);
        }

        /// <summary>
        /// Implements the != operator.
        /// </summary>
        /// <param name="obj1">The object1.</param>
        /// <param name="obj2">The object2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(StyleDef obj1, StyleDef obj2)
        {
            return !Equals(obj1, obj2);
        }

        /// <summary>
        /// Diffs the elements by comparing leaves and reports violations to the error reporter.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="errorReporter">The error reporter.</param>
        /// <returns>True if elements are equal</returns>
        public override bool Diff(IModelElement element, IErrorReporter errorReporter)
        {
            // Any element that is not a StyleDef, including null, is reported through DiffUtil and
            // counts as different.
            var right = element as StyleDef;
            if (right == null)
            {
                DiffUtil.ReportRightNull(this, errorReporter);
                return false;
            }

            var equal = true;
            // Only Name is compared; a difference in Id does not make the elements unequal.
            if (!DiffUtil.Diff(this, "Name", Name, right.Name, errorReporter)) equal = false;

            return equal;
        }

        public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
        {
            // Visit calls the action just on this element, since a StyleDef has no children.
            Visit(me => me.EssentialSerializeElement(sb, indentLevel));
            return sb;
        }

        private const string SERIALIZATION_ELEMENT_NAME = "StyleDef";

        public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
        {
            if (sb == null)
                throw new ArgumentNullException("sb");

            // The header and braces use the current indent, and the post-increment puts the fields
            // one tab deeper; at level 0 the fields get one tab.
            var indent = new string('\t', indentLevel++);
            // The header line carries the element name and a serial id, which the deserializer
            // uses to resolve references.
            sb.AppendFormat("{0}{1} {2}\n", indent, SERIALIZATION_ELEMENT_NAME, this.GetUniqueSerialId());
            sb.AppendFormat("{0}{1}\n", indent, "{");
            SerializationUtil.EssentialSerialize("Id", Id.ToString(), sb, indentLevel);
            SerializationUtil.EssentialSerialize("Name", Name, sb, indentLevel);
            sb.AppendFormat("{0}{1}\n", indent, "}");

            return sb;
        }

        /// <summary>
        /// Serializes to essential format
        /// </summary>
        /// <returns>System.String.</returns>
        public string EssentialSerialize()
        {
            return EssentialSerialize(new StringBuilder(), 0).ToString();
        }

        /// <summary>
        /// Serializes to essential format
        /// </summary>
        /// <param name="indentLevel">Beginning indent level.</param>
        /// <returns>System.String.</returns>
        public string EssentialSerialize(int indentLevel)
        {
            return EssentialSerialize(new StringBuilder(), indentLevel).ToString();
        }

        /// <summary>
        /// Serializes to a stream in essential format.
        /// </summary>
        /// <param name="st">The stream.</param>
        public void EssentialSerialize(Stream st)
        {
            // Disposing the writer also closes the given stream, so the caller cannot use the
            // stream after this call.
            using (var tw = new StreamWriter(st, Encoding.UTF8))
                tw.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
        }

        /// <summary>
        /// Serializes to a file in essential format.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void EssentialSerialize(string fileName)
        {
            using (var f = File.Create(fileName))
                EssentialSerialize(f);
        }

        /// <summary>
        /// Serializes to a Gzipped file in essential format.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void EssentialGzipSerialize(string fileName)
        {
            using (var f = File.Create(fileName))
                using (var z = SerializationUtil.Gzip(f))
                    EssentialSerialize(z);
        }

        /// <summary>
        /// Serializes to a Gzipped to Base64 string file in essential format.
        /// </summary>
        /// <param name="filename">File name.</param>
        public void EssentialGzipBase64Serialize(string filename)
        {
            // The gzip stream must be disposed before reading the memory buffer, so the compressed
            // data is flushed and complete when it is turned into Base64.
            using (var m = new MemoryStream())
            {
                using (var z = SerializationUtil.Gzip(m))
                    EssentialSerialize(z);
                // The file holds Base64 text, not raw gzip bytes, so
                // EssentialGzipBase64Deserialize must be used to read it back.
                File.WriteAllText(filename, Convert.ToBase64String(m.ToArray()));
            }
        }

        public override IModelElement EssentialDeserializeFromString(string data)
        {
            return EssentialDeserializeString(data);
        }


        public static StyleDef EssentialDeserializeString(string payload)
        {
            var items = FormStyle.DeserializeModelItems(payload);
            // The root is the first record written.
            var mainItem = items.Values.Where(it => it.Element is StyleDef).First();
            // References are resolved from the serial id found in the payload, not from Id.
            return FormStyle.ResolveEssentialReferencesForStyleDef(mainItem.SerializationId, items);
        }
        /// <summary>
        /// Deserializes from a stream an instance in essential format.
        /// </summary>
        /// <param name="st">The stream.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef EssentialDeserialize(Stream st)
        {
            // Disposing the reader also closes the given stream.
            using (var tr = new StreamReader(st, Encoding.UTF8))
            {
                // The new instance only gives access to the instance method; the result is a
                // different object built from the text.
                return new StyleDef().EssentialDeserializeFromString(tr.ReadToEnd()) as StyleDef;
            }
        }

        /// <summary>
        /// Deserializes from a file in essential format.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef EssentialDeserialize(string fileName)
        {
            using (var f = File.OpenRead(fileName))
                return EssentialDeserialize(f);
        }

        /// <summary>
        /// Deserializes from a file in essential Gzip format.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef EssentialGzipDeserialize(string fileName)
        {
            using (var f = File.OpenRead(fileName))
                using (var st = SerializationUtil.UnGzip(f))
                    return EssentialDeserialize(st);
        }

        /// <summary>
        /// Deserializes from a file in essential Gzip to base64 format.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>StyleDef.</returns>
        public static StyleDef EssentialGzipBase64Deserialize(string fileName)
        {
            var data = File.ReadAllText(fileName);
            // The text is decoded from Base64 and decompressed into a string before essential
            // parsing.
            return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(data));
        }

        #endregion
    }
}
