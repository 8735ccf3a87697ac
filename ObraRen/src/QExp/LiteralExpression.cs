using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using YamlDotNet.RepresentationModel;
namespace ObraRen.QExp
{
    /// <summary>
    /// An Expression that evaluates to a literal value
    /// </summary>
    [Serializable]
	[DataContract]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class LiteralExpression: Expression
	{
		#region ctor/cctor
		public LiteralExpression()
		{
		}
		#endregion ctor/cctor

		#region Properties

		private Guid _id;
		[DataMember(Order = 1)]
		[YamlIgnore]
		public override Guid Id
		{
			get { return _id; }
			set
			{
				// Setting the same value returns early, so no PropertyChanged event is raised.
				if (Object.Equals(_id, value))
				{
					return; // dont change same value
				}
				_id = value;
				OnPropertyChanged("Id");
			}
		}
		private string _Literal;
		/// <summary/>
		[DataMember(Order = 2)]
		public string Literal
		{
			get { return _Literal; }
			set
			{
				// Setting the same value returns early, so no PropertyChanged event is raised.
				// Object.Equals treats two nulls as equal.
				if (Object.Equals(_Literal, value))
				{
					return; // dont change same value
				}
				_Literal = value;
				OnPropertyChanged("Literal");
			}
		}

		string DebuggerDisplay
		{ 
			get { return string.Format("LiteralExpression: {0}", ToString()); }
		}

		#endregion Properties

        #region Model Methods
		#region Visit

		/// <summary>
		/// Visit this instance of LiteralExpression and action for each element.
		/// </summary>
		/// <param name="action">Action to be called for each Element including this.</param>
		public override void Visit(Action<IModelElement> action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			action(this);
		}
		#endregion Visit

		#region GetLocalId

		/// <summary>
		/// The local id is the quoted literal, so two elements with the same Literal get the same
		/// id.
		/// </summary>
		public override string GetLocalId()
		{
			return ToString();
		}

		#endregion GetLocalId

		#region GetGlobalId

		public string GetGlobalId()
		{
			return GetLocalId();
		}

		#endregion GetGlobalId

		#region ValidateElement
		/// <summary>
		/// Model validation.
		/// </summary>
		/// <param name="errorReporter">The error reporter.</param>
		public override void ValidateElement(IErrorReporter errorReporter)
		{
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}
			var globalId = GetGlobalId();
			// Both null and the empty string count as missing. The error is reported and
			// validation goes on without throwing.
			if (string.IsNullOrEmpty(Literal))
			{
				errorReporter.ReportError(
						ErrorType.Error,
						string.Format(
								CultureInfo.InvariantCulture, 
								@"Literal is mandatory in LiteralExpression: {0} but has no value.", 
								globalId),
						this,
						globalId);
			}
			return; 
		}
		#endregion ValidateElement

		#region BuildElementIndexes

		public override void BuildElementIndexes(IModel model, IModelElement parent)
		{
			// This only records the owning model and parent, because there are no children to
			// index.
			Model = model;
			ContainerModelElement = parent;
		}

		#endregion BuildElementIndexes

		#region MergeItem

