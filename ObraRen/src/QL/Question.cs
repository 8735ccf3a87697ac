/*
 * Models one questionnaire question (a label, a type name, a name and an optional calculation
 * expression) as a model element that raises change notices and can validate, merge, compare, hash
 * and serialize itself. Setters raise PropertyChanged only when the value really changes, and the
 * Calculation setter moves its event subscription so that edits inside the expression also show up
 * as a Calculation change. Visit and BuildElementIndexes handle the question first and then its
 * calculation, and the Essential text form uses Visit to write each element in that subtree.
 * DeserializeFile and SerializeFile take a format, either given or resolved from the file name,
 * and pass the work to the per-format helpers.
 */
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using ObraRen.QExp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using YamlDotNet.RepresentationModel;


namespace ObraRen.QL {
  [Serializable]
  [DebuggerDisplay("{DebuggerDisplay,nq}")]
  [DataContract]
    public class Question: Block, IHasGlobalId {
        private Guid _id;
        private string _Label;
        private string _Type;
        /// <summary>
        /// While this is non-null, this instance is subscribed to its PropertyChanged event; only
        /// the Calculation setter may replace it, or the subscription gets out of step.
        /// </summary>
        private Expression _Calculation;

    /// <summary>
    /// All fields start null and Id starts as Guid.Empty, so a new question fails ValidateElement
    /// until Label, Type and Name are set.
    /// </summary>
    public Question() {
    }

    /// <summary>
    /// YamlIgnore leaves Id out of YAML output, so a YAML round trip returns Guid.Empty here, while
    /// the DataContract formats keep it as the first member.
    /// </summary>
    [DataMember(Order = 1)]
    [YamlIgnore]
    public override Guid Id {
      get { return _id; }

      set {
        // Returning early on equal values keeps PropertyChanged quiet for no-op assignments, such
        // as binding code writing back the same Guid.
        if (object.Equals(_id, value)) return;
        _id = value;
        OnPropertyChanged("Id");
      }
    }

    [DataMember(Order = 2)]
    public string Label {
      get { return _Label; }

      set {
        if (object.Equals(_Label, value)) return;
        _Label = value;
        OnPropertyChanged("Label");
      }
    }

    [DataMember(Order = 3)]
    public string Type {
      get { return _Type; }

      set {
        if (object.Equals(_Type, value)) return;
        _Type = value;
        OnPropertyChanged("Type");
      }
    }

    [DataMember(Order = 4)]
    public Expression Calculation {
      get { return _Calculation; }

      set {
        // object.Equals ends in the value's own Equals, so an equal but distinct Expression is
        // ignored here and the old instance keeps its subscription.
        if (object.Equals(_Calculation, value)) return;

        // The handler is removed from the outgoing expression before replacing it, so later edits
        // to that detached expression no longer raise Calculation changes on this question.
        if (_Calculation != null) {
          _Calculation.PropertyChanged -= CalculationOnPropertyChanged;
        }
        _Calculation = value;
        if (_Calculation != null) {
          _Calculation.PropertyChanged += CalculationOnPropertyChanged;
        }

        // Raised after the subscription is moved, so listeners that read Calculation see the new
        // expression already wired up.
        OnPropertyChanged("Calculation");
      }
    }

    /// <summary>
    /// External view tool access field for the model designer debugging.
    /// </summary>
    
    private string DebuggerDisplay {
      get {
        // The nq flag in DebuggerDisplay drops the quotes, so the debugger shows Question:
        // followed by the ToString text.
        return string.Format("Question: {0}", ToString());
      }
    }

    /// <summary>
    /// Visit a model item (first argument of the action) and its connected subordinated model items if any from this model item
    /// </summary>
    /// <param name="action">Delegate to execute for ModelItem and its connected children</param>
    public override void Visit(Action<IModelElement> action) {
      // Checked before anything runs, so a null action fails at once rather than partway through
      // the walk.
      if (action == null) {
        throw new ArgumentNullException("action");
      }
      // Pre-order walk: this question is passed to the action before any element of its
      // calculation. EssentialSerialize depends on that order to write the question block first.
      action(this);
      if (Calculation != null) {
        Calculation.Visit(action);
      }
    }

    public QuestionType QuestionType {
      get {
        QuestionType result;
        // The match ignores case, so a Type of "Boolean" or "boolean" gives the same enum value; a
        // null or unknown Type makes TryParse fail and falls through to None.
        if (Enum.TryParse(Type, true, out result)) return result;
        return QuestionType.None;
      }
    }

