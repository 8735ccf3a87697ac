/*
 * Holds a QLS form-style model that pairs one QL Form with one Style. It gives that pair the
 * shared model operations: visiting, validation, indexing, merging, equality, diffing, and reading
 * and writing in several file formats. Child change events are raised again under this object's
 * property names, so a listener on a FormStyle hears about edits anywhere beneath it. Most
 * operations walk the tree with Visit, which reaches this object first and then the Form and Style
 * subtrees. The essential text format is flat: each element writes its own record and links its
 * children by serial id. Reading that text back runs in two passes, first building every element
 * from its scalar fields and then wiring the references from the root down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using YamlDotNet.RepresentationModel;

using ObraRen.QL;
using ObraRen.QLS;
using ObraRen.QExp;
using Evvidor.Onion;
using Evvidor.Onion.Validation;

namespace ObraRen.QLS
{
	#pragma warning disable 168, 162
	/// <summary>
	/// Root element of a style model. Equality and hashing depend only on Form and Style, never on
	/// Id, so two roots with different ids but equal children compare equal.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	[DataContract]
	public class FormStyle : Model
	{
		/// <summary>
		/// Backing fields for the properties below. Form and Style are only ever assigned through
		/// their setters in this class, which keeps the change-event subscriptions matched to the
		/// values held.
		/// </summary>
		private Guid _id;
		private ObraRen.QL.Form _Form;
		private Style _Style;
		/// <summary>
		/// Leaves Form and Style null. DeserializeModelItem and the resolvers fill them later, and
		/// ValidateElement reports a FormStyle whose Form is still missing.
		/// </summary>
		public FormStyle() {}


		#region Properties

		/// <summary>
		/// Left out of YAML by YamlIgnore, but written first in the data contract and included in
		/// every essential record. The setter raises a change only when the value really differs.
		/// </summary>
		[YamlIgnore]
		[DataMember(Order=1)]
		public override Guid Id
		{
			get { return _id; }
			set
			{
				if (object.Equals(_id, value)) return;
				_id = value;
				OnPropertyChanged("Id");
			}
		}

		[DataMember(Order=2)]
		public ObraRen.QL.Form Form
		{
			get { return _Form; }
			set
			{
				// An assignment that object.Equals judges equal to the current value returns here.
				// The old instance is kept and no change is raised, even when the new value is a
				// distinct object.
				if (object.Equals(_Form, value)) return;
				// The handler is moved from the old Form to the new one. Only the Form currently
				// held can raise changes on this object, and a detached Form no longer holds a
				// handler that points back here.
				if (_Form != null) _Form.PropertyChanged -= this.FormOnPropertyChanged;
				_Form = value;
				if (_Form != null) _Form.PropertyChanged += this.FormOnPropertyChanged;
				OnPropertyChanged("Form");
			}
		}

		/// <summary>
		/// Follows the same unsubscribe, assign and subscribe pattern as Form. Style may stay null,
		/// because nothing in ValidateElement requires it.
		/// </summary>
		[DataMember(Order=3)]
		public Style Style
		{
			get { return _Style; }
			set
			{
				if (object.Equals(_Style, value)) return;
				if (_Style != null) _Style.PropertyChanged -= this.StyleOnPropertyChanged;
				_Style = value;
				if (_Style != null) _Style.PropertyChanged += this.StyleOnPropertyChanged;
				OnPropertyChanged("Style");
			}
		}


		#endregion //Properties
		#region Visitor

		/// <summary>
		/// Read by the DebuggerDisplay attribute on the class. It relies on ToString, which also
		/// serves as this element's local id.
		/// </summary>
		private string DebuggerDisplay { get { return string.Format("FormStyle: {0}", this.ToString()); } }

		/// <summary>
		/// Pre-order walk. The action sees this object first, then everything Form.Visit reaches,
		/// then everything Style.Visit reaches. Null children are skipped, so a FormStyle with
		/// neither child still calls the action once.
		/// </summary>
		public override void Visit(Action<IModelElement> action)
		{
            if (action == null) throw new ArgumentNullException("action");

            action.Invoke(this);

			if (Form != null) Form.Visit(action);
			if (Style != null) Style.Visit(action);

		}
		#endregion //Visitor

		#region Validation

		/// <summary>
		/// Each visited element checks only itself and reports into the shared reporter. The result
		/// is read from HasErrors, so errors the reporter already held before this call also make
		/// it return false.
		/// </summary>
		public override bool ValidateModel(IErrorReporter errorReporter)
		{
			Visit((modelItem) => { modelItem.ValidateElement(errorReporter); });

			return !errorReporter.HasErrors;
		}

		public override string GetLocalId() { return this.ToString(); }
		public string GetGlobalId() { return GetLocalId(); }

		/// <summary>
		/// Checks this element alone: Form is required and Style is optional. The id shown in the
		/// message and passed as the source comes from GetGlobalId, which here is just ToString.
		/// </summary>
		public override void ValidateElement(IErrorReporter errorReporter) 
		{
			if (errorReporter == null) throw new ArgumentNullException("errorReporter");

			string id2 = GetGlobalId();

			if (Form == null)
			{
				errorReporter.ReportError(ErrorType.Error, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Form is mandatory in FormStyle: {0} but has no value.", id2), this, id2);
			}
		}

		#endregion //Validation

		#region Indexing

		/// <summary>
		/// Entry point for indexing the whole tree. This object acts as the model and has no
		/// parent.
		/// </summary>
		public override void BuildModelIndexes() { BuildElementIndexes(this, null); }

		/// <summary>
		/// Stores the owning model and the parent, then passes this object as parent to both
		/// children, so every element down the tree learns its container. The Form and Style
		/// setters do not update these links, so a replaced child keeps its old links until
		/// indexing runs again.
		/// </summary>
		public override void BuildElementIndexes(IModel model, IModelElement parent)
		{
			Model = model;
			ContainerModelElement = parent;

			if (Form != null) Form.BuildElementIndexes(model, this);
			if (Style != null) Style.BuildElementIndexes(model, this);

		}
		#endregion //Indexing


		#region Model Merge

		/// <summary>
		/// Merges another model into this one through MergeItem. Success is read from the
		/// reporter's error state, which counts any errors reported before the call.
		/// </summary>
		public override bool MergeModel(IModel rightModel, IErrorReporter errorReporter)
		{
			if (errorReporter == null) throw new ArgumentNullException("errorReporter");

			this.MergeItem(rightModel, errorReporter);

			return !errorReporter.HasErrors;
		}

		public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
		{
			if (errorReporter == null) throw new ArgumentNullException("errorReporter");

			// Anything that is not a FormStyle, including null, is ignored without a report.
			var right = rightItem as FormStyle;
			if (right == null) return;

			// The merged values go through the setters. Event subscriptions therefore follow the
			// result, and a change is raised only when the merged value differs from the current
			// one.
			Form = MergeUtils.Merge(Form, right.Form);
			Style = MergeUtils.Merge(Style, right.Style);

		}
		#endregion //Model Merge

		#region Serialization

		/// <summary>
		/// Dispatches to the reader for the chosen format. With a reporter, the message of any
		/// exception is reported and null is returned; without one, the exception is rethrown with
		/// its stack intact. Formats that have no case here, such as Csv, are read as essential
		/// text.
		/// </summary>
		public static FormStyle DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try
			{
				// Auto is swapped for the format that matches the file name before the
				// switch. Any value that is still unknown falls back to the essential format.
				if (serializationFormat == ESerializationFormat.Auto) serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				switch (serializationFormat)
				{
					case ESerializationFormat.Xml : return XmlDeserialize(fileName);
					case ESerializationFormat.Json : return JsonDeserialize(fileName);
					case ESerializationFormat.Yaml : return YamlDeserialize(fileName);
					case ESerializationFormat.Binary : return BinaryDeserialize(fileName);
					case ESerializationFormat.XmlGzip : return XmlGzipDeserialize(fileName);
					case ESerializationFormat.EssentialGzip : return EssentialGzipDeserialize(fileName);
					case ESerializationFormat.EssentialGzipBase64 : return EssentialGzipBase64Deserialize(fileName);
					case ESerializationFormat.Auto : 
					case ESerializationFormat.Essential : 
					default : return EssentialDeserialize(fileName);
				}
			}
			catch (Exception e)
			{
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Error, e.Message);
					return null;
				}
				else
					throw;
			}
		}

		/// <summary>
		/// Mirrors DeserializeFile, but Csv, CsvDynamic, Yuml and Custom write nothing at all. Any
		/// value without a case is skipped silently, and failures are reported or rethrown in the
		/// same way.
		/// </summary>
		public void SerializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try
			{
				// Uses the same name-based resolution as DeserializeFile. If that still yields
				// Auto, the Auto case below writes essential text.
				if (serializationFormat == ESerializationFormat.Auto) serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				switch (serializationFormat)
				{
					case ESerializationFormat.Xml : XmlSerialize(fileName); break;
					case ESerializationFormat.Json : JsonSerialize(fileName); break;
					case ESerializationFormat.Yaml : YamlSerialize(fileName); break;
					case ESerializationFormat.Binary : BinarySerialize(fileName); break;
					case ESerializationFormat.XmlGzip : XmlGzipSerialize(fileName); break;
					case ESerializationFormat.EssentialGzip : EssentialGzipSerialize(fileName); break;
					case ESerializationFormat.EssentialGzipBase64 : EssentialGzipBase64Serialize(fileName); break;
					case ESerializationFormat.Auto : 
					case ESerializationFormat.Essential : EssentialSerialize(fileName); break;
					case ESerializationFormat.Csv : break;
					case ESerializationFormat.CsvDynamic : break;
					case ESerializationFormat.Yuml : break;
					case ESerializationFormat.Custom : break;
				}
			}
			catch (Exception e)
			{
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Error, e.Message);
				}
				else
					throw;
			}
		}

		/// <summary>
		/// The XML, binary and YAML entry points pass FormStyle as the type argument to the generic
		/// base methods.
		/// </summary>
		public static FormStyle XmlDeserialize(Stream st)  { return XmlDeserialize<FormStyle>(st); }
		public static FormStyle XmlDeserialize(string fileName) { return XmlDeserialize<FormStyle>(fileName); }
		/// <summary>
		/// The reader receives the decompressed XML from SerializationUtil.UnGzip. Both streams are
		/// disposed on return, the inner one first.
		/// </summary>
		public static FormStyle XmlGzipDeserialize(string fileName)
		{
			using (var fs = File.OpenRead(fileName))
			{
				using (var st = SerializationUtil.UnGzip(fs))
				{
					return FormStyle.XmlDeserialize(st);
				}
			}
		}

		public void BinarySerialize(Stream st) { BinarySerialize<FormStyle>(st); }
		public static FormStyle BinaryDeserialize(Stream st) { return BinaryDeserialize<FormStyle>(st); }
		public void BinarySerialize(string fileName){ BinarySerialize<FormStyle>(fileName); }
		public static FormStyle BinaryDeserialize(string fileName){ return BinaryDeserialize<FormStyle>(fileName); }

		public static FormStyle YamlDeserializeFromString(string payload) { return YamlDeserializeFromString<FormStyle>(payload); }
		/// <summary>
		/// Loads the whole file into memory as text before parsing it.
		/// </summary>
		public static FormStyle YamlDeserialize(string fileName) { return YamlDeserializeFromString<FormStyle>(File.ReadAllText(fileName)); }

		public static FormStyle JsonDeserializeFromString(string payload) { return YamlDeserializeFromString<FormStyle>(payload); }
		public static FormStyle JsonDeserialize(string fileName) { return JsonDeserializeFromString(File.ReadAllText(fileName)); }

		/// <summary>
		/// Writes the text produced by the base JsonSerialize() overload. File.WriteAllText
		/// replaces any existing file.
		/// </summary>
		public void JsonSerialize(string fileName) { File.WriteAllText(fileName, JsonSerialize()); }

		#endregion //Serialization

		#region Hash Equality Diff

		/// <summary>
		/// Combines only Form and Style, matching Equals, so Id has no effect. Each child hash is
		/// multiplied by its own prime and XORed into a seed of 1, and unchecked lets the products
		/// wrap. Example: a Form hash of 2 with Style null gives 1 ^ 15838 = 15839, and both
		/// children null gives 1.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 1;
				if (Form != null) hash ^= Form.GetHashCode() * 7919;
				if (Style != null) hash ^= Style.GetHashCode() * 7907;
				return hash;
			}
		}

		/// <summary>
		/// Same shape as GetHashCode but with different primes, so the two values generally differ
		/// for the same object. Both children null still gives 1.
		/// </summary>
		public int GetDataHashCode()
		{
			unchecked
			{
				int hash = 1;
				if (Form != null) hash ^= Form.GetHashCode() * 7901;
				if (Style != null) hash ^= Style.GetHashCode() * 7883;
				return hash;
			}
		}

		/// <summary>
		/// Equal when Form and Style are equal; the operators below follow the same rule.
		/// </summary>
		public override bool Equals(object obj) { return obj is FormStyle other && GetType() == other.GetType() && Equals(Form, other.Form) && Equals(Style, other.Style); }
		/// <summary>
		/// Null-aware helper used by Equals and by the operators. Two nulls are equal, a single
		/// null is not, and otherwise the left object's Equals decides. Inside this class,
		/// two-argument Equals calls resolve to this method.
		/// </summary>
		public static bool Equals(object obj1, object obj2)
		{
			if (obj1 == null && obj2 == null) return true;
			if (obj1 == null || obj2 == null) return false;
			return obj1.Equals(obj2);
		}
		/// <summary>
		/// Both operators route through the static helper. Its null tests compare as object, so
		/// testing a FormStyle against null does not recurse into these operators.
		/// </summary>
		public static bool operator ==(FormStyle obj1, FormStyle obj2) { return Equals(obj1, obj2); }
		public static bool operator !=(FormStyle obj1, FormStyle obj2) { return !Equals(obj1, obj2); }

		/// <summary>
		/// A right side that is not a FormStyle is reported through DiffUtil.ReportRightNull and
		/// gives false. The non-short-circuit &amp; makes both Form and Style compare and report,
		/// even when Form already differs.
		/// </summary>
		public override bool Diff(IModelElement element, IErrorReporter errorReporter)
		{
			var right = element as FormStyle;
			if (right == null) { DiffUtil.ReportRightNull(this, errorReporter); return false; }

			return
				DiffUtil.Diff(this, "Form", Form, right.Form, errorReporter) & 
				DiffUtil.Diff(this, "Style", Style, right.Style, errorReporter) ;

		}
		#endregion //Hash Equality Diff

		#region Essential Serialization

		/// <summary>
		/// Appends one record for each visited element, in Visit order, all at the same indent
		/// level. Nesting is carried by the child references inside each record, not by
		/// indentation.
		/// </summary>
		public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
		{
			Visit((modelElement) => { modelElement.EssentialSerializeElement(sb, indentLevel); });
			return sb;
		}

		/// <summary>
		/// Writes a header holding this element's serial id, then its fields one level deeper. The
		/// post-increment leaves ind at the caller's level while the fields use the next one. At
		/// level 0 the header and braces get no tab and each field line gets one. Form and Style
		/// are written as references, not inline, and DeserializeModelItems and the resolvers
		/// depend on that.
		/// </summary>
		public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
		{
			if (sb == null) throw new ArgumentNullException("sb");
			string ind = new string('\t', indentLevel++);
			sb.AppendFormat("{0}{1} {2}\n", ind, "FormStyle", SerializationUtil.GetUniqueSerialId(this));
			sb.AppendFormat("{0}{1}\n", ind, "{");
			SerializationUtil.EssentialSerialize("Id", Id.ToString(), sb, indentLevel);
			SerializationUtil.EssentialSerializeRef("Form", Form, sb, indentLevel);
			SerializationUtil.EssentialSerializeRef("Style", Style, sb, indentLevel);
			sb.AppendFormat("{0}{1}\n", ind, "}");
			return sb;
		}

		/// <summary>
		/// Builds the full model text from a new builder. The overload that takes an indent shifts
		/// every record by that many tabs.
		/// </summary>
		public string EssentialSerialize()
		{
			return EssentialSerialize(new StringBuilder(), 0).ToString();
		}

		public string EssentialSerialize(int indentLevel)
		{
			return EssentialSerialize(new StringBuilder(), indentLevel).ToString();
		}

		/// <summary>
		/// Writes UTF-8 text, and Encoding.UTF8 makes the writer put a byte order mark first.
		/// Disposing the StreamWriter also closes the stream passed in, so the caller cannot write
		/// to it afterwards.
		/// </summary>
		public void EssentialSerialize(Stream st)
		{
			using (var sr = new StreamWriter(st, Encoding.UTF8))
			{
				sr.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
			}
		}

		/// <summary>
		/// File.Create truncates an existing file before the text is written.
		/// </summary>
		public void EssentialSerialize(string fileName)
		{
			using (var fs = File.Create(fileName))
			{
				EssentialSerialize(fs);
			}
		}

		/// <summary>
		/// The text passes through the stream returned by SerializationUtil.Gzip before it reaches
		/// the file. The inner stream is disposed before the file stream.
		/// </summary>
		public void EssentialGzipSerialize(string fileName)
		{
			using (var fs = File.Create(fileName))
			{
				using (var st = SerializationUtil.Gzip(fs))
				{
					EssentialSerialize(st);
				}
			}
		}

		/// <summary>
		/// The gzip stream is disposed before ms.ToArray is called, so every compressed byte has
		/// been written when the encoding happens. MemoryStream.ToArray still works if disposing
		/// the gzip stream also closed ms.
		/// </summary>
		public void EssentialGzipBase64Serialize(string filename)
		{
			using (var ms = new MemoryStream())
			{
				using (var st = SerializationUtil.Gzip(ms))
				{
					EssentialSerialize(st);
				}

				File.WriteAllText(filename, System.Convert.ToBase64String(ms.ToArray()));
			}
		}

		/// <summary>
		/// Instance hook that forwards to the static parser. The instance it is called on is
		/// neither used nor changed.
		/// </summary>
		public override IModelElement EssentialDeserializeFromString(string data) { return EssentialDeserializeString(data); }

		/// <summary>
		/// First pass: DeserializeModelItems creates every element with its scalar fields only.
		/// Second pass: the resolver wires references starting at the chosen FormStyle record.
		/// First throws InvalidOperationException when the text holds no FormStyle record, and
		/// DeserializeFile turns that into a report when it is given a reporter.
		/// </summary>
		public static FormStyle EssentialDeserializeString(string payload)
		{
			var items = DeserializeModelItems(payload);
			// The root is the first record written.
			var mainItem = items.Values.Where(it => it.Element is FormStyle).First();
			return ResolveEssentialReferencesForFormStyle(mainItem.SerializationId, items);
		}

		/// <summary>
		/// A link is filled only when the record has that property and the field is still empty.
		/// The field is set before recursing over the ids from GetRefs, so reaching the same node a
		/// second time skips the work. An id missing from the map makes the indexer throw
		/// KeyNotFoundException.
		/// </summary>
		internal static FormStyle ResolveEssentialReferencesForFormStyle(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (FormStyle)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("Form") && element.Form == null)
			{
				element.Form = (ObraRen.QL.Form)SerializationUtil.ResolveReference((string)properties["Form"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Form"])) { ResolveEssentialReferencesForForm(refid, dic); }
			}
			if (properties.ContainsKey("Style") && element.Style == null)
			{
				element.Style = (Style)SerializationUtil.ResolveReference((string)properties["Style"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Style"])) { ResolveEssentialReferencesForStyle(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// The definitions list is appended to only while it is still empty, so a Style reached
		/// twice does not receive its definitions twice.
		/// </summary>
		internal static ObraRen.QLS.Style ResolveEssentialReferencesForStyle(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (Style)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("StyleDefinitions") && element.StyleDefinitions.Count == 0)
			{
				element.StyleDefinitions.AddRange(SerializationUtil.ResolveReferenceList((string)properties["StyleDefinitions"], dic).Cast<StyleDef>().ToList());
				foreach(var refid in SerializationUtil.GetRefs((string)properties["StyleDefinitions"])) { ResolveEssentialReferencesForStyleDef(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Chooses the resolver by runtime type. A plain StyleDef, or any type with no case here,
		/// has no links to fill and is returned as it is.
		/// </summary>
		internal static StyleDef ResolveEssentialReferencesForStyleDef(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (StyleDef)dic[serializationId].Element;
			if (element is QuestionStyle) return ResolveEssentialReferencesForQuestionStyle(serializationId, dic);
			if (element is SectionStyle) return ResolveEssentialReferencesForSectionStyle(serializationId, dic);
			return element;
		}

		/// <summary>
		/// Resolves the list of style properties, then resolves each property's Value expression
		/// through its own resolver.
		/// </summary>
		internal static QuestionStyle ResolveEssentialReferencesForQuestionStyle(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (QuestionStyle)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("StyleProperties") && element.StyleProperties.Count == 0)
			{
				element.StyleProperties.AddRange(SerializationUtil.ResolveReferenceList((string)properties["StyleProperties"], dic).Cast<StyleProperty>().ToList());
				foreach(var refid in SerializationUtil.GetRefs((string)properties["StyleProperties"])) { ResolveEssentialReferencesForStyleProperty(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Section styles hold further StyleDefs, so this recurses back through the StyleDef
		/// dispatcher to reach sections within sections.
		/// </summary>
		internal static SectionStyle ResolveEssentialReferencesForSectionStyle(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (SectionStyle)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("StyleDefinitions") && element.StyleDefinitions.Count == 0)
			{
				element.StyleDefinitions.AddRange(SerializationUtil.ResolveReferenceList((string)properties["StyleDefinitions"], dic).Cast<StyleDef>().ToList());
				foreach(var refid in SerializationUtil.GetRefs((string)properties["StyleDefinitions"])) { ResolveEssentialReferencesForStyleDef(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Value holds an expression tree and is resolved through the Expression dispatcher.
		/// </summary>
		internal static StyleProperty ResolveEssentialReferencesForStyleProperty(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (StyleProperty)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("Value") && element.Value == null)
			{
				element.Value = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Value"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Value"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Picks the resolver by the first type test that matches, in the order written. Types with
		/// no case, including a plain Expression, are returned unchanged.
		/// </summary>
		internal static ObraRen.QExp.Expression ResolveEssentialReferencesForExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (ObraRen.QExp.Expression)dic[serializationId].Element;
			if (element is BinaryExpression) return ResolveEssentialReferencesForBinaryExpression(serializationId, dic);
			if (element is UnaryExpression) return ResolveEssentialReferencesForUnaryExpression(serializationId, dic);
			if (element is ParentesisExpression) return ResolveEssentialReferencesForParentesisExpression(serializationId, dic);
			if (element is TermExpression) return ResolveEssentialReferencesForTermExpression(serializationId, dic);
			if (element is LiteralExpression) return ResolveEssentialReferencesForLiteralExpression(serializationId, dic);
			if (element is NumericExpression) return ResolveEssentialReferencesForNumericExpression(serializationId, dic);
			if (element is BooleanLiteralExpression) return ResolveEssentialReferencesForBooleanLiteralExpression(serializationId, dic);
			if (element is TernaryExpression) return ResolveEssentialReferencesForTernaryExpression(serializationId, dic);
			return element;
		}

		/// <summary>
		/// Left is resolved fully, including its whole subtree, before Right is started.
		/// </summary>
		internal static BinaryExpression ResolveEssentialReferencesForBinaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (BinaryExpression)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("Left") && element.Left == null)
			{
				element.Left = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Left"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Left"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			if (properties.ContainsKey("Right") && element.Right == null)
			{
				element.Right = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Right"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Right"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Unary and parenthesis nodes each hold one child in InnerExpression, which is resolved in
		/// the same way.
		/// </summary>
		internal static UnaryExpression ResolveEssentialReferencesForUnaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (UnaryExpression)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("InnerExpression") && element.InnerExpression == null)
			{
				element.InnerExpression = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["InnerExpression"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["InnerExpression"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			return element;
		}

		internal static ParentesisExpression ResolveEssentialReferencesForParentesisExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (ParentesisExpression)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("InnerExpression") && element.InnerExpression == null)
			{
				element.InnerExpression = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["InnerExpression"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["InnerExpression"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Term, literal, numeric and boolean nodes carry only scalar fields, which
		/// DeserializeModelItem has already set. Their resolvers just return the cast element.
		/// </summary>
		internal static TermExpression ResolveEssentialReferencesForTermExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			return (TermExpression)dic[serializationId].Element;
		}

		internal static LiteralExpression ResolveEssentialReferencesForLiteralExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			return (LiteralExpression)dic[serializationId].Element;
		}

		internal static NumericExpression ResolveEssentialReferencesForNumericExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			return (NumericExpression)dic[serializationId].Element;
		}

		internal static BooleanLiteralExpression ResolveEssentialReferencesForBooleanLiteralExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			return (BooleanLiteralExpression)dic[serializationId].Element;
		}

		/// <summary>
		/// Resolves Condition, then PositiveExpression, then NegativeExpression, each together with
		/// its subtree.
		/// </summary>
		internal static TernaryExpression ResolveEssentialReferencesForTernaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (TernaryExpression)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("Condition") && element.Condition == null)
			{
				element.Condition = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Condition"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Condition"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			if (properties.ContainsKey("PositiveExpression") && element.PositiveExpression == null)
			{
				element.PositiveExpression = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["PositiveExpression"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["PositiveExpression"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			if (properties.ContainsKey("NegativeExpression") && element.NegativeExpression == null)
			{
				element.NegativeExpression = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["NegativeExpression"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["NegativeExpression"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// The Form comes from the QL model, so its blocks are resolved here as well. The list is
		/// filled only while it is empty.
		/// </summary>
		internal static ObraRen.QL.Form ResolveEssentialReferencesForForm(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (ObraRen.QL.Form)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("Blocks") && element.Blocks.Count == 0)
			{
				element.Blocks.AddRange(SerializationUtil.ResolveReferenceList((string)properties["Blocks"], dic).Cast<ObraRen.QL.Block>().ToList());
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Blocks"])) { ResolveEssentialReferencesForBlock(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Sends questions and clause blocks to their own resolvers. Any other Block is returned
		/// unchanged.
		/// </summary>
		internal static ObraRen.QL.Block ResolveEssentialReferencesForBlock(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (ObraRen.QL.Block)dic[serializationId].Element;
			if (element is Question) return ResolveEssentialReferencesForQuestion(serializationId, dic);
			if (element is ClauseBlock) return ResolveEssentialReferencesForClauseBlock(serializationId, dic);
			return element;
		}

		/// <summary>
		/// Calculation is the only link. The other question fields were set during the scalar pass.
		/// </summary>
		internal static ObraRen.QL.Question ResolveEssentialReferencesForQuestion(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (ObraRen.QL.Question)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("Calculation") && element.Calculation == null)
			{
				element.Calculation = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Calculation"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Calculation"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Condition is resolved first, then the nested blocks. Those may be further clause blocks,
		/// reached again through the Block dispatcher.
		/// </summary>
		internal static ObraRen.QL.ClauseBlock ResolveEssentialReferencesForClauseBlock(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
		{
			var element = (ObraRen.QL.ClauseBlock)dic[serializationId].Element;
			var properties = dic[serializationId].Properties;
			if (properties.ContainsKey("Condition") && element.Condition == null)
			{
				element.Condition = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Condition"], dic);
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Condition"])) { ResolveEssentialReferencesForExpression(refid, dic); }
			}
			if (properties.ContainsKey("Blocks") && element.Blocks.Count == 0)
			{
				element.Blocks.AddRange(SerializationUtil.ResolveReferenceList((string)properties["Blocks"], dic).Cast<ObraRen.QL.Block>().ToList());
				foreach(var refid in SerializationUtil.GetRefs((string)properties["Blocks"])) { ResolveEssentialReferencesForBlock(refid, dic); }
			}
			return element;
		}

		/// <summary>
		/// Reads the whole stream as UTF-8 and parses it. Disposing the reader also closes the
		/// stream the caller passed in.
		/// </summary>
		public static FormStyle EssentialDeserialize(Stream st)
		{
			using (var sr = new StreamReader(st, Encoding.UTF8))
			{
				return new FormStyle().EssentialDeserializeFromString(sr.ReadToEnd()) as FormStyle;
			}
		}

		public static FormStyle EssentialDeserialize(string fileName)
		{
			using (var fs = File.OpenRead(fileName))
			{
				return EssentialDeserialize(fs);
			}
		}

		/// <summary>
		/// Decompresses through SerializationUtil.UnGzip before parsing. Both streams are closed on
		/// return.
		/// </summary>
		public static FormStyle EssentialGzipDeserialize(string fileName)
		{
			using (var fs = File.OpenRead(fileName))
			{
				using (var st = SerializationUtil.UnGzip(fs))
				{
					return EssentialDeserialize(st);
				}
			}
		}

		/// <summary>
		/// Expects a file holding base64 text of gzipped essential text, the form that
		/// EssentialGzipBase64Serialize writes.
		/// </summary>
		public static FormStyle EssentialGzipBase64Deserialize(string fileName)
		{
			return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(File.ReadAllText(fileName)));
		}

		/// <summary>
		/// First pass over the text. Every record the tokenizer yields is parsed and given a new
		/// element built from its scalar fields.
		/// </summary>
		internal static IDictionary<string, DeserializationNodeHelper> DeserializeModelItems(string payload)
		{
			var entityMap = new Dictionary<string, DeserializationNodeHelper>();
			DeserializationNodeHelper helper;
			foreach (var item in SerializationUtil.EssentialTokenizer(payload))
			{
				helper = SerializationUtil.ParseEssentialObject(item);
				helper.Element = DeserializeModelItem(helper.TypeInfo, helper.Properties);
				// When two records share a serial id, only the first is kept, although each one is
				// still built. A record with an unknown type name is stored with a null Element.
				if (!entityMap.ContainsKey(helper.SerializationId))
					entityMap.Add(helper.SerializationId, helper);
			}

			return entityMap;
		}

		/// <summary>
		/// Maps a record's type name to a new instance and copies its scalar fields only, leaving
		/// links to the resolvers. Absent keys leave the defaults in place. An Id that is not a
		/// valid Guid makes Guid.Parse throw FormatException, and an unknown type name returns
		/// null.
		/// </summary>
		internal static IModelElement DeserializeModelItem(string typeName, IDictionary<string, object> dic)
		{
			switch (typeName)
			{
				case "FormStyle":
					{
						var retval = new FormStyle();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						return retval;
					}
				case "Style":
					{
						var retval = new Style();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Name")) retval.Name = Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
						// Label keeps an explicit null as null. Fields converted without this
						// check, such as Name, turn a null value into an empty string, because
						// Convert.ToString returns that for null.
						if (dic.ContainsKey("Label")) retval.Label = dic["Label"] != null ? Convert.ToString(dic["Label"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "StyleDef":
					{
						var retval = new StyleDef();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Name")) retval.Name = Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
						return retval;
					}
				case "QuestionStyle":
					{
						var retval = new QuestionStyle();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Name")) retval.Name = Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
						return retval;
					}
				case "SectionStyle":
					{
						var retval = new SectionStyle();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Label")) retval.Label = dic["Label"] != null ? Convert.ToString(dic["Label"], CultureInfo.InvariantCulture) : null;
						if (dic.ContainsKey("Name")) retval.Name = Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
						return retval;
					}
				case "StyleProperty":
					{
						var retval = new StyleProperty();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Key")) retval.Key = Convert.ToString(dic["Key"], CultureInfo.InvariantCulture);
						return retval;
					}
				case "Expression":
					{
						var retval = new ObraRen.QExp.Expression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "BinaryExpression":
					{
						var retval = new BinaryExpression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Operator")) retval.Operator = Convert.ToString(dic["Operator"], CultureInfo.InvariantCulture);
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "UnaryExpression":
					{
						var retval = new UnaryExpression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Operator")) retval.Operator = Convert.ToString(dic["Operator"], CultureInfo.InvariantCulture);
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "ParentesisExpression":
					{
						var retval = new ParentesisExpression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "TermExpression":
					{
						var retval = new TermExpression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Identifier")) retval.Identifier = Convert.ToString(dic["Identifier"], CultureInfo.InvariantCulture);
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "LiteralExpression":
					{
						var retval = new LiteralExpression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Literal")) retval.Literal = Convert.ToString(dic["Literal"], CultureInfo.InvariantCulture);
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "NumericExpression":
					{
						var retval = new NumericExpression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("StringValue")) retval.StringValue = Convert.ToString(dic["StringValue"], CultureInfo.InvariantCulture);
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "BooleanLiteralExpression":
					{
						var retval = new BooleanLiteralExpression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("StringValue")) retval.StringValue = Convert.ToString(dic["StringValue"], CultureInfo.InvariantCulture);
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "TernaryExpression":
					{
						var retval = new TernaryExpression();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Type")) retval.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
						return retval;
					}
				case "Form":
					{
						var retval = new ObraRen.QL.Form();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Name")) retval.Name = Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
						return retval;
					}
				case "Block":
					{
						var retval = new ObraRen.QL.Block();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Name")) retval.Name = Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
						return retval;
					}
				case "Question":
					{
						var retval = new ObraRen.QL.Question();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Label")) retval.Label = Convert.ToString(dic["Label"], CultureInfo.InvariantCulture);
						// Question Type is converted without the null check used for expression
						// Type, so a null value here becomes an empty string.
						if (dic.ContainsKey("Type")) retval.Type = Convert.ToString(dic["Type"], CultureInfo.InvariantCulture);
						if (dic.ContainsKey("Name")) retval.Name = Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
						return retval;
					}
				case "ClauseBlock":
					{
						var retval = new ObraRen.QL.ClauseBlock();
						if (dic.ContainsKey("Id")) retval.Id = Guid.Parse(Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
						if (dic.ContainsKey("Name")) retval.Name = Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
						return retval;
					}
				default : return null;
			}
		}
		#endregion //Essential Serialization

		#region Event Handling

		/// <summary>
		/// Raises any change inside a child as a change of Form or Style. The child's own property
		/// name is not passed on.
		/// </summary>
		private void FormOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) { OnPropertyChanged("Form"); }
		private void StyleOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) { OnPropertyChanged("Style"); }
		#endregion //Event Handling
	}
}
