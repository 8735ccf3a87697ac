/*
 * Models a leaf term of an expression, carrying an identifier plus the inherited Type, with change
 * notification, validation, merging, diffing, value equality and file serialization in several
 * formats. SerializeFile and DeserializeFile pick a format, resolving Auto from the file name, and
 * dispatch to per-format helpers; the text "essential" format is written by running Visit, which
 * reaches only this element, into EssentialSerializeElement. BuildElementIndexes records the
 * owning model and parent, and GetQuestion and IsQuestionBoolean later read that model to find the
 * form question whose Name matches Identifier.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using System.Globalization;
using System.Xml.Schema;
using ObraRen.QL;

namespace ObraRen.QExp
{
	[Serializable]
    [DataContract]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class TermExpression : Expression
    {
        private Guid _id;
        private string _Identifier;
        
        /// <summary>
        /// Parameterless constructor, which EssentialDeserialize(Stream) relies on to get an
        /// instance for its instance-level parse; XmlSerializer also needs a public one.
        /// </summary>
        public TermExpression ()
        {
        }
        
        [YamlDotNet.RepresentationModel.YamlIgnore]
        [DataMember(Order = 1)]
        public override Guid Id {
            get { return _id; }
            set
            {
                // Notification fires only on a real change, so assigning the same Guid again
                // raises no event.
                if (object.Equals(_id, value)) return;
                _id = value;
                OnPropertyChanged ("Id");
            }
        }
        
        [DataMember(Order = 2)]
        public string Identifier {
            get { return _Identifier; }
            set
            {
                // Plain string equality, so re-setting an equal string stays silent while null
                // versus empty still counts as a change.
                if (object.Equals(_Identifier, value)) return;
                _Identifier = value;
                OnPropertyChanged ("Identifier");
            }
        }

        private string DebuggerDisplay
        {
            get { return string.Format ("TermExpression: {0}", ToString ()); }
        }
        
        /// <summary>
        /// A term has no child elements, so the action runs exactly once, on this element.
        /// </summary>
        public override void Visit (Action<IModelElement> action)
        {
            if (action == null) throw new ArgumentNullException ("action");
            action.Invoke (this);
        }

        /// <summary>
        /// True only when Identifier passes the library's identifier check, which tells a variable
        /// name apart from other term text.
        /// </summary>
        public bool IsVariable
        {
            get
            {
                return ValidationUtils.IsValidIdentifier(Identifier);
            }
        }
        
        /// <summary>
        /// The local id is the Identifier itself through ToString, so it is null whenever
        /// Identifier is null.
        /// </summary>
        public override string GetLocalId ()
        {
			return ToString ();
        }

        /// <summary>
        /// No parent path is added, so the global id equals the local id.
        /// </summary>
        public string GetGlobalId ()
        {
            return GetLocalId ();
        }
        
        public override void ValidateElement (Evvidor.Onion.Validation.IErrorReporter errorReporter)
        {
            if (errorReporter == null) throw new ArgumentNullException ("errorReporter");
            // Because the id is the Identifier, when the error below fires the id passed along is
            // itself null or empty.
            var id = GetGlobalId ();
            if (String.IsNullOrEmpty (Identifier)) 
                errorReporter.ReportError (ErrorType.Error, string.Format ((IFormatProvider)CultureInfo.InvariantCulture, "Identifier is mandatory in TermExpression: {0} but has no value.", id), this, id);
        }

		/// <summary>
		/// Only stores the model and parent; GetQuestion depends on the Model set here, so this
		/// must run before a question lookup can succeed.
		/// </summary>
		public override void BuildElementIndexes(IModel model, IModelElement parent)
        {
            Model = model;
            ContainerModelElement = parent;
        }
        
        public override void MergeItem (IModelElement rightItem, Evvidor.Onion.Validation.IErrorReporter errorReporter)
        {
            if (errorReporter == null) throw new ArgumentNullException ("errorReporter");
            var rightInstance = rightItem as TermExpression;
            // A right item of any other type is ignored without reporting anything.
            if (rightInstance == null) 
                return;
            // Only Identifier and Type are merged; Id and IsConstant keep their current values.
            Identifier = MergeUtils.Merge (Identifier, rightInstance.Identifier, EMergeStrategy.Overwrite);
            Type = MergeUtils.Merge (Type, rightInstance.Type, EMergeStrategy.Overwrite);
        }

        public static TermExpression DeserializeFile (string fileName, ESerializationFormat serializationFormat, Evvidor.Onion.Validation.IErrorReporter errorReporter)
        {
            try {
                // Auto is replaced by the format the file name implies before dispatch.
                if (serializationFormat == ESerializationFormat.Auto)
                    serializationFormat = SerializationUtil.ResolveSerializationFormatFor (fileName);
                switch (serializationFormat) {
                case ESerializationFormat.Xml:
                    return XmlDeserialize (fileName);
                case ESerializationFormat.Json:
                    return JsonDeserialize (fileName);
                case ESerializationFormat.Yaml:
                    return YamlDeserialize (fileName);
                case ESerializationFormat.Binary:
                    return BinaryDeserialize (fileName);
                case ESerializationFormat.XmlGzip:
                    return XmlGzipDeserialize (fileName);
                case ESerializationFormat.EssentialGzip:
                    return EssentialGzipDeserialize (fileName);
                case ESerializationFormat.EssentialGzipBase64:
                    return EssentialGzipBase64Deserialize (fileName);
                // Any format not listed above, including Essential, is read with the essential
                // text parser.
                default:
                    return EssentialDeserialize (fileName);
                }
            } catch (Exception exc) {
                // With a reporter, failures become one Fatal report and the method returns null;
                // without one, the exception is rethrown with its stack intact.
                if (errorReporter != null) {
					errorReporter.ReportError (ErrorType.Fatal, exc.Message, null, null);
	                return null;
	            }
	            else {
	                throw;
                }
            }
        }
        
        public void SerializeFile (string fileName, ESerializationFormat serializationFormat, Evvidor.Onion.Validation.IErrorReporter errorReporter)
        {
            try {
                if (serializationFormat == ESerializationFormat.Auto)
                    serializationFormat = SerializationUtil.ResolveSerializationFormatFor (fileName);
                switch (serializationFormat) {
                case ESerializationFormat.Xml:
                    XmlSerialize (fileName);
                    break;
                case ESerializationFormat.Json:
                    JsonSerialize (fileName);
                    break;
                case ESerializationFormat.Yaml:
                    YamlSerialize (fileName);
                    break;
                case ESerializationFormat.Binary:
                    BinarySerialize (fileName);
                    break;
                case ESerializationFormat.XmlGzip:
                    XmlGzipSerialize (fileName);
                    break;
                case ESerializationFormat.EssentialGzip:
                    EssentialGzipSerialize (fileName);
                    break;
                case ESerializationFormat.EssentialGzipBase64:
                    EssentialGzipBase64Serialize (fileName);
                    break;
                // If the resolver itself yields Auto, the file is still written in the essential
                // format.
                case ESerializationFormat.Auto:
                case ESerializationFormat.Essential:
                    EssentialSerialize (fileName);
                    break;
                default:
                    break;
                }
            } catch (Exception exc) {
                if (errorReporter != null) {
	                errorReporter.ReportError (ErrorType.Fatal, exc.Message, null, null);
    	            return;
	            }
	            else {
	                throw;
                }
            }
        }
        
        public static TermExpression XmlDeserialize (Stream st)
        {
            return XmlDeserialize<TermExpression> (st);
        }

        public static TermExpression XmlDeserialize (string fileName)
        {
            return XmlDeserialize<TermExpression> (fileName);
        }

        public static TermExpression XmlGzipDeserialize (string fileName)
        {
	        // The file is decompressed on the fly and the plain stream is handed to the XML stream
	        // overload; both streams close when the nested usings end.
	        using (var fileStream = File.OpenRead (fileName)) {
	            using (var ungzipStream = SerializationUtil.UnGzip (fileStream)) {
	                return XmlDeserialize (ungzipStream);
	            }
	        }
        }

        public void BinarySerialize (Stream st)
        {
            BinarySerialize<TermExpression> (st);
        }

        public static TermExpression BinaryDeserialize (Stream st)
        {
            return BinaryDeserialize<TermExpression> (st);
        }

        public void BinarySerialize (string fileName)
        {
            BinarySerialize<TermExpression> (fileName);
        }

        public static TermExpression BinaryDeserialize (string fileName)
        {
            return BinaryDeserialize<TermExpression> (fileName);
        }

        public static TermExpression YamlDeserializeFromString (string payload)
        {
            return YamlDeserializeFromString<TermExpression> (payload);
        }
        
        public static TermExpression YamlDeserialize (string fileName)
        {
            // Reads the whole file into memory before parsing it.
            var content = File.ReadAllText (fileName); 
	        return YamlDeserializeFromString<TermExpression> (content);
        }

        public static TermExpression JsonDeserializeFromString (string payload)
        {
	        return (TermExpression)YamlDeserializeFromString<TermExpression> (payload);
        }
        
        public static TermExpression JsonDeserialize (string fileName)
        {
            // Reads the whole file into memory and passes the text to JsonDeserializeFromString.
            var content = File.ReadAllText (fileName); 
	        return JsonDeserializeFromString (content);
        }

        public void JsonSerialize (string fileName)
        {
            // Overwrites any existing file with the text from the parameterless JsonSerialize.
            File.WriteAllText (fileName, JsonSerialize ());
        }

        public override int GetHashCode ()
        {
			// Uses the same two fields as Equals, so equal terms hash alike; a null field is
			// replaced by a fixed constant, so two terms with both fields null always share one
			// hash.
			var hash = 1;
            hash ^= (Identifier != null ? Identifier.GetHashCode () : 7907) * 7919;
            hash ^= (Type != null ? Type.GetHashCode () : 7883) * 7901;
            return hash;
        }

        /// <summary>
        /// Same fields as GetHashCode but with other constants, so its value differs from
        /// GetHashCode while tracking the same data.
        /// </summary>
        public int GetDataHashCode ()
        {
			var hash = 1;
            hash ^= (Identifier != null ? Identifier.GetHashCode () : 7877) * 7879;
            hash ^= (Type != null ? Type.GetHashCode () : 7867) * 7873;
            return hash;
        }

        public override bool Equals (object obj)
        {
            // Requires the exact same runtime type and compares only Identifier and Type; two
            // terms with different Id or IsConstant still count as equal.
            return obj is TermExpression other && GetType() == other.GetType() && Identifier == other.Identifier && Type == other.Type;
        }
        
        /// <summary>
        /// The parameters are typed object, so the null checks here use reference comparison and do
        /// not call back into the TermExpression operators below.
        /// </summary>
        public static bool Equals (object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null)
                return true;
            
            if (obj1 == null || obj2 == null)
                return false;
            
            return obj1.Equals(obj2);
        }
        
        /// <summary>
        /// Both operators go through the static Equals, so null == null is true and null compared
        /// with an instance is false.
        /// </summary>
        public static bool operator == (TermExpression obj1, TermExpression obj2)
        {
            return Equals (obj1, obj2);
        }
        
        public static bool operator != (TermExpression obj1, TermExpression obj2)
        {
            return !Equals (obj1, obj2);
        }
        
        public override bool Diff (IModelElement element, Evvidor.Onion.Validation.IErrorReporter errorReporter)
        {
            var right = element as TermExpression;
            if (right == null) {
				DiffUtil.ReportRightNull (this, errorReporter);
                return false;
            }
            bool ret = true;
            // The non-short-circuit &= keeps comparing after a mismatch, so every differing field
            // gets reported, not just the first.
            ret &= DiffUtil.Diff (this, "Identifier", Identifier, right.Identifier, errorReporter);
            ret &= DiffUtil.Diff (this, "Type", Type, right.Type, errorReporter);
            return ret;
        }
        
        public override StringBuilder EssentialSerialize (StringBuilder sb, int indentLevel)
        {
            // Visit calls the action only on this element, so this writes a single block.
            Visit ((modelElement) => {
                modelElement.EssentialSerializeElement (sb, indentLevel);
            });
            return sb;
        }

        public override StringBuilder EssentialSerializeElement (StringBuilder sb, int indentLevel)
        {
			if (sb == null) throw new ArgumentNullException ("sb");
			// Post-increment: the header and braces use the caller's indent, while the fields go
			// one level deeper; with indentLevel 0 the braces have no tab and each field is
			// written at level 1.
			var indent = new string ('\t', indentLevel++);
            sb.AppendFormat ("{0}{1} {2}\n", indent, "TermExpression", SerializationUtil.GetUniqueSerialId (this));
            sb.AppendFormat ("{0}{1}\n", indent, "{");
            SerializationUtil.EssentialSerialize ("Id", Id.ToString (), sb, indentLevel);
            SerializationUtil.EssentialSerialize ("Identifier", Identifier, sb, indentLevel);
            SerializationUtil.EssentialSerialize ("Type", Type, sb, indentLevel);
            sb.AppendFormat ("{0}{1}\n", indent, "}");
            return sb;
        }

        public string EssentialSerialize ()
        {
	        return EssentialSerialize (new StringBuilder (), 0).ToString ();
        }

        public string EssentialSerialize (int indentLevel)
        {
	        return EssentialSerialize (new StringBuilder (), indentLevel).ToString ();
        }

        public void EssentialSerialize (Stream st)
        {
	        // Disposing the StreamWriter flushes the text and also closes the stream it was given.
	        using (var sw = new StreamWriter (st, Encoding.UTF8)) {
	            sw.Write (EssentialSerialize (new StringBuilder (), 0).ToString ());
	        }
        }

        public void EssentialSerialize (string fileName)
        {
			using (var fileStream = File.Create (fileName)) {
				EssentialSerialize (fileStream);
            }
        }

        /// <summary>
        /// The gzip stream is disposed before the file stream, so the compressed data is complete
        /// before the file closes.
        /// </summary>
        public void EssentialGzipSerialize (string fileName)
        {
			using (var fileStream = File.Create (fileName)) {
				using (var gzipStream = SerializationUtil.Gzip (fileStream)) {
					EssentialSerialize (gzipStream);
				}
            }
        }

        public void EssentialGzipBase64Serialize (string filename)
        {
			// The inner using ends before ToArray, so the gzip output is flushed into the memory
			// stream first; ToArray still works on a closed MemoryStream.
			using (var memStream = new MemoryStream ()) {
				using (var gzipStream = SerializationUtil.Gzip (memStream)) {
					EssentialSerialize (gzipStream);
				}
				// The file holds the Base64 text of the gzipped essential output, which
				// EssentialGzipBase64Deserialize reads back.
				File.WriteAllText (filename, Convert.ToBase64String (memStream.ToArray ()));
			}
        }

        public override IModelElement EssentialDeserializeFromString (string data)
        {
            return EssentialDeserializeString (data);
        }

        public static TermExpression EssentialDeserializeString (string payload)
        {
	        var items = DeserializeModelItems (payload);
	        // Single throws unless exactly one parsed item holds a TermExpression, so a payload
	        // with none or several fails here.
	        var mainItem = items.Values.Where (it => it.Element is TermExpression).Single ();
	        // References are resolved starting from that item's serialization id, which yields the
	        // finished instance.
	        return ResolveEssentialReferencesForTermExpression (mainItem.SerializationId, items);
        }

        public static TermExpression EssentialDeserialize (Stream st)
        {
	        using (var sr = new StreamReader (st, Encoding.UTF8)) {
	            // A throwaway instance is created only to reach the instance-level parse, which
	            // returns the deserialized term.
	            return new TermExpression ().EssentialDeserializeFromString (sr.ReadToEnd ()) as TermExpression;
	        }
        }

        public static TermExpression EssentialDeserialize (string fileName)
        {
            using (var fileStream = File.OpenRead (fileName)) {
				return EssentialDeserialize (fileStream);
            }
        }

        public static TermExpression EssentialGzipDeserialize (string fileName)
        {
			using (var fileStream = File.OpenRead (fileName)) {
				using (var ungzippedStream = SerializationUtil.UnGzip (fileStream)) {
					return EssentialDeserialize (ungzippedStream);
				}
            }
        }

        public static TermExpression EssentialGzipBase64Deserialize (string fileName)
        {
	        // Reads the whole Base64 text, which the helper decodes and decompresses into
	        // essential text; this mirrors EssentialGzipBase64Serialize.
	        return EssentialDeserializeString (
		        SerializationUtil.UnB64GzipAsString (File.ReadAllText (fileName))
	        );
        }


        public ObraRen.QL.Question GetQuestion()
        {
            // Returns null when the model is not a FormStyle or no question's Name equals
            // Identifier; the match is ordinal string equality, and the first match wins.
            return (Model as ObraRen.QLS.FormStyle)?.Form.GetAllQuestions().FirstOrDefault(q => q.Name == Identifier);
        }

        public bool IsQuestionBoolean
        {
            get
            {
                var question = GetQuestion();
                // False when no matching question is found, so an unresolved term never counts as
                // boolean.
                return question != null && question.QuestionType == QuestionType.Boolean;
            }
        }

        /// <summary>
        /// A plain flag with no change notification; it is not a DataMember and
        /// EssentialSerializeElement does not write it.
        /// </summary>
        public bool IsConstant { get; set; }

        public override string ToString()
        {
	        // Can return null when Identifier is unset; DebuggerDisplay and GetLocalId both rely
	        // on this value.
	        return Identifier;
        }
    }
}