    public bool IsValidType {
      get {
        // None doubles as the marker for an unparsed type, so any Type string that names no
        // QuestionType member counts as invalid.
        return QuestionType != QuestionType.None;
      }
    }

    public bool IsCalculated {
      get {
        return Calculation != null;
      }
    }

    #region IHas* interface implementations

    /// <summary>
    /// Local and global ids are both the Name, so Name must be unique among questions for global
    /// lookups to tell them apart.
    /// </summary>
    public override string GetLocalId() {
    return this.Name;
  }

  /// <summary>
  /// Global Id represented by this item
  /// </summary>
	/// <returns>A string that represent a unique global id for this instance</returns>
  public string GetGlobalId() {
    return this.Name;
  }

    #endregion IHas* interface implementations

    #region Validation

    public override void ValidateElement(IErrorReporter errorReporter) {
      if (errorReporter == null) {
        throw new ArgumentNullException("errorReporter");
      }

      // The id is the Name, so when Name is empty the messages below carry an empty id as well.
      var id = GetGlobalId();
      // Each check reports independently and none returns early, so a question missing all three
      // values yields three errors in one pass.
      if (String.IsNullOrEmpty(Label)) {
        errorReporter.ReportError(ErrorType.Error, String.Format(
          CultureInfo.InvariantCulture,
          "Label is mandatory in Question: {0} but has no value.", id), this, id);
      }
      if (String.IsNullOrEmpty(Type)) {
        errorReporter.ReportError(ErrorType.Error, String.Format(
          CultureInfo.InvariantCulture,
          "Type is mandatory in Question: {0} but has no value.", id), this, id);
      }
      if (String.IsNullOrEmpty(Name)) {
        errorReporter.ReportError(ErrorType.Error, String.Format(
          CultureInfo.InvariantCulture,
          "Name is mandatory in Question: {0} but has no value.", id), this, id);
      }
    }

    #endregion Validation

    #region IndexElements
    
    /// <summary>
    /// Calculate indexes values for this instance
    /// </summary>
    /// <param name="model">Model where the item is located</param>
    /// <param name="parent">Parent modelItem</param>
    public override void BuildElementIndexes(IModel model, IModelElement parent) {
      // Sets this element's back-references first, then passes itself as the parent so the
      // calculation tree is indexed under this question.
      Model = model;
      ContainerModelElement = parent;
      if (Calculation != null) {
        Calculation.BuildElementIndexes(model, this);
      }
    }

    #endregion Helper

    #region Merge

    public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter) {
      if (errorReporter == null) {
        throw new ArgumentNullException("errorReporter");
      }
      // A right item that is not a Question is ignored silently, with no error reported.
      var item = rightItem as Question;
      if (item == null) return;
      // Each field is overwritten from the right item through its setter, so change notices fire
      // per field and the Calculation assignment moves the event subscription to the merged
      // expression.
      Label = MergeUtils.Merge(Label, item.Label, EMergeStrategy.Overwrite);
      Type = MergeUtils.Merge(Type, item.Type, EMergeStrategy.Overwrite);
      Calculation = MergeUtils.Merge(Calculation, item.Calculation, EMergeStrategy.Overwrite);
      Name = MergeUtils.Merge(Name, item.Name, EMergeStrategy.Overwrite);
    }

    #endregion Merge

#region Static Deserialization

    public static Question DeserializeFile(
      string fileName, 
      ESerializationFormat serializationFormat, 
      IErrorReporter errorReporter) {
      try {
        // Auto is resolved from the file name first; if the result is still Auto, or is a value
        // with no case below, the text falls through to the Essential reader.
        if (serializationFormat == ESerializationFormat.Auto) {
          serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
        }
        switch (serializationFormat) {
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
          case ESerializationFormat.Auto:
          case ESerializationFormat.Essential:
            return EssentialDeserialize(fileName);
          default:
            return EssentialDeserialize(fileName);
        }
      }
      catch (Exception ex) {
        // With a reporter the failure becomes a Fatal report and the caller gets null, so callers
        // that pass a reporter must check for null.
        if (errorReporter != null) {
          errorReporter.ReportError(ErrorType.Fatal, ex.Message, null, null);
          return null;
        }
        // A bare throw rethrows with the original stack trace when no reporter is given.
        throw;
      }
    }

#endregion

    #region Serialization
 
