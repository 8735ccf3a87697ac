/*
 * Represents a numeric literal in an expression model: it keeps its number as text in StringValue
 * and reads it as a decimal when asked. The model framework drives it through Visit,
 * BuildElementIndexes, ValidateElement, MergeItem and Diff, and equality and hashing look at
 * StringValue and Type but never at Id. DeserializeFile and SerializeFile choose a format,
 * resolving Auto from the file name, and dispatch to per-format readers and writers, several of
 * which delegate to generic ModelElement helpers. The Essential text format is written by
 * EssentialSerializeElement and read back through Expression.DeserializeModelItems followed by a
 * reference-resolving step.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using YamlDotNet.RepresentationModel;

// ReSharper disable once CheckNamespace
namespace ObraRen.QExp
{
	[Serializable]
    [DataContract]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class NumericExpression : Expression
	{	
		public NumericExpression()
		{
		}

        /// <summary>
        /// Serialized first under DataContract but marked YamlIgnore, so YAML output carries no Id;
        /// like StringValue, the setter raises OnPropertyChanged only when the value actually
        /// changes.
        /// </summary>
        private Guid _id;
        [DataMember(Order = 1)]
        [YamlIgnore]
        public override Guid Id { get { return _id; } set { if (object.Equals(_id, value)) return; _id = value; OnPropertyChanged("Id"); } }

        private string _StringValue;
        [DataMember(Order = 2)]
        public string StringValue { get { return _StringValue; } set { if (object.Equals(_StringValue, value)) return; _StringValue = value; OnPropertyChanged("StringValue"); } }

        /// <summary>
        /// Shows the parsed Value, not the raw text, so "abc" appears in the debugger as
        /// "NumericExpression: 0".
        /// </summary>
        private string DebuggerDisplay => string.Format("NumericExpression: {0}", ToString());

	    /// <summary>
	    /// This element has no children, so the action runs exactly once, on this instance.
	    /// </summary>
	    public override void Visit(Action<IModelElement> action)
		{
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
		    action(this);
		}

	    public decimal Value
	    {
	        get
	        {
	            // NumberStyles.Number allows surrounding spaces, a leading or trailing sign, a
	            // decimal point and thousands separators but no exponent: "1,234.50" gives
	            // 1234.50, while "1e3" fails and gives 0.
	            decimal value;
                // A failed parse is ignored and leaves value at 0, so null, empty or non-numeric
                // text reads as 0. The text is read in the invariant culture, as it is stored.
                decimal.TryParse(StringValue, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
	            return value;
	        }
	    }

	    /// <summary>
	    /// The id is the formatted Value, so it depends on the current culture and on parsing. For
	    /// example, "abc" and "0" share the id "0", and "1.00" keeps its scale as "1.00".
	    /// </summary>
	    public override string GetLocalId()
		{
			return ToString();
		}

        public string GetGlobalId()
		{
			return GetLocalId();
		}

        public override void ValidateElement(IErrorReporter errorReporter)
		{
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}
			string elementPath = this.GetGlobalId(); 
            // Only null or empty text is reported; text such as "abc" passes this check even
            // though Value reads it as 0.
            if (string.IsNullOrEmpty(StringValue))
            {
                errorReporter.ReportError(ErrorType.Error, string.Format(CultureInfo.InvariantCulture, "StringValue is mandatory in NumericExpression: {0} but has no value.", elementPath), this, elementPath);
            }
		}

		/// <summary>
		/// Only the back-references are set, because there are no child elements to index.
		/// </summary>
		public override void BuildElementIndexes(IModel model, IModelElement parent)
		{
			Model = model;
			ContainerModelElement = parent;
		}

        public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
		{
			// The reporter is required even though nothing below reports through it.
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}
            NumericExpression target = rightItem as NumericExpression;
			if (target == null)
			{
				// A rightItem of another type is ignored silently and this element is left
				// unchanged.
				return;
			}
            // Overwrite takes the values of rightItem. Id is not merged.
            StringValue = MergeUtils.Merge(StringValue, target.StringValue, EMergeStrategy.Overwrite);
            Type = MergeUtils.Merge(Type, target.Type, EMergeStrategy.Overwrite);
		}

        public static NumericExpression DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
	    {
	        try
	        {
                // Auto-resolution happens first, so the Auto case below is only
                // reached if the resolver returns that value again.
                if (serializationFormat == ESerializationFormat.Auto)
                {
                    serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
                }
                switch (serializationFormat)
	            {
	                case (ESerializationFormat.Xml):
	                    return XmlDeserialize(fileName);
	                case (ESerializationFormat.Json):
	                    return JsonDeserialize(fileName);
	                case (ESerializationFormat.Yaml):
	                    return YamlDeserialize(fileName);
	                case (ESerializationFormat.Binary):
	                    return BinaryDeserialize(fileName);
	                case (ESerializationFormat.XmlGzip):
	                    return XmlGzipDeserialize(fileName);
	                case (ESerializationFormat.EssentialGzip):
	                    return EssentialGzipDeserialize(fileName);
	                case (ESerializationFormat.EssentialGzipBase64):
	                    return EssentialGzipBase64Deserialize(fileName);
	                case (ESerializationFormat.Essential):
	                case (ESerializationFormat.Auto):
	                    return EssentialDeserialize(fileName);
	                default:
	                    return EssentialDeserialize(fileName);
	            }
	
	        }
	        catch (Exception ex)
	        {
	            // With a reporter, any failure, including file I/O, is turned into a Fatal report
	            // and a null result; without one, the original exception propagates.
	            if (errorReporter != null)
	            {
                    errorReporter.ReportError(ErrorType.Fatal, ex.Message);
                    return null;
	            }
	            throw;
	        }
	    }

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
                    case ESerializationFormat.Essential:
                    case ESerializationFormat.Auto:
                        EssentialSerialize(fileName);
                        break;
                    // An unrecognized format writes nothing and raises no error.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Unlike DeserializeFile, the exception is swallowed once it has been reported, so
                // the caller gets no signal apart from the reporter.
                if (errorReporter != null)
                {
                    errorReporter.ReportError(ErrorType.Fatal, ex.Message);
                }
                else
                {
                    throw;
                }
            }
		}

		public static NumericExpression XmlDeserialize(Stream st)
		{
			return ModelElement.XmlDeserialize<NumericExpression>(st);
		}

		public static NumericExpression XmlDeserialize(string fileName)
		{
			return ModelElement.XmlDeserialize<NumericExpression>(fileName);
		}

		public static NumericExpression XmlGzipDeserialize(string fileName)
		{
            // The file stream is opened first and disposed last, so the decompressing stream is
            // closed before its source.
            using (var st = File.OpenRead(fileName))
            using (var gz = SerializationUtil.UnGzip(st))
            {
                return XmlDeserialize(gz);
            }
		}

		public void BinarySerialize(Stream st)
		{
			base.BinarySerialize<NumericExpression>(st);
		} 

		public static NumericExpression BinaryDeserialize(Stream st)
		{
			return ModelElement.BinaryDeserialize<NumericExpression>(st);
		}

        public void BinarySerialize(string fileName)
		{
			base.BinarySerialize<NumericExpression>(fileName);
		}

		public static NumericExpression BinaryDeserialize(string fileName)
		{
			return ModelElement.BinaryDeserialize<NumericExpression>(fileName);
		}

		public static NumericExpression YamlDeserializeFromString(string payload)
		{
			return ModelElement.YamlDeserializeFromString<NumericExpression>(payload);
		}

		public static NumericExpression YamlDeserialize(string fileName)
		{
			return ModelElement.YamlDeserializeFromString<NumericExpression>(File.ReadAllText(fileName));
		}

		public static NumericExpression JsonDeserializeFromString(string payload)
		{
			return ModelElement.YamlDeserializeFromString<NumericExpression>(payload);
		}

		public static NumericExpression JsonDeserialize(string fileName)
		{
			return JsonDeserializeFromString(File.ReadAllText(fileName));
		}

        public void JsonSerialize(string fileName)
		{
			File.WriteAllText(fileName, JsonSerialize());
		}

		/// <summary>
		/// StringValue and Type each contribute a hash scaled by a prime, with a fixed prime
		/// standing in for null; this matches Equals, which compares the same two fields. When both
		/// are null the result is 1 ^ 62615533 ^ 62283583.
		/// </summary>
		public override int GetHashCode()
		{
			int ret = 1;
			ret ^= (StringValue != null ? StringValue.GetHashCode() : 7907) * 7919;
            ret ^= (Type != null ? Type.GetHashCode() : 7883) * 7901;
			return ret;
		}

		/// <summary>
		/// Uses the same fields as GetHashCode but different primes, so its values are not
		/// interchangeable with GetHashCode.
		/// </summary>
		public int GetDataHashCode()
		{
			int ret = 1;
			ret ^= (StringValue != null ? StringValue.GetHashCode() : 7877) * 7879;
            ret ^= (Type != null ? Type.GetHashCode() : 7867) * 7873;
			return ret;
		}

		public override bool Equals(object obj)
		{
			// Two elements of the same type with different Id but the same StringValue and Type
			// compare equal.
			return obj is NumericExpression other && GetType() == other.GetType() && StringValue == other.StringValue && Type == other.Type;
		}

		/// <summary>
		/// The parameters are typed object, so the null checks use reference comparison and never
		/// re-enter the == operator below.
		/// </summary>
		public static bool Equals(object obj1, object obj2)
		{
			// Two nulls are equal and exactly one null is unequal; otherwise the instance Equals
			// decides.
			if (obj1 == null && obj2 == null) return true;
			if (obj1 == null || obj2 == null) return false;
			return obj1.Equals(obj2);
		}

		/// <summary>
		/// Routes through the static Equals, so two nulls compare equal and null against an
		/// instance compares unequal, without throwing.
		/// </summary>
		public static bool operator==(NumericExpression obj1, NumericExpression obj2)
		{
			return Equals(obj1, obj2);
		}

		public static bool operator!=(NumericExpression obj1, NumericExpression obj2)
		{
			return !Equals(obj1, obj2);
		}

		public override bool Diff(IModelElement element, IErrorReporter errorReporter)
		{
			NumericExpression right = element as NumericExpression; 
			if (right == null)
			{
				DiffUtil.ReportRightNull(this, errorReporter);
				return false;
			}

			// The single & evaluates both DiffUtil.Diff calls, so a difference in both StringValue
			// and Type is reported twice instead of stopping at the first.
			return (
                DiffUtil.Diff(this, "StringValue", StringValue, right.StringValue, errorReporter) &
                DiffUtil.Diff(this, "Type", Type, right.Type, errorReporter)
                );
		}

		public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
		{
            // Visit reaches only this element, so exactly one record is appended to sb.
            Visit(
            modelElement =>
            {
                modelElement.EssentialSerializeElement(sb, indentLevel);
            });
            return sb;
		}

        public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
		{
			if (sb == null)
			{
				throw new ArgumentNullException("sb");
			}
			// Post-increment: the header and braces use the caller's level and the fields one tab
			// deeper. At level 0 the output is "NumericExpression <serial id>", "{", three
			// tab-indented fields, then "}".
			string indent = new string('\t', indentLevel++);
			sb.AppendFormat("{0}{1} {2}\n", indent, "NumericExpression", SerializationUtil.GetUniqueSerialId(this));
			sb.AppendFormat("{0}{1}\n", indent, "{");
			SerializationUtil.EssentialSerialize(@"Id", Id.ToString(), sb, indentLevel);
            SerializationUtil.EssentialSerialize(@"StringValue", StringValue, sb, indentLevel);
            SerializationUtil.EssentialSerialize(@"Type", Type, sb, indentLevel);
			sb.AppendFormat("{0}{1}\n", indent, "}");
			return sb;
		}

		public string EssentialSerialize()
		{
			return this.EssentialSerialize(new StringBuilder(), 0).ToString();
		}

		public string EssentialSerialize(int indentLevel)
		{
			return this.EssentialSerialize(new StringBuilder(), indentLevel).ToString();
		}

		public void EssentialSerialize(Stream st)
		{
			// Disposing the writer also closes st. A UTF-8 writer emits a byte-order mark, which
			// the UTF-8 StreamReader in EssentialDeserialize(Stream) strips again.
			using (var sw = new StreamWriter(st, Encoding.UTF8))
			{
				sw.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
			}
		}

		public void EssentialSerialize(string fileName)
		{
			using (var fs = File.Create(fileName))
			{
				EssentialSerialize(fs);
			}
		}

		public void EssentialGzipSerialize(string fileName)
		{
			// EssentialSerialize(gz) closes gz through its writer; the using then disposes it
			// again before the file.
			using (var fs = File.Create(fileName))
			using (var gz = SerializationUtil.Gzip(fs))
			{
				this.EssentialSerialize(gz);
			}
		}

		public void EssentialGzipBase64Serialize(string filename)
		{
			using (var ms = new MemoryStream())
			{
                // The inner using must end before ms.ToArray so the gzip stream has flushed every
                // compressed byte; MemoryStream.ToArray still works after the stream is closed.
                using (var gz = Evvidor.Onion.SerializationUtil.Gzip(ms))
                {
                    this.EssentialSerialize(gz);
                }
                File.WriteAllText(filename, Convert.ToBase64String(ms.ToArray()));
			}
		}

		/// <summary>
		/// The instance is used only to reach the static parser; its own fields are neither read
		/// nor changed.
		/// </summary>
		public override IModelElement EssentialDeserializeFromString(string data)
		{
			return EssentialDeserializeString(data);
		}

		public static new NumericExpression EssentialDeserializeString(string payload)
		{
			// The payload is parsed into a table of records keyed by serialization id, and the
			// chosen record's id is then resolved against that table to build the instance. If no
			// record holds a NumericExpression, First throws InvalidOperationException.
			var items = Expression.DeserializeModelItems(payload);
			// The root is the first record written.
			var mainItem = items.Values.Where(it => it.Element is NumericExpression).First();
	        return ResolveEssentialReferencesForNumericExpression(mainItem.SerializationId, items);
		}		

		public static new NumericExpression EssentialDeserialize(Stream st)
		{
			using (var sr = new StreamReader(st, Encoding.UTF8))
			{
				// A throwaway instance supplies the virtual entry point. The reader closes st when
				// it is disposed.
				return new NumericExpression().EssentialDeserializeFromString(sr.ReadToEnd()) as NumericExpression;
			}
		}

		public static new NumericExpression EssentialDeserialize(string fileName)
		{
			using (var fs = File.OpenRead(fileName))
			{
				return EssentialDeserialize(fs);
			}
		}

		public static new NumericExpression EssentialGzipDeserialize(string fileName)
		{
			using (var st = File.OpenRead(fileName))
			using (var gz = Evvidor.Onion.SerializationUtil.UnGzip(st))
			{
				return EssentialDeserialize(gz);
			}
		}

		public static new NumericExpression EssentialGzipBase64Deserialize(string fileName)
		{
			// Reverses EssentialGzipBase64Serialize: the file's Base64 text is decoded and
			// decompressed back into Essential text, then parsed.
			return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(File.ReadAllText(fileName)));
		}

        public override string ToString()
	    {
	        // Formats with the current culture, unlike the invariant parse in Value, so 1234.5
	        // prints as "1234,5" under a comma-decimal culture.
	        return Value.ToString();
	    }
	}
}
