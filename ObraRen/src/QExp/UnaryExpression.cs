namespace ObraRen.QExp
{
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Linq;
    using Evvidor.Onion;
    using Evvidor.Onion.Validation;
    using System.Runtime.Serialization;
    using System;
    using System.Xml.Serialization;
    using System.Globalization;

    #pragma warning disable 659, 661
    /// <summary>
    /// Unary expression.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    [Serializable]
    public class UnaryExpression : Expression
    {
        private Guid _id;
        private string _Operator;
        private Expression _InnerExpression;

        /// <inheritdoc />
        [YamlDotNet.RepresentationModel.YamlIgnore]
        [DataMember(Order = 1)]
        public override Guid Id {
            get {
                return _id;
            }
            set {
                if(Object.Equals(_id, value))
                {
                    return;
                }
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Operator.
        /// </summary>
        [DataMember(Order = 2)]
        public string Operator
        {
            get
            {
                return _Operator;
            }
            set
            {
                if(Object.Equals(_Operator, value))
                {
                    return;
                }
                _Operator = value;
                OnPropertyChanged(nameof(Operator));
            }
        }
    
        /// <summary>
        /// Inner expression.
        /// </summary>
        [DataMember(Order = 3)]
        public Expression InnerExpression
        {
            get
            {
                return _InnerExpression;
            }
            set
            {
                // Object.Equals dispatches to the overridden Equals, which compares content, so
                // assigning an equal expression is ignored and the old subscription stays.
                if(Object.Equals(_InnerExpression, value))
                {
                    return;
                }
                // Detach from the old inner expression before replacing it, otherwise it would
                // keep raising change notifications on this element after it is no longer
                // referenced.
                if(_InnerExpression != null)
                {
                    _InnerExpression.PropertyChanged -= InnerExpressionOnPropertyChanged;
                }
                _InnerExpression = value;
                if(_InnerExpression != null)
                {
                    // Subscribing lets any change inside the inner expression surface as an
                    // InnerExpression change on this element, so listeners of the outer element
                    // see nested edits.
                    _InnerExpression.PropertyChanged += InnerExpressionOnPropertyChanged;
                }
                OnPropertyChanged(nameof(InnerExpression));
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public UnaryExpression()
        {
        }

        private string DebuggerDisplay {
            get
            {
                // Wraps ToString, which recursively formats the inner expression, so deep trees
                // produce long debugger text.
                return string.Format("UnaryExpression: {0}", ToString());
            }
        }

        /// <inheritdoc />
        public override void Visit(Action<IModelElement> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            action(this);
            // A null inner expression ends the walk here; only this element is passed to the
            // action.
            if(InnerExpression != null)
            {
                    InnerExpression.Visit(action);
            }
        }

        /// <inheritdoc />
        public override string GetLocalId()
        {
            return ToString();
        }

        /// <summary>
        /// Computes a unique id inside the solution for this model element
        /// </summary>
        /// <returns>The global element id.</returns>
        public string GetGlobalId()
        {
            return GetLocalId();
        }

        /// <inheritdoc />
        public override void ValidateElement(IErrorReporter errorReporter)
        {
            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }
            // The global id is the ToString text, so the messages below identify the element by
            // its operator and inner expression text rather than by Id.
            var gid = GetGlobalId();
            if (string.IsNullOrEmpty(Operator))
            {
                errorReporter.ReportError(ErrorType.Error, string.Format(CultureInfo.InvariantCulture, "Operator is mandatory in UnaryExpression: {0} but has no value.", gid), this, gid);
            }
            if (InnerExpression == null)
            {
                errorReporter.ReportError(ErrorType.Error, string.Format(CultureInfo.InvariantCulture, "InnerExpression is mandatory in UnaryExpression: {0} but has no value.", gid), this, gid);
            }
        }

        /// <inheritdoc />
        public override void BuildElementIndexes(IModel model, IModelElement parent)
        {
            Model = model;
            ContainerModelElement = parent;
            // The inner expression is indexed with this element as its container, so its
            // ContainerModelElement points back here.
            if (InnerExpression != null)
            {
                    InnerExpression.BuildElementIndexes(model, this);
            }
        }

        /// <inheritdoc />
        public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
        {
            if (errorReporter == null)
            {
                throw new ArgumentNullException("errorReporter");
            }
            // A right item of another type is silently ignored, even though errorReporter was
            // required above.
            var it = rightItem as UnaryExpression;
            if (it == null)
            {
                return;
            }
            // TakeMine keeps this element's values, so a merge can only change
            // properties that are missing here, depending on MergeUtils.
            Operator = MergeUtils.Merge(Operator, it.Operator, EMergeStrategy.TakeMine);
            InnerExpression = MergeUtils.Merge(InnerExpression, it.InnerExpression, EMergeStrategy.TakeMine);
            Type = MergeUtils.Merge(Type, it.Type, EMergeStrategy.TakeMine);
        }

        /// <summary>
        /// Utility method to deserialize file according to <paramref name="serializationFormat"/>.
        /// </summary>
        /// <param name="fileName">Filename from which to deserialize the instance.</param>
        /// <param name="serializationFormat">Format of serialisation. By default Essential Serialization format is used.</param>
        /// <param name="errorReporter">If specified then error will be reported to this object instead of throwing exceptions. Method can then return null.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
        {
            UnaryExpression result;
            try
            {
                // The extension is resolved before the switch so the Auto case
                // below is reached only if resolution returns that same value.
                if (serializationFormat == ESerializationFormat.Auto)
                {
                    serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
                }
                switch (serializationFormat)
                {
                    case ESerializationFormat.Xml:
                        result = XmlDeserialize(fileName);
                        break;
                    case ESerializationFormat.Json:
                        result = JsonDeserialize(fileName);
                        break;
                    case ESerializationFormat.Yaml:
                        result = YamlDeserialize(fileName);
                        break;
                    case ESerializationFormat.Binary:
                        result = BinaryDeserialize(fileName);
                        break;
                    case ESerializationFormat.XmlGzip:
                        result = XmlGzipDeserialize(fileName);
                        break;
                    case ESerializationFormat.EssentialGzip:
                        result = EssentialGzipDeserialize(fileName);
                        break;
                    case ESerializationFormat.EssentialGzipBase64:
                        result = EssentialGzipBase64Deserialize(fileName);
                        break;
                    case ESerializationFormat.Essential:
                    case ESerializationFormat.Auto:
                        result = EssentialDeserialize(fileName);
                        break;
                    // Unrecognised formats fall back to the Essential text format rather than
                    // failing.
                    default:
                        result = EssentialDeserialize(fileName);
                        break;
                }
            }
            catch (Exception e)
            {
                // Without a reporter the original exception is rethrown with its stack; with one,
                // the error is reported as fatal and null is returned.
                if (errorReporter == null)
                {
                    throw;
                }
                errorReporter.ReportError(ErrorType.Fatal, e.Message, null, null);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Utility method to serialize this instance according to <paramref name="serializationFormat"/>
        /// </summary>
        /// <param name="fileName">FileName where serialisation should occur.</param>
        /// <param name="serializationFormat">Format of serialisation. By default Essential Serialization format is used.</param>
        /// <param name="errorReporter">If specified then error will be reported to this object instead of throwing exceptions.</param>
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
                    // Image formats are accepted but write nothing, so the call completes without
                    // creating a file.
                    case ESerializationFormat.Png:
                    case ESerializationFormat.Jpg:
                    case ESerializationFormat.Svg:
                    case ESerializationFormat.Bmp:
                        break;
                }
            }
            catch (Exception e)
            {
                if (errorReporter == null)
                {
                    throw;
                }
                // The exception is swallowed after reporting, so the caller gets no signal other
                // than the reporter that the file may be missing or partial.
                errorReporter.ReportError(ErrorType.Fatal, e.Message, null, null);
            }
        }

        #region Xml

        /// <summary>
        /// Deserialize instance according to XML format
        /// </summary>
        /// <param name="st">The stream.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression XmlDeserialize(Stream st)
        {
            return XmlDeserialize<UnaryExpression>(st);
        }

        /// <summary>
        /// Deserialize instance according to XML format
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression XmlDeserialize(string fileName)
        {
            return XmlDeserialize<UnaryExpression>(fileName);
        }

        /// <summary>
        /// Deserialize instance according to XML format compressed as GZip
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression XmlGzipDeserialize(string fileName)
        {
            // The gzip wrapper is disposed before the file stream because using blocks unwind in
            // reverse order.
            using (var st = File.OpenRead(fileName))
            using (var stm = SerializationUtil.UnGzip(st))
            {
                return XmlDeserialize(stm);
            }
        }

        #endregion

        #region Binary

        /// <summary>
        /// Serializes instance into a stream.
        /// <remarks>To get BINARY serialized instance.</remarks>
        /// </summary>
        /// <param name="st">Stream where to serialize instance.</param>
        public void BinarySerialize(Stream st)
        {
            BinarySerialize<UnaryExpression>(st); 
        }

        /// <summary>
        /// Deserialize instance according to BINARY format
        /// </summary>
        /// <param name="st">The stream.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression BinaryDeserialize(Stream st)
        {
            return BinaryDeserialize<UnaryExpression>(st);
        }

        /// <summary>
        /// Serializes instance into a file.
        /// <remarks>To get BINARY serialized instance.</remarks>
        /// </summary>
        /// <param name="fileName">FileName where to serialize instance.</param>
        public void BinarySerialize(string fileName)
        {
            BinarySerialize<UnaryExpression>(fileName); 
        }

        /// <summary>
        /// Deserialize instance according to BINARY format
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression BinaryDeserialize(string fileName)
        {
            return BinaryDeserialize<UnaryExpression>(fileName);
        }

        #endregion

        #region YAML

        /// <summary>
        /// Deserialize instance according to YAML format
        /// </summary>
        /// <param name="payload">payload in YAML format.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression YamlDeserializeFromString(string payload)
        {
            return YamlDeserializeFromString<UnaryExpression>(payload);
        }

        /// <summary>
        /// Deserialize instance according to YAML format
        /// </summary>
        /// <param name="fileName">The file containing YAML payload.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression YamlDeserialize(string fileName)
        {
            var payload = File.ReadAllText(fileName);
            return YamlDeserializeFromString(payload);
        }

        #endregion




        #region JSON

        /// <summary>
        /// Deserialize instance according to JSON format
        /// </summary>
        /// <param name="payload">JSON payload in YAML format.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression JsonDeserializeFromString(string payload)
        {
            // Json is considered as a subset of YAML.
            return YamlDeserializeFromString<UnaryExpression>(payload);
        }

        /// <summary>
        /// Deserialize instance according to JSON format
        /// </summary>
        /// <param name="fileName">The file containing JSON payload.</param>
        /// <returns>A deserialised instance of UnaryExpression</returns>
        public static UnaryExpression JsonDeserialize(string fileName)
        {
            var payload = File.ReadAllText(fileName);
            return JsonDeserializeFromString(payload);
        }
        /// <summary>
        /// Serializes as a JSON file this instance.
        /// </summary>
        /// <param name="fileName">File name where to write serialized instance.</param>
        public void JsonSerialize(String fileName)
        {
             // Writes the whole serialized text at once, replacing any existing file.
             File.WriteAllText(fileName, JsonSerialize());
        }

        #endregion




        #region HashCodes

        /// <inheritdoc />
        public override int GetHashCode()
        {
            int result = 1;
            // Null fields are replaced by fixed constants so a null Operator still contributes to
            // the hash; a null InnerExpression contributes nothing, so its absence and a hash of
            // zero leave the result unchanged.
            result ^= (Operator != null ? Operator.GetHashCode() : 7907) * 7919;
            if(InnerExpression != null)
            {
                result ^= InnerExpression.GetHashCode() * 7901;
            }
            result ^= (Type != null ? Type.GetHashCode() : 7879) * 7883; 
            return result;
        }

        /// <summary>
        /// Computes a hash code from the data of this element.
        /// </summary>
        /// <returns>The data hash code.</returns>
        public int GetDataHashCode()
        {
            // Mirrors GetHashCode with a different set of constants, so the two hashes differ for
            // the same data while both ignore Id.
            int result = 1;
            result ^= (Operator != null ? Operator.GetHashCode() : 7873) * 7877;
            if(InnerExpression != null)
            {
                // Uses the inner expression's GetHashCode, not its GetDataHashCode, so the nested
                // part of this value follows the inner element's ordinary hash.
                result ^= InnerExpression.GetHashCode() * 7867;
            }
            result ^= (Type != null ? Type.GetHashCode() : 7841) * 7853; 
            return result;
        }

        /// <inheritdoc />
        public override bool Equals(Object obj)
        {
            // Equal when of the same type with the same Operator, inner expression and Type; Id
            // takes no part, so elements differing only in Id are equal.
            return obj is UnaryExpression other && GetType() == other.GetType() && Operator == other.Operator && Equals(InnerExpression, other.InnerExpression) && Type == other.Type;
        }

        /// <inheritdoc />
        public static Boolean Equals(Object obj1, Object obj2)
        {
            if (Object.ReferenceEquals(obj1, null) && Object.ReferenceEquals(obj2, null))
            {
                return true; // both nulls are equal
            }
            if (Object.ReferenceEquals(obj1, null) || Object.ReferenceEquals(obj2, null))
            {
                return false;
            }
            // The first argument's own Equals decides.
            return obj1.Equals(obj2);
        }

        /// <inheritdoc />
        public static bool operator ==(UnaryExpression obj1, UnaryExpression obj2)
        {
            return Equals(obj1, obj2);
        }

        /// <inheritdoc />
        public static bool operator !=(UnaryExpression obj1, UnaryExpression obj2)
        {
            return !Equals(obj1, obj2);
        }

        #endregion
        #region Diff

        /// <inheritdoc />
        public override bool Diff(IModelElement element, IErrorReporter errorReporter)
        {
            var rightElement = element as UnaryExpression;
            if (rightElement == null)
            {
                DiffUtil.ReportRightNull(this, errorReporter);
                return false;
            }
            
            // Non-short-circuit & so every property is diffed and reported even after the first
            // difference is found.
            return DiffUtil.Diff(this, "Operator", Operator, rightElement.Operator, errorReporter) &
                DiffUtil.Diff(this, "Type", Type, rightElement.Type, errorReporter) &
                DiffUtil.Diff(this, "InnerExpression", InnerExpression, rightElement.InnerExpression, errorReporter);
        }

        #endregion

        #region Texts
        /// <inheritdoc />
        public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
        {
            // Visit walks this element and then its inner expression depth first, so the output
            // lists the parent block before the child block, each at the same indent level.
            Visit(modelElement => modelElement.EssentialSerializeElement(sb, indentLevel));
            return sb;
        }

        /// <inheritdoc />
        public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
        {
            if (sb == null)
            {
                throw new ArgumentNullException("sb");
            }
            // Post-increment: the header and braces use the current indent while the properties
            // inside are written one level deeper.
            var itemPad = new string('\t', indentLevel++);
            sb.AppendFormat("{0}{1} {2}\n", itemPad, "UnaryExpression", SerializationUtil.GetUniqueSerialId(this));
            sb.AppendFormat("{0}{1}\n", itemPad, "{");
            SerializationUtil.EssentialSerialize("Id", Id.ToString(), sb, indentLevel);
            SerializationUtil.EssentialSerialize("Operator", Operator, sb, indentLevel);
            // The inner expression is written as a reference rather than inline; its own block is
            // emitted separately by the Visit in EssentialSerialize.
            SerializationUtil.EssentialSerializeRef("InnerExpression", InnerExpression, sb, indentLevel);
            SerializationUtil.EssentialSerialize("Type", Type, sb, indentLevel);
            sb.AppendFormat("{0}{1}\n", itemPad, "}");
            return sb;
        }

        /// <summary>
        /// Serializes the element tree and returns the corresponding string.
        /// </summary>
        /// <returns></returns>
        public string EssentialSerialize()
        {
            return EssentialSerialize(new StringBuilder(), 0).ToString();
        }

        /// <summary>
        /// Serializes the element tree with a level of indentation and returns the corresponding string.
        /// </summary>
        /// <param name="indentLevel">indentation level</param>
        /// <returns></returns>
        public string EssentialSerialize(int indentLevel)
        {
            return EssentialSerialize(new StringBuilder(), indentLevel).ToString();
        }

        /// <summary>
        /// Serializes the element and its children to the stream using Essential serialisation format.
        /// </summary>
        /// <param name="st">The stream to be written with the serialized version of the element.</param>
        public void EssentialSerialize(Stream st)
        {
            // Disposing the writer also disposes the passed stream, so callers cannot write to it
            // afterwards.
            using (var sw = new StreamWriter(st, Encoding.UTF8))
            {
                sw.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
            }
        }

        /// <summary>
        /// Enables to save this element and its children to a file that can be serialized again later on.
        /// </summary>
        /// <param name="fileName">The name of the serialized file.</param>
        public void EssentialSerialize(string fileName)
        {
            using (var fs = File.Create(fileName))
            {
                EssentialSerialize(fs);
            }
        }

        /// <summary>
        /// Serialized as Essential format then GZIP.
        /// </summary>
        /// <param name="fileName">File name where the Gzip'ed data will be written.</param>
        public void EssentialGzipSerialize(string fileName)
        {
            using (var fileStream = File.Create(fileName))
            using (var gzipStream = SerializationUtil.Gzip(fileStream))
            {
                EssentialSerialize(gzipStream);
            }
        }
        /// <summary>
        /// Serialized as Essential format then GZIP.
        /// </summary>
        /// <param name="filename">File name where the B64 Gzip'ed data will be written.</param>
        public void EssentialGzipBase64Serialize(string filename)
        {
            // The gzip stream must be disposed before ToArray so its final compressed block is
            // flushed into the memory stream.
            using (var ms = new MemoryStream())
            {
                using (var gzipStream = SerializationUtil.Gzip(ms))
                {
                    EssentialSerialize(gzipStream);
                }
                // The base64 text is produced from the fully written buffer, after the inner using
                // has closed the gzip stream.
                File.WriteAllText(filename, System.Convert.ToBase64String(ms.ToArray()));
            }
        }

        /// <summary>
        /// Deserializes UNIQUE id based serialized object in a new instance that is returned.
        /// </summary>
        public override IModelElement EssentialDeserializeFromString(string data)
        {
            return EssentialDeserializeString(data);
        }

        /// <summary>
        /// Deserializes UNIQUE id based serialized object in a new instance that is returned.
        /// </summary>
        public static UnaryExpression EssentialDeserializeString(string payload)
        {
            var items = DeserializeModelItems(payload);

            // The root is the first record written.
            var mainItem = items.Values.Where(it => it.Element is UnaryExpression).First();

            // References such as InnerExpression are resolved from the dictionary of all
            // deserialized items, keyed by serialization id.
            return ResolveEssentialReferencesForUnaryExpression(mainItem.SerializationId, items);
        }

        /// <summary>
        /// Deserializes Essential Format into a new instance of <see cref="UnaryExpression" />
        /// </summary>
        /// <param name="st">The stream</param>
        /// <returns>
        ///  A deserialised instance of UnaryExpression
        /// </returns>
        public static UnaryExpression EssentialDeserialize(Stream st)
        {
            // Disposing the reader closes the source stream as well, including a gzip stream
            // passed in by EssentialGzipDeserialize.
            using (var sr = new StreamReader(st, Encoding.UTF8))
            {
                // The throwaway instance exists only to reach the instance method; the returned
                // element is a new object built from the payload.
                return new UnaryExpression().EssentialDeserializeFromString(sr.ReadToEnd()) as UnaryExpression;
            }
        }

        /// <summary>
        /// Deserializes Essential format file into a new instance of UnaryExpression
        /// using the <paramref name="fileName" />.
        /// </summary>
        /// <param name="fileName">The file containing payload.</param>
        /// <returns>
        ///  A deserialised instance of UnaryExpression
        /// </returns>
        public static UnaryExpression EssentialDeserialize(string fileName)
        {
            using (var st = File.OpenRead(fileName))
            {
                return EssentialDeserialize(st);
            }
        }

        /// <summary>
        /// Deserializes a GZIP compressed Essential Format UTF8 string into a new instance of UnaryExpression.
        /// </summary>
        /// <param name="fileName">The file containing payload.</param>
        /// <returns>
        ///  A deserialised instance of UnaryExpression
        /// </returns>
        public static UnaryExpression EssentialGzipDeserialize(string fileName)
        {
            using (var st = File.OpenRead(fileName))
            using (var stm = SerializationUtil.UnGzip(st))
            {
                return EssentialDeserialize(stm);
            }
        }

        /// <summary>
        /// Deserializes a Base64 encoded GZIP compressed  Essential Format UTF8 string into a new instance of UnaryExpression.
        /// </summary>
        /// <param name="fileName">The file containing base64 payload.</param>
        /// <returns>
        ///  A deserialised instance of UnaryExpression
        /// </returns>
        public static UnaryExpression EssentialGzipBase64Deserialize(string fileName)
        {
            return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(File.ReadAllText(fileName)));
        }

        #endregion
        /// <inheritdoc />
        public override string ToString()
        {
            // Formats as operator, a space, then the inner expression's text; a null operator or
            // inner expression yields an empty part, for example "- x" or " x".
            return string.Format("{0} {1}", Operator, InnerExpression);
        }
    
    private void InnerExpressionOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Forwards every nested property change under the single name InnerExpression, whatever
        // property actually changed in the inner element.
        OnPropertyChanged(nameof(InnerExpression));
    }
    }
    #pragma warning restore 659, 661
}