    public void SerializeFile(
      string fileName, 
      ESerializationFormat serializationFormat, 
      IErrorReporter errorReporter) {
      try {
        // Same resolution as DeserializeFile, so a file written with Auto is read back with Auto
        // under the same name-based rule.
        if (serializationFormat == ESerializationFormat.Auto) {
          serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
        }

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
        // Unlike DeserializeFile there is no return value, so with a reporter a failed write is
        // visible only through the report.
        if (errorReporter != null) {
          errorReporter.ReportError(ErrorType.Fatal, ex.Message, null, null);
        } else {
          throw;
        }
      }
    }

    #endregion Serialization

#region Deserialization

    #region Xml

    public static Question XmlDeserialize(Stream st) {
      return XmlDeserialize<Question>(st);
    }

    public static Question XmlDeserialize(string fileName) {
      return XmlDeserialize<Question>(fileName);
    }

    /// <summary>
    /// Create an instance by deserializing a gzip file
    /// </summary>
    /// <param name="fileName">File to deserialize</param>
    /// <returns>An instance</returns>
    public static Question XmlGzipDeserialize(string fileName) {
      // Nested usings dispose the unzipping stream before the file stream, closing both even if
      // XML parsing throws.
      using (var fs = File.OpenRead(fileName)) {
        using (Stream stream = SerializationUtil.UnGzip(fs)) {
          return XmlDeserialize(stream);
        }
      }
    }

    #endregion Xml

    #region Binary

    /// <summary>
    /// Serialize an instance into a stream using binary format
    /// </summary>
    /// <param name="st">Stream to serialize into</param>
    public void BinarySerialize(Stream st) {
      BinarySerialize<Question>(st);
    }

    /// <summary>
    /// Create an instance by deserializing the stream as binary format
    /// </summary>
    /// <param name="st">Stream to deserialize</param>
    /// <returns>A model instance</returns>
    public static Question BinaryDeserialize(Stream st) {
      return BinaryDeserialize<Question>(st);
    }

    /// <summary>
    /// Serialize an instance into a file using binary format
    /// </summary>
    /// <param name="fileName">Full path for the file to serialize</param>
    public void BinarySerialize(string fileName) {
      BinarySerialize<Question>(fileName);
    }

    /// <summary>
    /// Create an instance by deserializing the file pointed by fileName as binary format
    /// </summary>
    /// <param name="fileName">Full path for the file to deserialize. The file must exists</param>
    /// <returns>A model instance</returns>
    public static Question BinaryDeserialize(string fileName) {
      return BinaryDeserialize<Question>(fileName);
    }

    #endregion Binary

    #region Yaml

    /// <summary>
    /// Create an instance by deserializing the payload containing the instance serialized as yaml
    /// </summary>
    /// <param name="payload">Serialized string</param>
    /// <returns>A model instance</returns>
    public static Question YamlDeserializeFromString(string payload) {
      return YamlDeserializeFromString<Question>(payload);
    }

    public static Question YamlDeserialize(string fileName) {
      // Reads the whole file into memory as one string before parsing.
      return YamlDeserializeFromString<Question>(File.ReadAllText(fileName));
    }

    #endregion Yaml

    #region Json

    /// <summary>
    /// Create an instance by deserializing the payload containing the instance serialized as json
    /// </summary>
    /// <param name="payload">Serialized string</param>
    /// <returns>A model instance</returns>
    public static Question JsonDeserializeFromString(string payload) {
      return YamlDeserializeFromString<Question>(payload);
    }

    public static Question JsonDeserialize(string fileName) {
      // Reads the whole file and hands the text to JsonDeserializeFromString, so both paths go
      // through the same parser.
      return JsonDeserializeFromString(File.ReadAllText(fileName));
    }

    public void JsonSerialize(string fileName) {
      // File.WriteAllText creates or replaces the file with the text from the parameterless
      // JsonSerialize overload.
      File.WriteAllText(fileName, JsonSerialize());
    }

    #endregion Json

    #endregion Deserialization

    #region HashCode

    public override int GetHashCode() {
      // Hashes the same four values that Equals compares (Label, Type, Calculation, Name) and
      // leaves out Id, so equal questions always hash alike. Multiplication binds tighter than
      // XOR, so each term is value times prime, XORed in; a null Label adds 7907 * 7919 instead of
      // a string hash, and overflow wraps in the default unchecked context.
      int result = 1;
      
      result = result ^ (Label != null ? Label.GetHashCode() : 7907) * 7919;
      result = result ^ (Type != null ? Type.GetHashCode() : 7883) * 7901; 
      // A null calculation adds no term, unlike the null string fields, which each add a fixed
      // constant.
      if (Calculation != null) {
        result = result ^ Calculation.GetHashCode() * 7879;
      }
      result = result ^ (Name != null ? Name.GetHashCode() : 7873) * 7877; 
      return result;
    }

