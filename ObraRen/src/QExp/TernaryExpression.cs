/*
 * Models a conditional expression with three child expressions (condition, value when true, value
 * when false) as a node in a change-notifying, serializable model tree. Each child setter moves a
 * PropertyChanged subscription from the old child to the new one, so a nested edit surfaces as a
 * change of the matching property here. Visit and BuildElementIndexes walk this node and then its
 * children in the same fixed order, and the Essential text writer relies on that walk to emit one
 * flat record per element, with children linked by serial id rather than nested. Validation,
 * merge, diff, equality and hashing all work on the three children and Type, never on Id, and file
 * I/O dispatches on a format enum to paired serializers and deserializers.
 */
using YamlDotNet.RepresentationModel;
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Globalization;
using System.Diagnostics;
using System.ComponentModel;
using Evvidor.Onion;
using Evvidor.Onion.Validation;

namespace ObraRen.QExp
{
	/// <summary>
	/// TernaryExpression
	/// </summary>
	[Serializable]
	[DataContract]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class TernaryExpression : Expression
	{
		/// <summary>
		/// Not part of Equals, the hash codes or Diff, so two elements with different Ids but equal
		/// children and Type compare equal.
		/// </summary>
		private System.Guid _id;
		/// <summary>
		/// Each child field is written only through its property setter, which keeps exactly one
		/// handler attached to whichever child is current.
		/// </summary>
		private Expression _Condition;
		private Expression _PositiveExpression;
		private Expression _NegativeExpression;

		#region Constructors

		public TernaryExpression()
			: base()
		{
		}

		#endregion

		#region Data model

		/// <summary>
		/// Excluded from YAML output but written first in DataContract order; the setter raises Id
		/// only on a real change, since Guid equality is by value.
		/// </summary>
		[YamlIgnore]
		[DataMember(Order = 1)]
		public override System.Guid Id
		{
			get => _id;
			set
			{
				if (object.Equals(_id, value))
				{
					return;
				}

				_id = value;
				OnPropertyChanged("Id");
			}
		}

		[DataMember(Order = 2)]
		public Expression Condition
		{
			get => _Condition;
			set
			{
				// Uses the overridden equality, so assigning an equal child is ignored and raises
				// no event.
				if (object.Equals(_Condition, value))
				{
					return;
				}

				// Detaching first means edits to a replaced child no longer raise events on this
				// element; without it the old child would keep notifying here.
				if (_Condition != null)
				{
					_Condition.PropertyChanged -= ConditionOnPropertyChanged;
				}
				_Condition = value;
				if (_Condition != null)
				{
					_Condition.PropertyChanged += ConditionOnPropertyChanged;
				}

				// Raised after the swap, so a listener reading Condition during the event already
				// sees the new child.
				OnPropertyChanged("Condition");
			}
		}

		[DataMember(Order = 3)]
		public Expression PositiveExpression
		{
			get => _PositiveExpression;
			set
			{
				if (object.Equals(_PositiveExpression, value))
				{
					return;
				}

				if (_PositiveExpression != null)
				{
					_PositiveExpression.PropertyChanged -= PositiveExpressionOnPropertyChanged;
				}
				_PositiveExpression = value;
				if (_PositiveExpression != null)
				{
					_PositiveExpression.PropertyChanged += PositiveExpressionOnPropertyChanged;
				}

				OnPropertyChanged("PositiveExpression");
			}
		}

		[DataMember(Order = 4)]
		public Expression NegativeExpression
		{
			get => _NegativeExpression;
			set
			{
				if (object.Equals(_NegativeExpression, value))
				{
					return;
				}

				if (_NegativeExpression != null)
				{
					_NegativeExpression.PropertyChanged -= NegativeExpressionOnPropertyChanged;
				}
				_NegativeExpression = value;
				if (_NegativeExpression != null)
				{
					_NegativeExpression.PropertyChanged += NegativeExpressionOnPropertyChanged;
				}

				OnPropertyChanged("NegativeExpression");
			}
		}

		#endregion Data model

		#region DebuggerDisplay

		/// <summary>
		/// Prefixes the ToString form, e.g. "TernaryExpression: c ? a : b".
		/// </summary>
		private string DebuggerDisplay => string.Format("{0}: {1}", "TernaryExpression", ToString());

		#endregion DebuggerDisplay

		#region Iterators

		/// <summary>
		/// Applies action to this object and all children
		/// </summary>
		public override void Visit(Action<IModelElement> action)
		{
			if (action == null) {
				throw new ArgumentNullException(nameof(action));
			}

			// Pre-order: the action sees this node before Condition, then PositiveExpression, then
			// NegativeExpression; null children are skipped, not passed to the action.
			action(this);

			if (Condition != null)
			{
				Condition.Visit(action);
			}
			if (PositiveExpression != null)
			{
				PositiveExpression.Visit(action);
			}
			if (NegativeExpression != null)
			{
				NegativeExpression.Visit(action);
			}
		}

		#endregion Iterators

		#region Validation and reference building

		/// <summary>
		/// Identifier full toString
		/// </summary>
		public override string GetLocalId()
		{
			// Built from ToString, so it is not unique: two structurally equal expressions share
			// an id, and a missing child renders as empty text, e.g. " ? a : b" when Condition is
			// null.
			return ToString();
		}

		/// <summary>
		/// Global identifier to element for debugging
		/// </summary>
		public string GetGlobalId()
		{
			return GetLocalId();
		}

		/// <summary>
		/// Validate this TernaryExpression
		/// </summary>
		public override void ValidateElement(IErrorReporter errorReporter)
		{
			if (errorReporter == null) {
				throw new ArgumentNullException(nameof(errorReporter));
			}

			// Computed once and reused in every message; with all children null it is " ?  : ".
			var globalId = GetGlobalId();

			// Each missing child is reported separately and nothing is thrown, so one call can
			// report up to three errors; children themselves are not validated here.
			if (Condition == null)
			{
				errorReporter.ReportError(ErrorType.Error,
					string.Format(CultureInfo.InvariantCulture, "Condition is mandatory in TernaryExpression: {0} but has no value.", globalId),
					this,
					globalId);
			}

			if (PositiveExpression == null)
			{
				errorReporter.ReportError(ErrorType.Error,
					string.Format(CultureInfo.InvariantCulture, "PositiveExpression is mandatory in TernaryExpression: {0} but has no value.", globalId),
					this,
					globalId);
			}

			if (NegativeExpression == null)
			{
				errorReporter.ReportError(ErrorType.Error,
					string.Format(CultureInfo.InvariantCulture, "NegativeExpression is mandatory in TernaryExpression: {0} but has no value.", globalId),
					this,
					globalId);
			}
		}

		/// <summary>
		/// Recreate references
		/// </summary>
		public override void BuildElementIndexes(IModel model, IModelElement parent)
		{
			// Children are re-linked with this element as their container, so the whole subtree
			// points back to the same model after the call.
			Model = model;
			ContainerModelElement = parent;

			if (Condition != null)
			{
				Condition.BuildElementIndexes(model, this);
			}
			if (PositiveExpression != null)
			{
				PositiveExpression.BuildElementIndexes(model, this);
			}
			if (NegativeExpression != null)
			{
				NegativeExpression.BuildElementIndexes(model, this);
			}
		}

		#endregion Validation and reference building

		#region Merge

		public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
		{
			if (errorReporter == null) {
				throw new ArgumentNullException(nameof(errorReporter));
			}

			var right = rightItem as TernaryExpression;

			// An item of any other type is ignored without reporting anything.
			if (right == null)
			{
				return;
			}

			// Assigning through the setters moves change subscriptions to any new child and raises
			// the matching events.
			Condition = MergeUtils.Merge(Condition, right.Condition, EMergeStrategy.OverrideIfNotDefault);
			PositiveExpression = MergeUtils.Merge(PositiveExpression, right.PositiveExpression, EMergeStrategy.OverrideIfNotDefault);
			NegativeExpression = MergeUtils.Merge(NegativeExpression, right.NegativeExpression, EMergeStrategy.OverrideIfNotDefault);
			Type = MergeUtils.Merge(Type, right.Type, EMergeStrategy.OverrideIfNotDefault);
		}

		#endregion Merge
		
		#region Deserializers

		public static TernaryExpression DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try {
				// Auto is replaced by a format resolved from the file name before dispatch.
				if (serializationFormat == ESerializationFormat.Auto) {
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				}

				switch(serializationFormat) {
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
					// Essential is also the fallback for Auto and for any unlisted format.
					case ESerializationFormat.Essential:
					case ESerializationFormat.Auto:
						return EssentialDeserialize(fileName);
					default:
						return EssentialDeserialize(fileName);
				}
			}
			catch (Exception ex)
			{
				// With a reporter the exception message is reported and null returned; without one
				// the original exception propagates unchanged.
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Error, ex.Message, null, null);
					return null;
				}
				throw;
			}
		}

		#endregion

		#region Serialize to file

		public void SerializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try {
				if (serializationFormat == ESerializationFormat.Auto) {
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				}

				// A format with no case here falls through the switch and no file is written.
				switch(serializationFormat) {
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
				}
			}
			catch (Exception ex)
			{
				// Same contract as DeserializeFile: report and return when a reporter exists,
				// otherwise rethrow.
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Error, ex.Message, null, null);
					return;
				}
				throw;
			}
		}

		#endregion

		#region Xml/Binary (De)Serialize

		public static TernaryExpression XmlDeserialize(Stream st)
		{
			return ModelElement.XmlDeserialize<TernaryExpression>(st);
		}

		public static TernaryExpression XmlDeserialize(string fileName)
		{
			return ModelElement.XmlDeserialize<TernaryExpression>(fileName);
		}

		public static TernaryExpression XmlGzipDeserialize(string fileName)
		{
			// Both the file and the decompressing stream are disposed after the element is fully
			// read.
			using (var fs = File.OpenRead(fileName))
			using (var gst = SerializationUtil.UnGzip(fs))
			{
				return XmlDeserialize(gst);
			}
		}

		public void BinarySerialize(Stream st)
		{
			base.BinarySerialize<TernaryExpression>(st);
		}

		public static TernaryExpression BinaryDeserialize(Stream st)
		{
			return ModelElement.BinaryDeserialize<TernaryExpression>(st);
		}

		public void BinarySerialize(string fileName)
		{
			base.BinarySerialize<TernaryExpression>(fileName);
		}

		public static TernaryExpression BinaryDeserialize(string fileName)
		{
			return ModelElement.BinaryDeserialize<TernaryExpression>(fileName);
		}

		#endregion Xml/Binary (De)Serialize

		#region Yaml/Json Deserialize

		public static TernaryExpression YamlDeserializeFromString(string payload)
		{
			return ModelElement.YamlDeserializeFromString<TernaryExpression>(payload);
		}

		public static TernaryExpression YamlDeserialize(string fileName)
		{
			// Reads the whole file into memory before parsing.
			var payload = File.ReadAllText(fileName);
			return ModelElement.YamlDeserializeFromString<TernaryExpression>(payload);
		}

		public static TernaryExpression JsonDeserializeFromString(string payload)
		{
			return ModelElement.YamlDeserializeFromString<TernaryExpression>(payload);
		}

		public static TernaryExpression JsonDeserialize(string fileName)
		{
			var payload = File.ReadAllText(fileName);
			return JsonDeserializeFromString(payload);
		}

		#endregion Yaml/Json Deserialize

		#region Json Serialize

		public void JsonSerialize(string fileName)
		{
			// File.WriteAllText creates the file or replaces its existing contents.
			File.WriteAllText(fileName, JsonSerialize());
		}

		#endregion Json Serialize

		#region Hash Codes

		public override int GetHashCode()
		{
			// Unchecked lets the prime multiplications wrap on overflow instead of throwing.
			// Example with all children and Type null: 7879 * 7883 = 62110157, and 1 ^ 62110157 =
			// 62110156.
			unchecked
			{
				var hashCode = 1;
				if (Condition != null)
				{
					hashCode ^= Condition.GetHashCode() * 7919;
				}
				if (PositiveExpression != null)
				{
					hashCode ^= PositiveExpression.GetHashCode() * 7907;
				}
				if (NegativeExpression != null)
				{
					hashCode ^= NegativeExpression.GetHashCode() * 7901;
				}
				// A null Type contributes a fixed constant instead of being skipped, so a null
				// Type still changes the result.
				hashCode ^= (Type != null ? Type.GetHashCode() : 7879) * 7883;

				return hashCode;
			}
		}

		public int GetDataHashCode()
		{
			// Same shape as GetHashCode but with different primes; with all children and Type null
			// it yields 1 ^ (7841 * 7853) = 1 ^ 61575373 = 61575372.
			unchecked
			{
				var hashCode = 1;
				if (Condition != null)
				{
					hashCode ^= Condition.GetHashCode() * 7877;
				}
				if (PositiveExpression != null)
				{
					hashCode ^= PositiveExpression.GetHashCode() * 7873;
				}
				if (NegativeExpression != null)
				{
					hashCode ^= NegativeExpression.GetHashCode() * 7867;
				}
				hashCode ^= (Type != null ? Type.GetHashCode() : 7841) * 7853;

				return hashCode;
			}
		}

		/// <summary>
		/// Equal when of the same type with equal children and Type; a change to any child
		/// changes the result.
		/// </summary>
		public override  bool Equals(object obj)
		{
			return obj is TernaryExpression other && GetType() == other.GetType() && Equals(Condition, other.Condition) && Equals(PositiveExpression, other.PositiveExpression) && Equals(NegativeExpression, other.NegativeExpression) && Type == other.Type;
		}

		/// <summary>
		/// Hides object.Equals(object, object) for calls made through this class; two nulls are
		/// equal, one null is not, otherwise the instance Equals decides.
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

			return obj1.Equals(obj2);
		}

		/// <summary>
		/// Routes through the static Equals, so comparing against null is null-safe and never calls
		/// an instance method on null.
		/// </summary>
		public static bool operator ==(TernaryExpression obj1, TernaryExpression obj2)
		{
			return Equals(obj1, obj2);
		}

		public static bool operator !=(TernaryExpression obj1, TernaryExpression obj2)
		{
			return !Equals(obj1, obj2);
		}

		#endregion Hash Codes

		#region Diff

		public override bool Diff(IModelElement element, IErrorReporter errorReporter)
		{
			var itemRight = element as TernaryExpression;
			if (itemRight == null)
			{
				// A right side that is null or of another type is reported and counts as
				// different.
				DiffUtil.ReportRightNull(this, errorReporter);
				return false;
			}

			// Non-short-circuit & makes every field get compared and reported even after the first
			// mismatch; Type is checked first.
			return
			DiffUtil.Diff(this, "Type", Type, itemRight.Type, errorReporter)
			& DiffUtil.Diff(this, "Condition", Condition, itemRight.Condition, errorReporter)
			& DiffUtil.Diff(this, "PositiveExpression", PositiveExpression, itemRight.PositiveExpression, errorReporter)
			& DiffUtil.Diff(this, "NegativeExpression", NegativeExpression, itemRight.NegativeExpression, errorReporter);
		}

		#endregion Diff

		#region Essential Serializers/Deserializers

		public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
		{
			// Serializes the whole subtree: Visit makes each element append its own flat record to
			// the shared builder, this node first.
			Visit(modelElement => modelElement.EssentialSerializeElement(sb, indentLevel));
			return sb;
		}

		public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
		{
			if (sb == null) {
				throw new ArgumentNullException(nameof(sb));
			}

			// The header and braces use the incoming indent, while the post-increment puts field
			// lines one tab deeper; for indentLevel 1 the header gets one tab and the fields get
			// two.
			var indent = new String('\t', indentLevel++);

			sb.AppendFormat("{0}{1} {2}\n", 
				indent, 
				"TernaryExpression", 
				SerializationUtil.GetUniqueSerialId(this));
			sb.AppendFormat("{0}{1}\n", indent, "{");

			SerializationUtil.EssentialSerialize(nameof(Id), Id.ToString(), sb, indentLevel);
			// Children appear only as references here; their own records come from the Visit in
			// EssentialSerialize.
			SerializationUtil.EssentialSerializeRef(nameof(Condition), Condition, sb, indentLevel);
			SerializationUtil.EssentialSerializeRef(nameof(PositiveExpression), PositiveExpression, sb, indentLevel);
			SerializationUtil.EssentialSerializeRef(nameof(NegativeExpression), NegativeExpression, sb, indentLevel);
			SerializationUtil.EssentialSerialize(nameof(Type), Type, sb, indentLevel);
			sb.AppendFormat("{0}{1}\n", indent, "}");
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

		public void EssentialSerialize(Stream st)
		{
			// Disposing the StreamWriter also closes the caller's stream, so the stream cannot be
			// used after this call.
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
			using (var fs = File.Create(fileName))
			using (var gst = SerializationUtil.Gzip(fs))
			{
				EssentialSerialize(gst);
			}
		}

		public void EssentialGzipBase64Serialize(string filename)
		{
			// The inner using ends before ToArray, so whatever the gzip stream still buffers is
			// flushed into the memory stream before it is encoded as Base64.
			using (var ms = new MemoryStream())
			{
				using (var gsOut = SerializationUtil.Gzip(ms))
				{
					EssentialSerialize(gsOut);
				}

				File.WriteAllText(filename, Convert.ToBase64String(ms.ToArray()));
			}
		}

		public override IModelElement EssentialDeserializeFromString(string data)
		{
			return EssentialDeserializeString(data);
		}

		public static TernaryExpression EssentialDeserializeString(string payload)
		{
			// The parsed records are keyed by serial id; references between them are still
			// unresolved at this point.
			var items = DeserializeModelItems(payload);
			// The root is the first record written.
			var mainItem = items.Values.Where(it => it.Element as TernaryExpression != null).First();
			// First throws InvalidOperationException when the payload holds no TernaryExpression
			// record.
			return ResolveEssentialReferencesForTernaryExpression(mainItem.SerializationId,
						items);
		}

		public static TernaryExpression EssentialDeserialize(Stream st)
		{
			using (var sr = new StreamReader(st, Encoding.UTF8))
			{
				// A throwaway instance is needed only to reach the instance-level
				// EssentialDeserializeFromString; the StreamReader closes the input stream when
				// done.
				return new TernaryExpression().EssentialDeserializeFromString(sr.ReadToEnd()) as TernaryExpression;
			}
		}

		public static TernaryExpression EssentialDeserialize(string fileName)
		{
			using (var fs = File.OpenRead(fileName))
			{
				return EssentialDeserialize(fs);
			}
		}

		public static TernaryExpression EssentialGzipDeserialize(string fileName)
		{
			using (var fs = File.OpenRead(fileName))
			using (var gst = SerializationUtil.UnGzip(fs))
			{
				return EssentialDeserialize(gst);
			}
		}

		public static TernaryExpression EssentialGzipBase64Deserialize(string fileName)
		{
			// The whole file is read as Base64 text, then decoded and decompressed to the
			// Essential payload before parsing.
			return EssentialDeserializeString(
				SerializationUtil.UnB64GzipAsString(
					File.ReadAllText(fileName)));
		}

		#endregion

		#region ToString

		public override string ToString()
		{
			// Null children render as empty text; with children printing as c, a and b the result
			// is "c ? a : b".
			return $"{Condition} ? {PositiveExpression} : {NegativeExpression}";
		}

		#endregion

		#region Events

		private void ConditionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Re-raises any change inside the condition subtree as a change of Condition itself,
			// so listeners on the parent see nested edits.
			OnPropertyChanged("Condition");
		}

		private void PositiveExpressionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged("PositiveExpression");
		}

		private void NegativeExpressionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged("NegativeExpression");
		}

		#endregion Events
	}
}
