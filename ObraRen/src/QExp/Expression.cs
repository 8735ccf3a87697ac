/*
 * Defines the base node of an expression tree that can be validated, merged, diffed, compared and
 * written to or read from several file formats. SerializeFile and DeserializeFile pick a format,
 * taken from the file name when it is Auto, and dispatch to per-format helpers, most of which hand
 * off to generic ModelElement or SerializationUtil routines. The essential text format is handled
 * here in full. Writing walks elements through Visit and emits one braced record per element.
 * Reading tokenizes those records, builds one bare node per record, keys them by serial id, then
 * links child expressions through the ResolveEssentialReferences methods. Equality compares
 * runtime type and Type, hashing uses Type alone, and neither looks at Id.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using ProtoBuf;

using YamlDotNet.RepresentationModel;

using System.Runtime.Serialization;

using System.Runtime.Serialization.Json;

using Evvidor.Onion;
using Evvidor.Onion.Validation;

namespace ObraRen.QExp {
	/// <summary>
	/// The ProtoInclude tags 2 to 9 sit between Id's member order 1 and Type's order 10, so the
	/// subtype tags and the member orders never collide. A new subtype needs a tag used by neither,
	/// plus a matching XmlInclude so the XML serializer can also write and read it.
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
    [Serializable]
    [XmlInclude(typeof(BinaryExpression))]
    [XmlInclude(typeof(UnaryExpression))]
    [XmlInclude(typeof(ParentesisExpression))]
    [XmlInclude(typeof(TernaryExpression))]
    [XmlInclude(typeof(TermExpression))]
    [XmlInclude(typeof(LiteralExpression))]
    [XmlInclude(typeof(NumericExpression))]
    [XmlInclude(typeof(BooleanLiteralExpression))]
    [ProtoInclude(2, typeof(BinaryExpression))]
    [ProtoInclude(3, typeof(UnaryExpression))]
    [ProtoInclude(4, typeof(ParentesisExpression))]
    [ProtoInclude(9, typeof(TernaryExpression))]
    [ProtoInclude(5, typeof(TermExpression))]
    [ProtoInclude(6, typeof(LiteralExpression))]
    [ProtoInclude(7, typeof(NumericExpression))]
    [ProtoInclude(8, typeof(BooleanLiteralExpression))]
	[DataContract]
	public class Expression : Model {
		#region Construction
		public Expression() : base() {
		}

		/// <summary>
		/// Id is the backing field for the element's identity; it is excluded from Equals and the
		/// hash codes, so two nodes with different Ids can still compare equal.
		/// </summary>
		private Guid _id;

		/// <summary>
		/// YamlIgnore keeps Id out of YAML output, so a YAML round trip does not restore it; the
		/// other formats carry it under member order 1.
		/// </summary>
		[DataMember(Order = 1)]
		[YamlIgnore]
		public override Guid Id {
		    get { return _id; }
		    // Setting the same value again returns early, so no change notification is raised for
		    // assignments that change nothing.
		    set { if (Object.Equals(_id, value))
		            return;

		        _id = value;
		        OnPropertyChanged("Id");
		    }
		}

		private String _Type;

		[DataMember(Order = 10)]
		public String Type {
			get { return _Type; }
			// The same early return applies here: OnPropertyChanged fires only when Type actually
			// changes.
			set { if (Object.Equals(_Type, value)) return;
				_Type = value;
				OnPropertyChanged("Type");
			}
		}
		#endregion

		private string DebuggerDisplay {
			get {
				return string.Format(
					"Expression: {0}",
					this.ToString()
				);
			}
		}

		public override void Visit(Action<IModelElement> action) {
			if(action == null) throw new ArgumentNullException("action");
			action(this);
		}
		
		/// <summary>
		/// Gives the runtime subtype's short name, so a BinaryExpression instance reports
		/// "BinaryExpression" even when it is held as Expression.
		/// </summary>
		public string PrintType {
			get {
				return this.GetType().Name;
			}
		}

		public override bool ValidateModel(IErrorReporter errorReporter) {
			// Each element that Visit reaches checks itself against the shared reporter. The
			// result is read back from the reporter, so errors it already held before this call
			// also make the method return false.
			Visit(modelItem => modelItem.ValidateElement(errorReporter));

			return ! errorReporter.HasErrors;
		}

		public override string GetLocalId() {
			return this.ToString();
		}

		public string GetGlobalId() {
			return GetLocalId();
		}

		public override void ValidateElement(IErrorReporter errorReporter) {
			// The base element has no rules of its own beyond requiring a reporter; subtypes add
			// their checks by overriding this method.
			if(errorReporter == null) throw new ArgumentNullException("errorReporter");
		}

		public override void BuildModelIndexes() {
			// The node this is called on becomes a root, with a null container; its Model is set
			// to itself because this element is also the IModel.
			BuildElementIndexes(this, null);
		}

		/// <summary>
		/// Records the owning model and parent container so that a node can later find its
		/// surroundings.
		/// </summary>
		public override void BuildElementIndexes(IModel model, IModelElement parent) {
			this.Model = model;
			this.ContainerModelElement = parent;
		}

		public override bool MergeModel(IModel rightModel, IErrorReporter errorReporter) {
			if(errorReporter == null) throw new ArgumentNullException("errorReporter");
			MergeItem(rightModel, errorReporter);

			return ! errorReporter.HasErrors;
		}

		public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter) {
			if(errorReporter == null) throw new ArgumentNullException("errorReporter");

			// A right item that is not an Expression is ignored without any report, and the method
			// returns with nothing merged.
			var r = rightItem as Expression;
			if(r == null) return;
			// Only Type is merged at this level, using the Overwrite strategy; Id is left as it
			// was.
			Type = MergeUtils.Merge(Type, r.Type, EMergeStrategy.Overwrite);
		}

		public static Expression DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter) {
			try {
				// Auto is swapped for a concrete format guessed from the file name before the
				// switch runs, so the switch never sees Auto.
				if (serializationFormat == ESerializationFormat.Auto)
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);

				switch (serializationFormat) {
					case ESerializationFormat.Xml:
						return  XmlDeserialize(fileName);
					case ESerializationFormat.Json:
						return  JsonDeserialize(fileName);
					case ESerializationFormat.Yaml:
						return  YamlDeserialize(fileName);
					case ESerializationFormat.Binary:
						return  BinaryDeserialize(fileName);
					case ESerializationFormat.XmlGzip:
						return  XmlGzipDeserialize(fileName);
					case ESerializationFormat.EssentialGzip:
						return  EssentialGzipDeserialize(fileName);
					case ESerializationFormat.EssentialGzipBase64:
						return  EssentialGzipBase64Deserialize(fileName);
					default:
						// Essential and any unlisted format all read the essential text
						// form.
						return EssentialDeserialize(fileName);
				}
			}
			catch (Exception ex) {
				// With a reporter, any failure, whether I/O, a bad Guid or a parse error, becomes
				// a reported message and the method returns null. Without one, the exception is
				// rethrown with its stack intact.
				if(errorReporter != null) {
					errorReporter.ReportError(ErrorType.Error, ex.Message, null);
					return null;
				} else {
					throw;
				}
			}
		}


		public void SerializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter) {
			try {
				// Auto is resolved from the file name here too, so the Auto label in the switch
				// below is reached only if the resolver hands Auto back.
				if (serializationFormat == ESerializationFormat.Auto)
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);

				switch (serializationFormat) {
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
					case ESerializationFormat.Auto:
					case ESerializationFormat.Essential:
                    	EssentialSerialize(fileName);                        
                        break;
				}
			}
			catch (Exception ex) {
				// Failures follow the same rule as DeserializeFile: they are reported when a
				// reporter is given and rethrown otherwise. Nothing is returned either way.
				if(errorReporter != null) {
					errorReporter.ReportError(ErrorType.Error, ex.Message, null);
				} else {
					throw;
				}
			}
		}

		public static Expression XmlDeserialize(Stream st) {
			return ModelElement.XmlDeserialize<Expression>(st);
		}
		
		public static Expression XmlDeserialize(string fileName) {
			return ModelElement.XmlDeserialize<Expression>(fileName);
		}

		public static Expression XmlGzipDeserialize(string fileName) {
			// The file stream and the gzip reader are both disposed once the XML read returns,
			// even when it throws.
			using (var fs = File.OpenRead(fileName))
				using(var gzis = SerializationUtil.UnGzip(fs))
					return XmlDeserialize(gzis);
		}

		public void BinarySerialize(Stream st) {
			base.BinarySerialize<Expression>(st);
		}
		
		public static Expression BinaryDeserialize(Stream st) {
			return ModelElement.BinaryDeserialize<Expression>(st);
		}

		public void BinarySerialize(string fileName) {
			base.BinarySerialize<Expression>(fileName);
		}
		
		public static Expression BinaryDeserialize(string fileName) {
			return ModelElement.BinaryDeserialize<Expression>(fileName);
		}

		public static Expression YamlDeserializeFromString(string payload) {
			return ModelElement.YamlDeserializeFromString<Expression>(payload);
		}
		
		public static Expression YamlDeserialize(string fileName) {
			// Reads the whole file into memory first and then parses the text as YAML.
			return ModelElement.YamlDeserializeFromString<Expression>(File.ReadAllText(fileName));
		}

        public static Expression JsonDeserializeFromString(string payload)
        {
            return ModelElement.YamlDeserializeFromString<Expression>(payload);
        }

		public static Expression JsonDeserialize(string fileName)
		{
			// Reads the whole file as text and passes it to JsonDeserializeFromString.
			return JsonDeserializeFromString(File.ReadAllText(fileName));
		}

        public void JsonSerialize(string fileName)
        {
			// Writes the text from the inherited parameterless JsonSerialize and replaces any
			// existing file.
			File.WriteAllText(fileName ,this.JsonSerialize());
		}

		public override int GetHashCode() {
			int hashCode = 1;
			// The hash depends only on Type. For a null Type it is 1 ^ (7907 * 7919) = 1 ^
			// 62615533 = 62615532. Nodes that are Equal share a Type, so they also share a hash.
			hashCode ^= ((Type != null? Type.GetHashCode() : 7907) * 7919);
			return hashCode;
		}

		public int GetDataHashCode() {
			int hashCode = 1;
			// GetDataHashCode uses different primes from GetHashCode, so its values differ. For a
			// null Type it is 1 ^ (7883 * 7901) = 1 ^ 62283583 = 62283582.
			hashCode ^= ((Type != null? Type.GetHashCode() : 7883) * 7901);
			return hashCode;
		}

		/// <summary>
		/// Two expressions of the same type with the same Type compare equal whatever their Id.
		/// </summary>
		public override bool Equals(object obj) {
			return obj is Expression other && GetType() == other.GetType() && Type == other.Type;
		}

		public static bool Equals(object obj1, object obj2) {
			// Two nulls are equal and one null is unequal. Only when both are present does the
			// instance Equals run, so comparing against null never calls a member on a null
			// reference.
			if(obj1 == null && obj2 == null)
				return true;

			if(obj1 == null || obj2 == null)
				return false;

			return obj1.Equals(obj2);
		}

		public static bool operator == (Expression obj1, Expression obj2) {
			// Both operators go through the static Equals rather than reference equality, so two
			// distinct nodes with matching type and Type test ==.
			return Expression.Equals(obj1, obj2);
		}

		public static bool operator != (Expression obj1, Expression obj2) {
			return !Expression.Equals(obj1, obj2);
		}

		public override bool Diff(IModelElement element, IErrorReporter errorReporter) {
			var right = element as Expression;
			// A right side that is missing or not an Expression is reported as a difference and
			// the comparison stops there.
			if (right == null) {
				DiffUtil.ReportRightNull(this, errorReporter);
				return false;
			}

			// At this level only Type is compared; subtypes compare their own fields.
			return DiffUtil.Diff(this, "Type", Type, right.Type, errorReporter);
		}

		public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel) {
			// The callback appends a record for each element that Visit reaches, all into the same
			// builder and at the same starting indent.
			Visit(modelElement => modelElement.EssentialSerializeElement(sb, indentLevel));

			return sb;
		}

		public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel) {
			if(sb == null) throw new ArgumentNullException("sb");
			// The post-increment keeps the braces at the caller's level and indents the fields one
			// tab deeper. With indentLevel 0 the output is "Expression <serial id>", then "{",
			// then the Id and Type lines at one tab, then "}".
			var iStr = new string('\t', indentLevel++);

			sb.AppendFormat("{0}{1} {2}\n", iStr, "Expression", SerializationUtil.GetUniqueSerialId(this));
			sb.AppendFormat("{0}{1}\n", iStr, "{");
			SerializationUtil.EssentialSerialize("Id", Id.ToString(), sb, indentLevel);
			SerializationUtil.EssentialSerialize("Type", Type, sb, indentLevel);
			sb.AppendFormat("{0}{1}\n", iStr, "}");
			return sb;
		}
		
		public string EssentialSerialize() {
			return EssentialSerialize(new StringBuilder(), 0).ToString();
		}
		
		public string EssentialSerialize(int indentLevel) {
			return EssentialSerialize(new StringBuilder(), indentLevel).ToString();
		}

		public void EssentialSerialize(Stream st) {
			// Disposing the writer also closes the stream it wraps, so the caller's stream is
			// closed once this returns.
			using (var sw = new StreamWriter(st, System.Text.Encoding.UTF8)) {
				sw.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
			}
		}

		public void EssentialSerialize(string fileName) {
			// File.Create truncates an existing file before the text is written.
			using (var fs = File.Create(fileName))
				EssentialSerialize(fs);
		}

		public void EssentialGzipSerialize(string fileName) {
			using (var fs = File.Create(fileName))
				using(var gzs = SerializationUtil.Gzip(fs))
					EssentialSerialize(gzs);
		}

		public void EssentialGzipBase64Serialize(string filename) {
			using(var ms = new MemoryStream()) {
				// The gzip stream is disposed before the buffer is read, so anything it writes
				// when it closes ends up in the array.
				using(var gzs = SerializationUtil.Gzip(ms)) {
					EssentialSerialize(gzs);		
				}
				// The compressed bytes are stored as Base64 text, which
				// EssentialGzipBase64Deserialize reverses.
				File.WriteAllText(filename, Convert.ToBase64String(ms.ToArray()));			
			}
		}

		public override IModelElement EssentialDeserializeFromString(string data) {
			return EssentialDeserializeString(data);
		}

		/// <summary>
		/// Parses every item into a table keyed by serial id, takes the first record written as
		/// the root, and links its children from that table.
		/// </summary>
		public static Expression EssentialDeserializeString(string payload) {
			var items = DeserializeModelItems(payload);
			// First throws if no parsed record is an Expression, for example when the payload is
			// empty.
			var mainItem = items.Values.Where(it => it.Element is Expression).First();
			return ResolveEssentialReferencesForExpression(mainItem.SerializationId, items);
		}		

		#region ResolveEssentialReferences
		internal static Expression ResolveEssentialReferencesForExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			// Dispatches on the node's runtime type to the resolver that fills its child links. A
			// type with no matching branch, such as a plain Expression, is returned as it was
			// parsed.
			var serializedExpression = (Expression)dic[serializationId].Element;
			if (serializedExpression is BinaryExpression) 
                return ResolveEssentialReferencesForBinaryExpression(serializationId, dic);
			else if (serializedExpression is UnaryExpression) 
                return ResolveEssentialReferencesForUnaryExpression(serializationId, dic);
			else if (serializedExpression is ParentesisExpression) 
                return ResolveEssentialReferencesForParentesisExpression(serializationId, dic);
			else if (serializedExpression is TermExpression) 
                return ResolveEssentialReferencesForTermExpression(serializationId, dic);
			else if (serializedExpression is LiteralExpression) 
                return ResolveEssentialReferencesForLiteralExpression(serializationId, dic);
			else if (serializedExpression is NumericExpression) 
                return ResolveEssentialReferencesForNumericExpression(serializationId, dic);
			else if (serializedExpression is BooleanLiteralExpression) 
                return ResolveEssentialReferencesForBooleanLiteralExpression(serializationId, dic);
			else if (serializedExpression is TernaryExpression) 
                return ResolveEssentialReferencesForTernaryExpression(serializationId, dic);
			return serializedExpression;
		}

		internal static BinaryExpression ResolveEssentialReferencesForBinaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			var serializedBinaryExpression = (BinaryExpression)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			
			// A link is filled only if the property was recorded and the child is still null, so a
			// node reached a second time keeps the child it already has.
			if (properties.ContainsKey("Left") && serializedBinaryExpression.Left == null) {
				serializedBinaryExpression.Left = (Expression)SerializationUtil.ResolveReference((string)properties["Left"], dic);
				
				// Any serial ids referenced inside the property value are resolved in turn, so
				// links are filled down the whole subtree and not just one level.
				foreach (var recursiveRef in SerializationUtil.GetRefs((string)properties["Left"]))
					ResolveEssentialReferencesForExpression(recursiveRef, dic);				
			}
			
			if (properties.ContainsKey("Right") && serializedBinaryExpression.Right == null) {
				serializedBinaryExpression.Right = (Expression)SerializationUtil.ResolveReference((string)properties["Right"], dic);
				
				foreach (var recursiveRef in SerializationUtil.GetRefs((string)properties["Right"]))
					ResolveEssentialReferencesForExpression(recursiveRef, dic);				
			}
			
			return serializedBinaryExpression;
		}

		internal static UnaryExpression ResolveEssentialReferencesForUnaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			var serializedUnaryExpression = (UnaryExpression)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			
			// Same rule as the binary case, applied to the single inner operand.
			if (properties.ContainsKey("InnerExpression") && serializedUnaryExpression.InnerExpression == null) {
				serializedUnaryExpression.InnerExpression = (Expression)SerializationUtil.ResolveReference((string)properties["InnerExpression"], dic);
				
				foreach (var recursiveRef in SerializationUtil.GetRefs((string)properties["InnerExpression"]))
					ResolveEssentialReferencesForExpression(recursiveRef, dic);				
			}
			
			return serializedUnaryExpression;
		}

		internal static ParentesisExpression ResolveEssentialReferencesForParentesisExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			var serializedParentesisExpression = (ParentesisExpression)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			
			// The parenthesised node has the same single inner link and fills it the same way.
			if (properties.ContainsKey("InnerExpression") && serializedParentesisExpression.InnerExpression == null) {
				serializedParentesisExpression.InnerExpression = (Expression)SerializationUtil.ResolveReference((string)properties["InnerExpression"], dic);
				
				foreach (var recursiveRef in SerializationUtil.GetRefs((string)properties["InnerExpression"]))
					ResolveEssentialReferencesForExpression(recursiveRef, dic);				
			}
			
			return serializedParentesisExpression;
		}

		internal static TermExpression ResolveEssentialReferencesForTermExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			// Term, literal, numeric and boolean nodes hold no child expressions, so the parsed
			// node is already complete and is returned unchanged.
			return (TermExpression)dic[serializationId].Element;
		}

		internal static LiteralExpression ResolveEssentialReferencesForLiteralExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			return (LiteralExpression)dic[serializationId].Element;
		}

		internal static NumericExpression ResolveEssentialReferencesForNumericExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			return (NumericExpression)dic[serializationId].Element;
		}

		internal static BooleanLiteralExpression ResolveEssentialReferencesForBooleanLiteralExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			return (BooleanLiteralExpression)dic[serializationId].Element;
		}

		internal static TernaryExpression ResolveEssentialReferencesForTernaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic) {
			var serializedTernaryExpression = (TernaryExpression)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			
			// A ternary node resolves up to three links in order: condition, then positive branch,
			// then negative branch. Each is filled only when it was recorded and is still null.
			if (properties.ContainsKey("Condition") && serializedTernaryExpression.Condition == null) {
				serializedTernaryExpression.Condition = (Expression)SerializationUtil.ResolveReference((string)properties["Condition"], dic);
				
				foreach (var recursiveRef in SerializationUtil.GetRefs((string)properties["Condition"]))
					ResolveEssentialReferencesForExpression(recursiveRef, dic);				
			}
			
			if (properties.ContainsKey("PositiveExpression") && serializedTernaryExpression.PositiveExpression == null) {
				serializedTernaryExpression.PositiveExpression = (Expression)SerializationUtil.ResolveReference((string)properties["PositiveExpression"], dic);
				
				foreach (var recursiveRef in SerializationUtil.GetRefs((string)properties["PositiveExpression"]))
					ResolveEssentialReferencesForExpression(recursiveRef, dic);				
			}
			
			if (properties.ContainsKey("NegativeExpression") && serializedTernaryExpression.NegativeExpression == null) {
				serializedTernaryExpression.NegativeExpression = (Expression)SerializationUtil.ResolveReference((string)properties["NegativeExpression"], dic);
				
				foreach (var recursiveRef in SerializationUtil.GetRefs((string)properties["NegativeExpression"]))
					ResolveEssentialReferencesForExpression(recursiveRef, dic);				
			}
			
			return serializedTernaryExpression;
		}
		#endregion


		public static Expression EssentialDeserialize(Stream st) {
			using (var sr = new StreamReader(st, System.Text.Encoding.UTF8)) {
				string data = sr.ReadToEnd();
				// A throwaway instance is created only to reach the instance parser; the as cast
				// yields null if the parsed root is not an Expression.
				return new Expression()
					.EssentialDeserializeFromString(data) as Expression;
			}
		}
		
		public static Expression EssentialDeserialize(string fileName) {
			using (var fs = File.OpenRead(fileName))
				return EssentialDeserialize(fs);
		}
		
		public static Expression EssentialGzipDeserialize(string fileName) {
			using (var fs = File.OpenRead(fileName))
				using(var gzis = SerializationUtil.UnGzip(fs))
					return EssentialDeserialize(gzis);
		}
		
		public static Expression EssentialGzipBase64Deserialize(string fileName) {
				// The file holds Base64 text of gzipped data, which is decoded and decompressed
				// into a string before parsing.
				return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(	File.ReadAllText(fileName)));
		}

		internal static IDictionary<string, DeserializationNodeHelper> DeserializeModelItems(string payload) {
			var dic = new Dictionary<string, DeserializationNodeHelper>();
			// Each token is one serialized record. Its node is built before the duplicate check,
			// so the node for a repeated serial id is still created and then dropped.
			foreach (var item in SerializationUtil.EssentialTokenizer(payload)) {
				var node = SerializationUtil.ParseEssentialObject(item);
				node.Element = DeserializeModelItem(node.TypeInfo, node.Properties);
				// When a serial id repeats, the first record is kept and later ones are ignored.
				if(!dic.ContainsKey(node.SerializationId))
					dic.Add(node.SerializationId, node);
			}
			
			return dic;
		}

		/// <summary>
		/// Builds one bare node from a record's properties. Child links such as Left or
		/// InnerExpression are not set here; the resolver methods fill them once all records are in
		/// the table. An unknown type name yields null.
		/// </summary>
		internal static IModelElement DeserializeModelItem(string typeName, IDictionary<string, object> dic) {
			switch(typeName) {
				case "Expression": {
					var expression = new Expression();
					if(dic.ContainsKey("Id"))
						expression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("Type"))
						expression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return expression;
				}
				case "BinaryExpression": {
					var expression = new BinaryExpression();
					if(dic.ContainsKey("Id"))
						expression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("Operator"))
						expression.Operator = Convert.ToString(dic["Operator"], CultureInfo.InvariantCulture);
					if(dic.ContainsKey("Type"))
						expression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return expression;
				}
				case "UnaryExpression": {
					var unaryExpression = new UnaryExpression();
					if(dic.ContainsKey("Id"))
						unaryExpression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("Operator"))
						unaryExpression.Operator = Convert.ToString(dic["Operator"], CultureInfo.InvariantCulture);
					if(dic.ContainsKey("Type"))
						unaryExpression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return unaryExpression;
				}
				case "ParentesisExpression": {
					var expression = new ParentesisExpression();
					if(dic.ContainsKey("Id"))
						expression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("Type"))
						expression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return expression;
				}
				case "TermExpression": {
					var expression = new TermExpression();
					if(dic.ContainsKey("Id"))
						expression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("Identifier"))
						expression.Identifier = Convert.ToString(dic["Identifier"], CultureInfo.InvariantCulture);
					if(dic.ContainsKey("Type"))
						expression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return expression;
				}
				case "LiteralExpression": {
					var literalExpression = new LiteralExpression();
					if(dic.ContainsKey("Id"))
						literalExpression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("Literal"))
						literalExpression.Literal = Convert.ToString(dic["Literal"], CultureInfo.InvariantCulture);
					if(dic.ContainsKey("Type"))
						literalExpression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return literalExpression;
				}
				case "NumericExpression": {
					var numericExpression = new NumericExpression();
					if(dic.ContainsKey("Id"))
						numericExpression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("StringValue"))
						numericExpression.StringValue = Convert.ToString(dic["StringValue"], CultureInfo.InvariantCulture);
					if(dic.ContainsKey("Type"))
						numericExpression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return numericExpression;
				}
				case "BooleanLiteralExpression": {
					var booleanLiteralExpression = new BooleanLiteralExpression();
					if(dic.ContainsKey("Id"))
						booleanLiteralExpression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("StringValue"))
						booleanLiteralExpression.StringValue = Convert.ToString(dic["StringValue"], CultureInfo.InvariantCulture);
					if(dic.ContainsKey("Type"))
						booleanLiteralExpression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return booleanLiteralExpression;
				}
				case "TernaryExpression": {
					var expression = new TernaryExpression();
					if(dic.ContainsKey("Id"))
						expression.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
					if(dic.ContainsKey("Type"))
						expression.Type = dic["Type"] != null? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
					return expression;
				}
			}
			return null;
		}

		public IList<TermExpression> Dependences {
			get {
				// Keyed by Identifier, so a non-constant identifier that occurs several times
				// appears once in the result, holding the last term seen with that name.
				var list =  new Dictionary<string, TermExpression>();
				
				Visit(mi => {

					var te = mi as TermExpression;
					// Constant terms are left out; only terms with IsConstant false count as
					// dependences.
					if (te != null && !te.IsConstant)
						list[te.Identifier] = te;
				});
				
				return list.Values.ToList();
			}
		}

		public bool HasDependences {
			get {
				// Each read rebuilds the whole list by walking the tree again, so it is best to
				// read it once when it is needed in a loop.
				return Dependences.Count > 0;
			}
		}
	}
}