    public int GetDataHashCode() {
      // Same four values as GetHashCode but with a different set of primes, so the two hashes of
      // one question generally differ.
      int result = 1;
      
      result = result ^ (Label != null ? Label.GetHashCode() : 7853) * 7867;
      result = result ^ (Type != null ? Type.GetHashCode() : 7829) * 7841; 
      if (Calculation != null) {
        result = result ^ Calculation.GetHashCode() * 7823;
      }
      result = result ^ (Name != null ? Name.GetHashCode() : 7793) * 7817; 
      return result;
    }

    #endregion HashCode

    #region Equals and Diff

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj) {
      // Requires the exact same runtime type, so a subclass instance never equals a plain Question
      // even with matching fields; Id takes no part in equality.
      return obj is Question other && GetType() == other.GetType() && Label == other.Label && Type == other.Type && Equals(Calculation, other.Calculation) && Name == other.Name;
    }

    public static bool Equals(object obj1, object obj2) {
      // Parameters are typed object, so these == null tests compare references and never call the
      // Question operators, which avoids recursing back into this method.
      if (obj1 == null && obj2 == null) {
        return true;
      }
      if (obj1 == null || obj2 == null) {
        return false;
      }
      return obj1.Equals(obj2);
    }

    public static bool operator ==(Question obj1, Question obj2) {
      // The null-aware static Equals lets q == null and null == null work without throwing.
      return Equals(obj1, obj2);
    }

    public static bool operator !=(Question obj1, Question obj2) {
      return !Equals(obj1, obj2);
    }

    public override bool Diff(IModelElement element, IErrorReporter errorReporter) {
      var item = element as Question;
      if (item == null) {
        DiffUtil.ReportRightNull(this, errorReporter);
        return false;
      }
      // Uses non-short-circuit & so all four fields are compared and every difference is reported,
      // instead of stopping at the first mismatch.
      return DiffUtil.Diff(this, "Label", Label, item.Label, errorReporter) &
      DiffUtil.Diff(this, "Type", Type, item.Type, errorReporter) &
      DiffUtil.Diff(this, "Name", Name, item.Name, errorReporter) &
      DiffUtil.Diff(this, "Calculation", Calculation, item.Calculation, errorReporter);
    }

    #endregion Equals and Diff

    #region Serialization Instance Methods

    #region EssentialSerializaton

    public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel) {
          // Visit calls the action on this question and then on each element of its calculation,
          // so each writes its own block into the same builder at the same indent level.
          Visit(modelElement => modelElement.EssentialSerializeElement(sb, indentLevel));

      return sb;
    }
    
    public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
    {
      if (sb == null) {
        throw new ArgumentNullException("sb");
      }
      // The post-increment indents the header and braces at the caller's level and the fields one
      // tab deeper; with indentLevel 0 the braces get no tab and each field gets one.
      var indent = new string('\t', indentLevel++);
      sb.AppendFormat("{0}{1} {2}\n", indent, "Question", SerializationUtil.GetUniqueSerialId(this));
      sb.AppendFormat("{0}{1}\n", indent, "{");
          SerializationUtil.EssentialSerialize("Id", Id.ToString(), sb, indentLevel);
SerializationUtil.EssentialSerialize("Label", Label, sb, indentLevel);
SerializationUtil.EssentialSerialize("Type", Type, sb, indentLevel);
      // Written as a reference instead of inline, since the expression's own block is appended
      // separately by the Visit walk.
      SerializationUtil.EssentialSerializeRef("Calculation", Calculation, sb, indentLevel);
SerializationUtil.EssentialSerialize("Name", Name, sb, indentLevel);
      sb.AppendFormat("{0}{1}\n", indent, "}");
      return sb;
    }

    public string EssentialSerialize() {
      return EssentialSerialize(new StringBuilder(), 0).ToString();
    }

    public string EssentialSerialize(int indentLevel) {
      return EssentialSerialize(new StringBuilder(), indentLevel).ToString();
    }

    public void EssentialSerialize(Stream st) {
      // Disposing the writer flushes the text and also closes the stream passed in, so callers
      // must not use it afterwards.
      using (var sw = new StreamWriter(st, Encoding.UTF8)) {
        sw.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
      }
    }

    public void EssentialSerialize(string fileName) {
      using (var fileStream = File.Create(fileName)) {
        EssentialSerialize(fileStream);
      }
    }

    /// <summary>
    /// Serialize this instance into the file pointed by fileName using gzip
    /// </summary>
    /// <param name="fileName">Full path for the file to serialize</param>
    public void EssentialGzipSerialize(string fileName) {
      using (var fileStream = File.Create(fileName)) {
        // The gzip stream is disposed inside the file stream's using, so compressed output is
        // written out before the file is closed.
        using (Stream gzipStream = SerializationUtil.Gzip(fileStream)) {
          EssentialSerialize(gzipStream);
        }
      }
    }

    public void EssentialGzipBase64Serialize(string filename) {
      using (var ms = new MemoryStream()) {
        // The inner using ends before ms.ToArray runs, so the wrapping stream has flushed its
        // compressed bytes into ms; MemoryStream.ToArray still works after the stream is closed.
        using (Stream gzipStream = SerializationUtil.Gzip(ms)) {
          EssentialSerialize(gzipStream);
        }
        File.WriteAllText(filename, Convert.ToBase64String(ms.ToArray()));
      }
    }
    #endregion EssentialSerialization
    
    #region EssentialDeserialization

    public override IModelElement EssentialDeserializeFromString(string data) {
      return (EssentialDeserializeString(data));
    }

    public static Question EssentialDeserializeString(string payload) {
      // Parses every element in the payload into a table keyed by serialization id; references
      // between elements are still unresolved at this point.
      var items = Form.DeserializeModelItems(payload);

      // First throws InvalidOperationException when the payload holds no Question; if it holds
      // several, the one that comes first in the table's enumeration is picked.
      DeserializationNodeHelper mainItem = items.Values
        .Where(it => it.Element is Question)
        .First();
        
      // Builds the object graph from the chosen question's id, linking its Calculation reference
      // to the parsed expression elements.
      return Form.ResolveEssentialReferencesForQuestion(mainItem.SerializationId, items);
    }

    public static Question EssentialDeserialize(Stream st) {
      using (var sr = new StreamReader(st, Encoding.UTF8)) {
        // A throwaway instance is used only to reach the instance method; disposing the reader
        // also closes the stream passed in.
        return new Question().EssentialDeserializeFromString(sr.ReadToEnd()) as Question;
      }
    }

    public static Question EssentialDeserialize(string fileName) {
      using (var fileStream = File.OpenRead(fileName)) {
        return EssentialDeserialize(fileStream);
      }
    }

    public static Question EssentialGzipDeserialize(string fileName) {
      using (var fileStream = File.OpenRead(fileName)) {
        using (Stream stream = SerializationUtil.UnGzip(fileStream)) {
          return EssentialDeserialize(stream);
        }
      }
    }

    public static Question EssentialGzipBase64Deserialize(string fileName) {
      // Reverses EssentialGzipBase64Serialize: reads the text file, then decodes the base64 and
      // unzips it to a string before parsing.
      return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(File.ReadAllText(fileName)));
    }


    #endregion EssentialDeserialization

    #endregion Static And Instance Methods

    #region Calculated Fields

    /// <summary>
    /// Any property change inside the expression is re-raised as a change of Calculation, whatever
    /// its property name was.
    /// </summary>
    private void CalculationOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      OnPropertyChanged("Calculation");
    }

    public bool IsBoolean {
      get {
        // Case-insensitive invariant match against the stored string; a null Type gives false here
        // and in the other Is* checks below.
        return "boolean".Equals(Type, StringComparison.InvariantCultureIgnoreCase);
      }
    }

    public bool IsInteger {
      get {
        return "integer".Equals(Type, StringComparison.InvariantCultureIgnoreCase);
      }
    }

    public bool IsString {
      get {
        return "string".Equals(Type, StringComparison.InvariantCultureIgnoreCase);
      }
    }

    public bool IsMoney {
      get {
        return "money".Equals(Type, StringComparison.InvariantCultureIgnoreCase);
      }
    }

    public bool IsDate {
      get {
        return "date".Equals(Type, StringComparison.InvariantCultureIgnoreCase);
      }
    }

    public bool IsDecimal {
      get {
        return "decimal".Equals(Type, StringComparison.InvariantCultureIgnoreCase);
      }
    }

    public override IList<TermExpression> GetDependences() {
      // Questions without a calculation get a new empty list on each call, so callers never
      // receive null.
      if (Calculation != null) return Calculation.Dependences;
      return new List<TermExpression>();
    }


    #endregion Calculated Fields

  }

}