		public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
		{
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}
			// A right item that is null or of another type is ignored without a report.
			LiteralExpression targetRightItem = rightItem as LiteralExpression;
			if(targetRightItem == null)
			{
				return;
			}
			// Type is merged after Literal, and both use OverrideIfNotDefault. A right item of
			// another type leaves this element unchanged.
			Literal = MergeUtils.Merge(Literal, targetRightItem.Literal, EMergeStrategy.OverrideIfNotDefault);
			Type = MergeUtils.Merge(Type, targetRightItem.Type, EMergeStrategy.OverrideIfNotDefault);
			return; 
		}

		#endregion MergeItem

		#region Deserialize

		/// <summary>
		/// Deserializes an instance of the LiteralExpression from a file.
		/// </summary>
		/// <param name="fileName">The file-name of a file with a serialized instance.</param>
		/// <param name="serializationFormat">The format of the serialization file.</param>
		/// <param name="errorReporter">The error reporter.</param>
		public static LiteralExpression DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try
			{
				if (serializationFormat == ESerializationFormat.Auto)
				{
					// With Auto, the format is chosen from the file name before the switch.
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				}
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
					// Any format without its own case, including one the resolver returns, is read
					// as plain essential text.
					default:
						return EssentialDeserialize(fileName);
				}
			}
			catch (Exception exception)
			{
				// With a reporter, any failure is reported as Fatal and null is returned. Without
				// one, the exception is rethrown unchanged.
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Fatal, exception.Message, null, null);
					return null;
				}
				else
				{
					throw;
				}
			}
		}
		#endregion Deserialize

		#region Serialize

		/// <summary>
		/// Serializes this instance of LiteralExpression to a file.
		/// </summary>
		/// <param name="fileName">The file name to which to serialize. If a file system file exists it will be overwritten.</param>
		/// <param name="serializationFormat">The format of the serialzation, either autodetect by filename or specific.</param>
		/// <param name="errorReporter">The error reporter.</param>
		public void SerializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try
			{
				if (serializationFormat == ESerializationFormat.Auto)
				{
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				}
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
					// Any other format is written as plain essential text.
					default:
						EssentialSerialize(fileName);
						break;
				}
			}
			catch (Exception exception)
			{
				// With a reporter, failures are reported as Fatal and the method returns normally.
				// Without one, the exception is rethrown.
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Fatal, exception.Message, null, null);
				}
				else
				{
					throw;
				}
			}
		}

		#endregion Serialize

		#region XmlSerializers

		public static LiteralExpression XmlDeserialize(Stream st)
		{
			return ModelElement.XmlDeserialize<LiteralExpression>(st);
		}

		public static LiteralExpression XmlDeserialize(string fileName)
		{
			return ModelElement.XmlDeserialize<LiteralExpression>(fileName);
		}

		/// <summary>
		/// Deserialize and possibly unzip a LiteralExpression.
		/// </summary>
		/// <param name="fileName">The file-name to be read.</param>
		/// <returns>The LiteralExpression deserialized from the file.</returns>
		public static LiteralExpression XmlGzipDeserialize(string fileName)
		{
			// The file is opened first and the gzip stream is wrapped around it. Both are disposed
			// when the XML read ends.
			using (var fileStream = System.IO.File.OpenRead(fileName))
			using (var stream = SerializationUtil.UnGzip(fileStream))
				return XmlDeserialize(stream);
		}

		#endregion XmlSerializers

		#region BinarySerializers

		/// <summary>
		/// Simple binary serializer to serialize this instance.
		/// </summary>
		/// <param name="st">Stream to which this object will be serialized.</param>
		public void BinarySerialize(Stream st)
		{
			BinarySerialize<LiteralExpression>(st);
		}

		/// <summary>
		/// Simple binary deserializer to re-incarnate LiteralExpression from a stream.
		/// </summary>
		/// <param name="st">The stream from which LiteralExpression will be read from, usually a file opened for reading.</param>
		/// <returns>An instance of LiteralExpression from the input stream.</returns>
		public static LiteralExpression BinaryDeserialize(Stream st)
		{
			return ModelElement.BinaryDeserialize<LiteralExpression>(st);
		}

		/// <summary>
		/// Simple binary serializer to serialize this instance.
		/// </summary>
		/// <param name="fileName">Filename to which this instance will be serialized.</param>
		public void BinarySerialize(string fileName)
		{
			BinarySerialize<LiteralExpression>(fileName);
		}

		/// <summary>
		/// Simple binary deserializer to re-incarnate LiteralExpression from a filename.
		/// </summary>
		/// <param name="fileName">The file from which the instance will be read from.</param>
		/// <returns>An instance of LiteralExpression from the file.</returns>
		public static LiteralExpression BinaryDeserialize(string fileName)
		{
			return ModelElement.BinaryDeserialize<LiteralExpression>(fileName);
		}
		#endregion BinarySerializers

		#region YamlSerializers

		/// <summary>
		/// Deserializes an instance of the LiteralExpression from a string with YAML content.
		/// </summary>
		/// <param name="payload">The YAML serialization as a string.</param>
		/// <returns>The LiteralExpression deserialized from the string.</returns>
		public static LiteralExpression YamlDeserializeFromString(string payload)
		{
			return ModelElement.YamlDeserializeFromString<LiteralExpression>(payload);
		}

		/// <summary>
		/// Deserializes an instance of the LiteralExpression from a file-name with YAML content.
		/// </summary>
		/// <param name="fileName">The file-name of a file with a serialized instance.</param>
		/// <returns>The LiteralExpression deserialized from the file.</returns>
		public static LiteralExpression YamlDeserialize(string fileName)
		{
			// The whole file is read into memory before parsing.
			return ModelElement.YamlDeserializeFromString<LiteralExpression>(System.IO.File.ReadAllText(fileName));
		}
		#endregion YamlSerializers

		#region JsonSerializers

		/// <summary>
		/// Deserializes an instance of the LiteralExpression from a string with JSON content.
		/// </summary>
		/// <param name="payload">The JSON serialization as a string.</param>
		/// <returns>The LiteralExpression deserialized from the string.</returns>
		public static LiteralExpression JsonDeserializeFromString(string payload)
		{
			return ModelElement.YamlDeserializeFromString<LiteralExpression>(payload);
		}

		/// <summary>
		/// Deserializes an instance of the LiteralExpression from a file-name with JSON content.
		/// </summary>
		/// <param name="fileName">The file-name of a file with a JSON serialized instance.</param>
		/// <returns>The LiteralExpression deserialized from the file.</returns>
		public static LiteralExpression JsonDeserialize(string fileName)
		{
			return JsonDeserializeFromString(System.IO.File.ReadAllText(fileName));
		}

		/// <summary>
		/// Serialize this instance to a JSON file.
		/// </summary>
		/// <param name="fileName">Name of the JSON file into which the instance will be serialized.</param>
		public void JsonSerialize(string fileName)
		{
			// The JSON text comes from the base implementation and replaces any existing file.
			System.IO.File.WriteAllText(fileName, base.JsonSerialize());
		}
		#endregion JsonSerializers

		#region AsStringMethods
        #region GetHashCode
		/// <summary>
		/// Returns the hashcode of LiteralExpression.
		/// </summary>
		/// <returns>String hastable </returns>
		public override int GetHashCode()
		{
			int result = 1;
			// A null part is replaced by a fixed constant before the multiply, so null and
			// non-null values still change the hash. With a null Literal this term is 7907 * 7919
			// = 62,615,533, and 1 ^ 62,615,533 = 62,615,532 before Type is mixed in.
			result = result ^ (((this.Literal != null ? this.Literal.GetHashCode() : 7907) * 7919));
			result = result ^ (((this.Type != null ? this.Type.GetHashCode() : 7883) * 7901));
			return result;
		}

		/// <summary>
		/// This uses the same fields as GetHashCode with different constants, so it gives other
		/// values for the same data.
		/// </summary>
		public int GetDataHashCode()
		{
			int result = 1;
			// The multiplication can overflow int, and in the default unchecked context it wraps
			// instead of throwing.
			result = result ^ (((this.Literal != null ? this.Literal.GetHashCode() : 7877) * 7879));
			result = result ^ (((this.Type != null ? this.Type.GetHashCode() : 7867) * 7873));
			return result;
		}
		#endregion GetHashCode

		#region Equals

		/// <summary>
		/// Equality comparison of this instance with an object, based on their type and fields.
		/// </summary>
		/// <param name="obj">The object that will be compared to this instance.</param>
		public override bool Equals(object obj)
		{
			// Equality follows the type, Literal and Type and ignores Id.
			return obj is LiteralExpression other && GetType() == other.GetType() && this.Literal == other.Literal && this.Type == other.Type;
		}

		/// <summary>
		/// Two nulls are equal and one null is unequal. Otherwise the instance Equals decides.
		/// </summary>
		public static bool Equals(object obj1, object obj2)
		{
			if ((obj1 == null) && (obj2 == null))
			{
				return true;
			}
			if ((obj1 == null) || (obj2 == null))
			{
				return false;
			}
			return obj1.Equals(obj2);
		}

		/// <summary>
		/// This goes through the static Equals, so comparing with null does not call a method on a
		/// null instance.
		/// </summary>
		public static bool operator ==(LiteralExpression obj1, LiteralExpression obj2)
		{
			return Equals(obj1, obj2);
		}

		public static bool operator !=(LiteralExpression obj1, LiteralExpression obj2)
		{
			return !Equals(obj1, obj2);
		}
		#endregion Equals

		#region ToString

		public override string ToString()
		{
			// A null Literal formats as an empty pair of quotes.
			return string.Format("\"{0}\"", Literal);
		}

		#endregion ToString
		#endregion AsStringMethods

		#region DiffItem

		public override bool Diff(IModelElement element, IErrorReporter errorReporter)
		{
			var rightItem = element as LiteralExpression;
			if (rightItem == null)
			{
				DiffUtil.ReportRightNull(this, errorReporter);
				return false;
			}
			// The non-short-circuit & runs both comparisons, so a Literal difference does not hide
			// a Type difference from the error reporter.
			return
				DiffUtil.Diff(this, "Literal", Literal, rightItem.Literal, errorReporter) 
				& DiffUtil.Diff(this, "Type", Type, rightItem.Type, errorReporter) 
				;
		}

		#endregion DiffItem

		#region EssentialSerializers
		/// <summary>
		/// Simple essential serializer to serialize this instance.
		/// </summary>
		public override StringBuilder EssentialSerialize (StringBuilder sb, int indentLevel)
		{
			// Visit calls the action only for this element, because a LiteralExpression has no
			// child elements, so the essential text holds exactly one block.
			Visit(modelElement =>
				      {
                        modelElement.EssentialSerializeElement (sb, indentLevel);
				      });
			return sb;
		}

		public override StringBuilder EssentialSerializeElement (StringBuilder sb, int indentLevel)
		{
			if (sb == null) 
			{
				throw new ArgumentNullException ("sb");
			}
            // The post-increment keeps the header and braces at the caller's indent and writes the
            // fields one tab deeper. With indentLevel 0 the header and braces get no tab and the
            // fields get one.
            var indent = new string('\t', indentLevel++);
            // The header line has the type name and a serial id, and the block is closed by the
            // brace on the following lines.
            sb.AppendFormat ("{0}{1} {2}\n", indent, "LiteralExpression", SerializationUtil.GetUniqueSerialId(this));
			sb.AppendFormat ("{0}{1}\n", indent, "{");

			// Fields are written in the fixed order Id, Literal, Type.
			Evvidor.Onion.SerializationUtil.EssentialSerialize ("Id", this.Id.ToString (), sb, indentLevel);
			Evvidor.Onion.SerializationUtil.EssentialSerialize ("Literal", this.Literal, sb, indentLevel);
			Evvidor.Onion.SerializationUtil.EssentialSerialize ("Type", this.Type, sb, indentLevel);

            sb.AppendFormat ("{0}{1}\n", indent, "}");
			return sb;
		}

		public string EssentialSerialize()
		{
			return EssentialSerialize(new StringBuilder(), 0).ToString();
		}

		public string EssentialSerialize(int indentLevel)
		{
			return EssentialSerialize(new StringBuilder(), indentLevel).ToString();
		}

		/// <summary>
		/// Simple essential serializer to serialize this instance.
		/// </summary>
		/// <param name="st">Stream to which this object will be serialized.</param>
		public void EssentialSerialize(Stream st)
		{
			// Disposing the writer also closes the given stream, so callers cannot write to it
			// afterwards.
			using (StreamWriter sw = new StreamWriter(st, System.Text.Encoding.UTF8))
			{
				sw.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
			}
		}

		/// <summary>
		/// Simple essential serializer to serialize this instance.
		/// </summary>
		/// <param name="fileName">Filename to which this instance will be serialized.</param>
		public void EssentialSerialize(string fileName)
		{
			using (var fileStream = System.IO.File.Create(fileName))
			{
				EssentialSerialize(fileStream);
			}
		}

		/// <summary>
		/// Simple gzipped essential serializer to serialize this instance.
		/// </summary>
		/// <param name="fileName">Filename to which this instance will be serialized.</param>
		public void EssentialGzipSerialize(string fileName)
		{
			// The gzip stream is disposed before the file stream, so the compressed data is
			// flushed first.
			using (var fileStream = System.IO.File.Create(fileName))
			using (var stream = SerializationUtil.Gzip(fileStream))
				EssentialSerialize(stream);
		}

		public void EssentialGzipBase64Serialize(string filename)
		{
			using (var ms = new MemoryStream())
			{
			using (var stream = SerializationUtil.Gzip(ms))
				EssentialSerialize(stream);
				// This runs after the inner using has disposed the gzip stream, so the compressed
				// data is complete in the memory stream before it is read. Moving this line inside
				// the inner using would write truncated data.
				System.IO.File.WriteAllText(filename, Convert.ToBase64String(ms.ToArray()));
			}
		}

		public override IModelElement EssentialDeserializeFromString(string data)
		{
			return EssentialDeserializeString(data);
		}

		public static LiteralExpression EssentialDeserializeString (string payload)
		{
			var items = Expression.DeserializeModelItems(payload);
			
            // The root is the first record written.
            var mainItem = items.Values.Where(it => it.Element is LiteralExpression).First();
			return Expression.ResolveEssentialReferencesForLiteralExpression (mainItem.SerializationId, items);
		}

		/// <summary>
		/// Simple essential deserializer to re-incarnate LiteralExpression from a stream.
		/// </summary>
		/// <param name="st">The stream from which LiteralExpression will be read from, usually a file opened for reading.</param>
		/// <returns>An instance of LiteralExpression from the input stream.</returns>
		public static LiteralExpression EssentialDeserialize(Stream st)
		{
			// Disposing the reader closes the given stream. The whole stream is read as UTF-8 text
			// before parsing.
			using (StreamReader sr = new StreamReader(st, System.Text.Encoding.UTF8))
			{
                // A blank instance is created only to reach the instance method. The result is a
                // new object, not this one.
                return new LiteralExpression().EssentialDeserializeFromString(sr.ReadToEnd()) as LiteralExpression;
			}
		}

		/// <summary>
		/// Simple essential deserializer to re-incarnate LiteralExpression from a filename.
		/// </summary>
		/// <param name="fileName">The file from which the instance will be read from.</param>
		/// <returns>An instance of LiteralExpression from the file.</returns>
		public static LiteralExpression EssentialDeserialize(string fileName)
		{
			using (var fileStream = System.IO.File.OpenRead(fileName))
			{
				return EssentialDeserialize(fileStream);
			}
		}

		/// <summary>
		/// Simple gzipped essential deserializer to re-incarnate LiteralExpression from a filename.
		/// </summary>
		/// <param name="fileName">The file from which the instance will be read from.</param>
		public static LiteralExpression EssentialGzipDeserialize(string fileName)
		{
			using (var fileStream = System.IO.File.OpenRead(fileName))
			using (var stream = SerializationUtil.UnGzip(fileStream))
				return EssentialDeserialize(stream);
		}

		/// <summary>
		/// Simple gzipped essential deserializer to make an instance from a file with base64 encoded data in essential format.
		/// </summary>
		/// <param name="fileName">The file from which the instance will be read from.</param>
		public static LiteralExpression EssentialGzipBase64Deserialize(string fileName)
		{
			// The whole base64 text is decoded and unzipped to a string before parsing.
			return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(System.IO.File.ReadAllText(fileName)));
		}
		#endregion EssentialSerializers
		#endregion Model Methods
	}
}
