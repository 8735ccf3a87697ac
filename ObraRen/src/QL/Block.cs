/*
 * Defines a named model block, the base of Question and ClauseBlock, with change-notifying Id and
 * Name, validation, merge, diff, equality by Name, and loading and saving in several file formats.
 * Loading and saving each go through a format switch: Auto is first resolved from the file name,
 * then each format has its own reader or writer. For reading, the text-based essential form is the
 * fallback. Essential writing goes through Visit, which for a plain block calls the action once on
 * itself, so one braced record is written. Essential reading parses records with Form helpers and
 * resolves references starting from a Block record. BuildElementIndexes is where Model and
 * ContainerModelElement are set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ObraRen.QExp;
using ProtoBuf;
using YamlDotNet.RepresentationModel;
using YamlDotNet.RepresentationModel.Serialization;
using System.Linq;
using System.CodeDom.Compiler;
using System.IO;

namespace ObraRen.QL{
	/// <summary>
	/// The ProtoInclude tags 2 and 3 and the XmlInclude entries let serializers of a Block-typed
	/// value write and rebuild Question and ClauseBlock subtypes. For protobuf-net the include tags
	/// must not clash with the DataMember orders 1 and 4.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	[DataContract]
	[ProtoInclude(2, typeof(Question))]
	[XmlInclude(typeof(Question))]
	[ProtoInclude(3, typeof(ClauseBlock))]
	[XmlInclude(typeof(ClauseBlock))]
	public class Block : ModelElement, IModelElement
	{
		#region members
		private Guid _id;
		private String _Name;
		#endregion
		#region constructors
		public Block()
		{
		}
		#endregion
		#region Public properties
		#region basic properties
		/// <summary>
		/// YamlIgnore leaves Id out of YAML output, so a block read back from YAML keeps the
		/// default Guid unless something sets it.
		/// </summary>
		[YamlIgnore()]
		[DataMember(Order=1)]
		public override Guid Id
		{
			get {
				return _id;
			}
			set {
				// Setting the same value again returns early, so listeners get no PropertyChanged
				// event for a no-op assignment.
				if (Object.Equals(_id, value))
				{
					return;
				}
				_id = value;
				OnPropertyChanged("Id");
			}
		}
		#endregion
		#region derived properties

		#endregion
		#region ext
		#region Name
		[DataMember(Order=4)]
		public String Name
		{
			get {
				return _Name;
			}
			set {
				// String equality here is by value, so assigning an equal but distinct string
				// raises no notification.
				if (Object.Equals(_Name, value))
				{
					return;
				}
				_Name = value;
				OnPropertyChanged("Name");
			}
		}
		#endregion
		#endregion
		#endregion
		#region Private properties
		/// <summary>
		/// Used by the DebuggerDisplay attribute, where "nq" drops the surrounding quotes in the
		/// debugger view.
		/// </summary>
		private string DebuggerDisplay
		{
			get {
				return String.Format(@"Block: {0}", this.ToString());
			}
		}
		#endregion
		#region Model traversal
		/// <summary>
		/// A block has no children to walk, so the action runs exactly once, on this element.
		/// </summary>
		public override void Visit(Action<IModelElement> action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			action(this);
		}
		#endregion
		#region Conversion
		[XmlIgnore]
		public List<Question> AllQuestions
		{
			// XmlIgnore keeps this derived list out of XML. Each read builds a new list from
			// CollectChildren, so adding to the returned list does not change the model.
			get {
				return this.CollectChildren<Question>().ToList();
			}
		}
		#endregion
		#region Indexers
		#region Local Id
		public override string GetLocalId()
		{
			return this.ToString();
		}
		#endregion
		#region Global Id
		/// <summary>
		/// Global and local ids are the same for a block, so error messages and diff reports both
		/// show GetLocalId's text.
		/// </summary>
		public string GetGlobalId()
		{
			return GetLocalId();
		}
		#endregion
		#endregion
		#region Base logic
		public override void ValidateElement(IErrorReporter errorReporter)
		{
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}
			var globalId = GetGlobalId();
			// IsNullOrEmpty lets a whitespace-only Name pass, so only a null or empty Name is
			// reported.
			if (String.IsNullOrEmpty(Name))
			{
				errorReporter.ReportError(ErrorType.Error, String.Format(CultureInfo.InvariantCulture, "Name is mandatory in Block: {0} but has no value.", globalId), this, globalId);
			}
		}
		public override void BuildElementIndexes(IModel model, IModelElement parent)
		{
			// Only this element's back references are set. A plain block has no children to pass
			// the model down to.
			Model = model;
			this.ContainerModelElement = parent;
		}
		public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
		{
			// The reporter is checked before the type test, so a null reporter throws even when
			// rightItem is not a Block.
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}
			var rightModelItem=rightItem as Block;
			// A right item that is null or not a Block is ignored silently, and no error is
			// reported.
			if (rightModelItem == null)
			{
				return;
			}
			// TakeMine keeps this block's Name in preference to the right-hand one.
			Name = MergeUtils.Merge(Name, rightModelItem.Name, Evvidor.Onion.EMergeStrategy.TakeMine);
		}
		#endregion
		#region Deserialization
		/// <summary>
		/// Returns null only when the reporter is given and reading fails. With no reporter, the
		/// exception is rethrown with its original stack.
		/// </summary>
		public static Block DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try
			{
				// Auto is replaced with the format resolved from the file name before
				// the switch. An unresolved or unknown format falls through to the essential text
				// reader.
				if (serializationFormat == ESerializationFormat.Auto)
				{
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
					case ESerializationFormat.Essential:
					case ESerializationFormat.Auto:
					default:
					return EssentialDeserialize(fileName);
				}
			}
			catch (Exception ex)
			{
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Fatal, ex.Message);
					return null;
				}
				throw;
			}
		}
		#endregion
		#region serialization
		public void SerializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try
			{
				// The format is resolved from the extension first, so the switch never sees
				// Auto from a caller unless resolution itself returns it.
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
					// The ProtoBuf and EssentialSingleLine cases write nothing, and no error is
					// raised.
					case ESerializationFormat.ProtoBuf:
						break;
					case ESerializationFormat.ProtoBufGzip:
						break;
					case ESerializationFormat.ProtoBufGzipBase64:
						break;
					case ESerializationFormat.EssentialSingleLine:
						break;
				}
			}
			catch (Exception ex)
			{
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Fatal, ex.Message);
					return;
				}
				throw;
			}
		}
		#region XML
		public static Block XmlDeserialize(Stream st)
		{
			return XmlDeserialize<Block>(st);
		}
		public static Block XmlDeserialize(string fileName)
		{
			return XmlDeserialize<Block>(fileName);
		}
		public static Block XmlGzipDeserialize(string fileName)
		{
			// The usings are nested so that the decompressing stream is disposed before the file
			// stream it reads from.
			using(var stream = File.OpenRead(fileName))
			using(var decompressStream = SerializationUtil.UnGzip(stream))
			{
				return XmlDeserialize(decompressStream);
			}
		}
		#endregion
		#region binary serialization
		public void BinarySerialize(Stream st)
		{
			BinarySerialize<Block>(st);
		}
		public static Block BinaryDeserialize(Stream st)
		{
			return BinaryDeserialize<Block>(st);
		}
		public void BinarySerialize(string fileName)
		{
			BinarySerialize<Block>(fileName);
		}
		public static Block BinaryDeserialize(string fileName)
		{
			return BinaryDeserialize<Block>(fileName);
		}
		#endregion
		#region YAML
		public static Block YamlDeserializeFromString(string payload)
		{
			return YamlDeserializeFromString<Block>(payload);
		}
		public static Block YamlDeserialize(string fileName)
		{
			// The whole file is read into memory as text before parsing.
			return YamlDeserializeFromString<Block>(File.ReadAllText(fileName));
		}
		#endregion
		#region JSON
		public static Block JsonDeserializeFromString(string payload)
		{
			return YamlDeserializeFromString<Block>(payload);
		}
		public static Block JsonDeserialize(string fileName)
		{
			return JsonDeserializeFromString(File.ReadAllText(fileName));
		}
		public void JsonSerialize(string fileName)
		{
			File.WriteAllText(fileName, JsonSerialize());
		}
		#endregion
		#endregion
		#region matching logic
		/// <summary>
		/// Only Name feeds the hash, which matches Equals ignoring Id. Example: for a null Name the
		/// result is 1 ^ (7907 * 7919) = 1 ^ 62615533 = 62615532.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var result = 1;
				result ^= (null == Name ? 7907 : Name.GetHashCode()) * 7919;
				return result;
			}
		}
		/// <summary>
		/// Uses different constants from GetHashCode but the same single input, so the two hashes
		/// differ in value yet change together.
		/// </summary>
		public int GetDataHashCode()
		{
			unchecked
			{
				var result = 1;
				result ^= (null == Name ? 7883 : Name.GetHashCode()) * 7901;
				return result;
			}
		}
		/// <summary>
		/// The exact-type check keeps a Question and a plain Block with the same Name unequal, and
		/// keeps the test symmetric.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Two blocks of the same type with the same Name are equal regardless of Id.
			return obj is Block other && GetType() == other.GetType() && Name == other.Name;
		}
		/// <summary>
		/// Static helper used by both operators. Two nulls are equal and one null is unequal;
		/// otherwise the instance Equals decides.
		/// </summary>
		public static bool Equals(object obj1, object obj2)
		{
			if (obj1 == null && obj2 == null)
			{
				return true;
			}
			if (obj1 == null || obj2 == null)
			{
				return false;
			}
			// Dispatches to the virtual Equals of obj1, so a subclass override decides when the
			// left operand is that subclass.
			return obj1.Equals(obj2);
		}
		public static bool operator ==(Block obj1, Block obj2)
		{
			return Equals(obj1, obj2);
		}
		public static bool operator !=(Block obj1, Block obj2)
		{
			return !Equals(obj1, obj2);
		}
		#region Diff
		public override bool Diff(IModelElement element, IErrorReporter errorReporter)
		{
			// A null element, or one that is not a Block, is reported as a missing right-hand
			// side, and the result is false.
			var other=element as Block;
			if(other==null)
			{
				DiffUtil.ReportRightNull(this, errorReporter);
				return false;
			}
			return DiffUtil.Diff(this, "Name", Name, other.Name, errorReporter);
		}
		#endregion
		#endregion
		#region essential serialization
		#region base
		#region essential serialization
		public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
		{
			// Output is built through Visit, so a subclass that visits more elements writes a
			// record for each of them into the same builder.
			this.Visit(modelElement =>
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
			// The post-increment makes the braces use the caller's indent while the fields go one
			// level deeper. For example, with indentLevel 0 the braces have no tab and Id and Name
			// are written at level 1.
			var tabs = new String('\t', indentLevel++);
			// The header line pairs the type name with a serial id from SerializationUtil, the id
			// the reader uses to match records.
			sb.AppendFormat("{0}{1} {2}\n", tabs, "Block", SerializationUtil.GetUniqueSerialId(this));
			sb.AppendFormat("{0}{1}\n", tabs, "{");
			SerializationUtil.EssentialSerialize("Id", Id.ToString(), sb, indentLevel);
			SerializationUtil.EssentialSerialize("Name", Name, sb, indentLevel);
			sb.AppendFormat("{0}{1}\n", tabs, "}");
			return sb;
		}
		#endregion
		#region essential serialization wrapers
		public string EssentialSerialize()
		{
			return EssentialSerialize(new StringBuilder(), 0).ToString();
		}
		public string EssentialSerialize(int indentLevel)
		{
			return EssentialSerialize(new StringBuilder(), indentLevel).ToString();
		}
		public void EssentialSerialize(Stream st)
		{
			// Disposing the StreamWriter also closes the stream that was passed in, so callers
			// cannot write to it afterwards.
			using(var sw = new StreamWriter(st, encoding: Encoding.UTF8))
			{
				sw.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
			}
		}
		public void EssentialSerialize(string fileName)
		{
			using(var stream = File.Create(fileName))
			{
				EssentialSerialize(stream);
			}
		}
		public void EssentialGzipSerialize(string fileName)
		{
			using(var stream = File.Create(fileName))
			using(var compressedStream = SerializationUtil.Gzip(stream))
			{
				EssentialSerialize(compressedStream);
			}
		}
		/// <summary>
		/// The gzip stream is disposed inside the outer using so that its buffered output reaches
		/// the memory stream before ToArray copies it. The bytes are then stored as Base64 text.
		/// </summary>
		public void EssentialGzipBase64Serialize(string filename)
		{
			using(var stream = new MemoryStream())
			{
				using(var compressedStream = SerializationUtil.Gzip(stream))
				{
					EssentialSerialize(compressedStream);
				}
				File.WriteAllText(filename, Convert.ToBase64String(stream.ToArray()));
			}
		}
		/// <summary>
		/// The instance form exists so the base type can call it. It ignores this instance and
		/// builds a new Block from the data.
		/// </summary>
		public override IModelElement EssentialDeserializeFromString(string data)
		{
			return EssentialDeserializeString(data);
		}
		#region essentialDeserialize
		public static Block EssentialDeserializeString(string payload)
		{
			// First throws InvalidOperationException when the payload holds no Block record.
			var items = Form.DeserializeModelItems(payload);
			// The root is the first record written.
			var mainItem = items.Values.Where(it => it.Element is Block).First();
			return Form.ResolveEssentialReferencesForBlock(mainItem.SerializationId, items);
		}
		public static Block EssentialDeserialize(Stream st)
		{
			using(var reader = new StreamReader(st, encoding: Encoding.UTF8))
			{
				// A throwaway instance is needed only to reach the instance method. "as Block"
				// gives null if the parsed root is not a Block.
				return new Block().EssentialDeserializeFromString(reader.ReadToEnd()) as Block;
			}
		}
		public static Block EssentialDeserialize(string fileName)
		{
			using(var stream = File.OpenRead(fileName))
			{
				return EssentialDeserialize(stream);
			}
		}
		public static Block EssentialGzipDeserialize(string fileName)
		{
			using(var stream = File.OpenRead(fileName))
			{
				using (var decompressStream=SerializationUtil.UnGzip(stream))
				{
					return EssentialDeserialize(decompressStream);
				}
			}
		}
		public static Block EssentialGzipBase64Deserialize(string fileName)
		{
			// The whole file is read as Base64 text, decoded and decompressed into a string, and
			// that string is parsed.
			return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(File.ReadAllText(fileName)));
		}

		#endregion
		#endregion
		#endregion
		#endregion
		#region polimorphism support
		public bool IsQuestion
		{
			get
			{
				// Type tests on the runtime type, so a block created as a Question answers true
				// here, even when it is held as a Block.
				return this is Question;
			}
		}
		public bool IsClauseBlock
		{
			get
			{
				return this is ClauseBlock;
			}
		}
		#endregion
		#region semantic analysis mapping
		public virtual IList<TermExpression> GetDependences()
		{
			// A plain block has no dependences and returns null, not an empty list, so callers
			// must handle null. The method is virtual so subtypes can supply their own.
			return null;
		}
		#endregion
	}
}
