namespace ObraRen.QExp
{
	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Text;
	using System.Xml.Serialization;
	using Evvidor.Onion;
	using Evvidor.Onion.Validation;
	using YamlDotNet.RepresentationModel;

	/// <summary>
	/// Default implementation of class ParentesisExpression.
	/// </summary>
	[Serializable]
	[DataContract]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class ParentesisExpression : Expression
	{
		#region Im and Export
		#region Class members
		#region Static members
		#region SerializeFile
		/// <summary>
		/// Serialize this ParentesisExpression instance to a file in given format. If format is set to Auto, format is determined by file type.
		/// </summary>
		/// <param name="fileName">The name of file.</param>
		/// <param name="serializationFormat">Format of file content.</param>
		/// <param name="errorReporter">A IErrorReporter instance. If null, exception is thrown when problem occurs, otherwise error reported to it.</param>
		public void SerializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try
			{
				// Auto is resolved from the file name first. If the resolver still yields Auto,
				// the switch falls back to Essential.
				if (serializationFormat == ESerializationFormat.Auto)
				{
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				}

				switch (serializationFormat)
				{
					case ESerializationFormat.Xml:
					{
						base.XmlSerialize(fileName);
					}

						break;
					case ESerializationFormat.Json:
					{
						this.JsonSerialize(fileName);
					}

						break;
					case ESerializationFormat.Yaml:
					{
						base.YamlSerialize(fileName);
					}

						break;
					case ESerializationFormat.Binary:
					{
						this.BinarySerialize(fileName);
					}

						break;
					case ESerializationFormat.XmlGzip:
					{
						base.XmlGzipSerialize(fileName);
					}

						break;
					case ESerializationFormat.EssentialGzip:
					{
						this.EssentialGzipSerialize(fileName);
					}

						break;
					case ESerializationFormat.EssentialGzipBase64:
					{
						this.EssentialGzipBase64Serialize(fileName);
					}

						break;
					case ESerializationFormat.Auto:
					case ESerializationFormat.Essential:
					{
						this.EssentialSerialize(fileName);
					}

						break;
				}
			}
			catch (Exception ex)
			{
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Fatal, ex.Message, null, null);
				}
				else
				{
					throw;
				}
			}
		}
		#endregion
		#region DeserializeFile
		/// <summary>
		/// Deserialize a file to a new instance of ParentesisExpression. If format is set to Auto, format is determined by file type.
		/// </summary>
		/// <param name="fileName">The name of file.</param>
		/// <param name="serializationFormat">Format of file content.</param>
		/// <param name="errorReporter">A IErrorReporter instance. If null, exception is thrown when problem occurs, otherwise error reported to it.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static ParentesisExpression DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			ParentesisExpression res;
			try
			{
				if (serializationFormat == ESerializationFormat.Auto)
				{
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				}

				switch (serializationFormat)
				{
					case ESerializationFormat.Xml:
					{
						res = ParentesisExpression.XmlDeserialize(fileName);
					}

						break;
					case ESerializationFormat.Json:
					{
						res = JsonDeserialize(fileName);
					}

						break;
					case ESerializationFormat.Yaml:
					{
						res = YamlDeserialize(fileName);
					}

						break;
					case ESerializationFormat.Binary:
					{
						res = BinaryDeserialize(fileName);
					}

						break;
					case ESerializationFormat.XmlGzip:
					{
						res = XmlGzipDeserialize(fileName);
					}

						break;
					case ESerializationFormat.EssentialGzip:
					{
						res = EssentialGzipDeserialize(fileName);
					}

						break;
					case ESerializationFormat.EssentialGzipBase64:
					{
						res = EssentialGzipBase64Deserialize(fileName);
					}

						break;
					// Essential and any unresolved Auto all fall through to Essential
					// loading.
					default:
					{
						res = EssentialDeserialize(fileName);
					}

						break;
				}
			}
			catch (Exception ex)
			{
				// With a reporter, a failed load returns null rather than throwing, so callers
				// must check the result for null.
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Fatal, ex.Message, null, null);
					res = null;
				}
				else
				{
					throw;
				}
			}

			return res;
		}
		#endregion
		#region XML
		#region XmlDeserialize
		/// <summary>
		/// Deserializes a XML data string to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="st">The stream containing XML data string.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static new ParentesisExpression XmlDeserialize(Stream st)
		{
			return ModelElement.XmlDeserialize<ParentesisExpression>(st);
		}

		/// <summary>
		/// Deserializes a XML data file to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="fileName">The file containing XML data.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static new ParentesisExpression XmlDeserialize(string fileName)
		{
			return ModelElement.XmlDeserialize<ParentesisExpression>(fileName);
		}
		#endregion
		#region XmlGzipDeserialize
		/// <summary>
		/// Deserializes from a XML zipped file into a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="fileName">The file containing XML data.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static new ParentesisExpression XmlGzipDeserialize(string fileName)
		{
			using (FileStream fileStream = File.OpenRead(fileName))
			{
				using (Stream gzStream = SerializationUtil.UnGzip(fileStream))
				{
					return XmlDeserialize(gzStream);
				}
			}
		}
		#endregion
		#endregion
		#region Yaml
		#region YamlDeserialize
		/// <summary>
		/// Deserializes from a Yaml string data to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="payload">A string containing Yaml formatted data.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static ParentesisExpression YamlDeserializeFromString(string payload)
		{
			return ModelElement.YamlDeserializeFromString<ParentesisExpression>(payload);
		}

		/// <summary>
		/// Deserializes from a Yaml data file to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="fileName">The name of file containing data in Yaml format.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static ParentesisExpression YamlDeserialize(string fileName)
		{
			return YamlDeserializeFromString(File.ReadAllText(fileName));
		}
		#endregion
		#endregion
		#region Json
		#region JsonDeserializeFromString
		/// <summary>
		/// Deserializes from a Json formatted string to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="payload">A string containing Json formatted data.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static ParentesisExpression JsonDeserializeFromString(string payload)
		{
			// JSON text is handed to the YAML deserializer, so JSON input is read as YAML.
			return YamlDeserializeFromString(payload);
		}

		/// <summary>
		/// Deserializes from a Json data file to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="fileName">The name of file containing data in Json format.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static ParentesisExpression JsonDeserialize(string fileName)
		{
			return JsonDeserializeFromString(File.ReadAllText(fileName));
		}
		#endregion
		#endregion
		#endregion
		#region Instance members
		#region Binary
		#region BinarySerialize
		/// <summary>
		/// Serializes a ParentesisExpression instance to binary format.
		/// </summary>
		/// <param name="st">The output stream to use.</param>
		public void BinarySerialize(Stream st)
		{
			base.BinarySerialize<ParentesisExpression>(st);
		}
		#endregion
		#region BinaryDeserialize
		/// <summary>
		/// Deserializes from a binary stream to an instance of ParentesisExpression.
		/// </summary>
		/// <param name="st">A stream to use as input.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static ParentesisExpression BinaryDeserialize(Stream st)
		{
			return ModelElement.BinaryDeserialize<ParentesisExpression>(st);
		}
		#endregion
		#region BinarySerialize
		/// <summary>
		/// Serializes a ParentesisExpression instance to a a file in binary format.
		/// </summary>
		/// <param name="fileName">A path to a file to write the data in binary format.</param>
		public void BinarySerialize(string fileName)
		{
			base.BinarySerialize<ParentesisExpression>(fileName);
		}
		#endregion
		#region BinaryDeserialize
		/// <summary>
		/// Deserializes an instance from binary format file, to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="fileName">A path to a file containing the data in binary format.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static ParentesisExpression BinaryDeserialize(string fileName)
		{
			return ModelElement.BinaryDeserialize<ParentesisExpression>(fileName);
		}
		#endregion
		#endregion
		#region Json
		#region JsonSerialize
		/// <summary>
		/// Serializes this instance of ParentesisExpression to a JSON file.
		/// </summary>
		/// <param name="fileName">A path to a file to write the JSON data to.</param>
		public void JsonSerialize(string fileName)
		{
			File.WriteAllText(fileName, base.JsonSerialize());
		}
		#endregion
		#endregion
		#endregion
		#endregion
		#endregion
		#region Comparison
		#region GetHashCode
		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// With both members null: 1 ^ (7901 * 7907) = 1 ^ 62473207 = 62473206. The
			// multiplication is unchecked, so it may wrap around on overflow.
			var hash = 1;
			if (this.InnerExpression != null)
			{
				hash ^= this.InnerExpression.GetHashCode() * 7919;
			}

			// A null Type contributes the fixed 7901 instead of a hash, so a null Type still
			// changes the result.
			hash ^= (this.Type != null ? this.Type.GetHashCode() : 7901) * 7907;
			return hash;
		}
		#endregion
		#region GetDataHashCode
		/// <summary>
		/// Returns the data hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public int GetDataHashCode()
		{
			// This uses different primes from GetHashCode, so the two values are not
			// interchangeable.
			int hash = 1;
			if (this.InnerExpression != null)
			{
				hash ^= this.InnerExpression.GetHashCode() * 7883;
			}

			hash ^= (this.Type != null ? this.Type.GetHashCode() : 7877) * 7879;
			return hash;
		}
		#endregion
		#region Equals
		/// <summary>
		/// Determines whether the specified object is equal to this instance.
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns><c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			// Equal when of the same type with an equal inner expression and the same Type.
			return obj is ParentesisExpression other && GetType() == other.GetType() && Equals(this.InnerExpression, other.InnerExpression) && this.Type == other.Type;
		}

		/// <summary>
		/// Determines whether the specified objects are equal.
		/// </summary>
		/// <param name="obj1">First object to compare.</param>
		/// <param name="obj2">Second object to compare.</param>
		/// <returns><c>true</c> if the specified objects are equal; otherwise, <c>false</c>.</returns>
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
		/// Implements the operator ==.
		/// </summary>
		/// <param name="obj1">The first instance.</param>
		/// <param name="obj2">The second instance.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator ==(ParentesisExpression obj1, ParentesisExpression obj2)
		{
			return ParentesisExpression.Equals(obj1, obj2);
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="obj1">The first instance.</param>
		/// <param name="obj2">The second instance.</param>
		/// <returns>The result of the operator.</returns>
		public static bool operator !=(ParentesisExpression obj1, ParentesisExpression obj2)
		{
			return !ParentesisExpression.Equals(obj1, obj2);
		}
		#endregion
		#region Diff
		/// <summary>
		/// Compare this instance with another ModelElement instance.
		/// </summary>
		/// <param name="element">A ModelElement instance to compare with.</param>
		/// <param name="errorReporter">A IErrorReporter instance. If null, exception is thrown when problem occurs, otherwise error reported to it.</param>
		/// <returns>true if ok, false otherwise.</returns>
		public override bool Diff(IModelElement element, IErrorReporter errorReporter)
		{
			ParentesisExpression other = element as ParentesisExpression;
			if (other == null)
			{
				DiffUtil.ReportRightNull(this, errorReporter);
				return false;
			}

			// The single & (not &&) makes both Diff calls run, so a mismatch on Type does not hide
			// a mismatch on InnerExpression; every difference reaches the reporter.
			return
				DiffUtil.Diff(this, "Type", this.Type, other.Type, errorReporter) &
				DiffUtil.Diff(this, "InnerExpression", this.InnerExpression, other.InnerExpression, errorReporter);
		}
		#endregion
		#endregion
		#region EssentialSerialization
		#region EssentialSerialize
		/// <inheritdoc />
		public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
		{
			// Visit calls this element first and then the child, so the output lists the parent
			// before the inner expression.
			this.Visit(
			delegate(IModelElement modelElement)
			{
				modelElement.EssentialSerializeElement(sb, indentLevel);
			});
			return sb;
		}

		/// <inheritdoc />
		public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
		{
			if (sb == null)
			{
				throw new ArgumentNullException("sb");
			}

			// The post-increment writes the header and braces at the caller's level, while the
			// fields inside the braces go one tab deeper. For example, level 0 gives no tab on
			// "ParentesisExpression" and one tab on "Id".
			string indentString = new string('\t', indentLevel++);
			sb.AppendFormat("{0}{1} {2}\n", indentString, "ParentesisExpression", SerializationUtil.GetUniqueSerialId(this));
			sb.AppendFormat("{0}{1}\n", indentString, "{");
			SerializationUtil.EssentialSerialize("Id", this.Id.ToString(), sb, indentLevel);
			// InnerExpression is written as a reference, not inline. Its body is written by its
			// own element when Visit reaches it.
			SerializationUtil.EssentialSerializeRef("InnerExpression", this.InnerExpression, sb, indentLevel);
			SerializationUtil.EssentialSerialize("Type", this.Type, sb, indentLevel);
			sb.AppendFormat("{0}{1}\n", indentString, "}");

			return sb;
		}

		/// <inheritdoc />
		public string EssentialSerialize()
		{
			return this.EssentialSerialize(new StringBuilder(), 0).ToString();
		}

		/// <inheritdoc />
		public string EssentialSerialize(int indentLevel)
		{
			// The whole reachable tree is serialized, not just this element.
			return this.EssentialSerialize(new StringBuilder(), indentLevel).ToString();
		}

		/// <inheritdoc />
		public void EssentialSerialize(Stream st)
		{
			// Disposing the StreamWriter also closes the caller's stream st, so st cannot be
			// written to afterwards.
			using (StreamWriter sw = new StreamWriter(st, Encoding.UTF8))
			{
				sw.Write(this.EssentialSerialize(new StringBuilder(), 0).ToString());
			}
		}

		/// <inheritdoc />
		public void EssentialSerialize(string fileName)
		{
			using (FileStream fileStream = File.Create(fileName))
			{
				this.EssentialSerialize(fileStream);
			}
		}
		#endregion
		#region EssentialDeserialize
		#region EssentialGzipSerialize
		/// <summary>
		/// Depth traversal a ParentesisExpression, using Essential serialization, into a gzipped file.
		/// </summary>
		/// <param name="fileName">An output file name, where to serialize a model using Essential and Gzipped serialization.</param>
		public void EssentialGzipSerialize(string fileName)
		{
			using (FileStream fileStream = File.Create(fileName))
			{
				using (Stream gzStream = SerializationUtil.Gzip(fileStream))
				{
					this.EssentialSerialize(gzStream);
				}
			}
		}
		#endregion
		#region EssentialGzipBase64Serialize
		/// <summary>
		/// Depth traversal a ParentesisExpression, using Essential serialization, into a gzip + base64 file.
		/// </summary>
		/// <param name="filename">An output file name, where to serialize a model using Essential, Gzipped and Base64 serialization.</param>
		public void EssentialGzipBase64Serialize(string filename)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// The gzip stream is closed before ms is read, so the compressed data is complete
				// when it is converted to Base64.
				using (Stream gzStream = SerializationUtil.Gzip(ms))
				{
					this.EssentialSerialize(gzStream);
				}

				// The file holds Base64 text, not binary gzip bytes;
				// EssentialGzipBase64Deserialize reads it back as text.
				File.WriteAllText(filename, Convert.ToBase64String(ms.ToArray()));
			}
		}
		#endregion
		#region EssentialDeserializeFromString
		/// <inheritdoc />
		public override IModelElement EssentialDeserializeFromString(string data)
		{
			return EssentialDeserializeString(data);
		}
		#endregion
		#region EssentialDeserializeString
		/// <summary>
		/// Deserializes a string into a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="payload">The string containing serialized data in proper format.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static ParentesisExpression EssentialDeserializeString(string payload)
		{
			var items = Expression.DeserializeModelItems(payload);
			// The root is the first record written.
			var mainItem = items.Values.Where(it => it.Element is ParentesisExpression).First();

			// References between items are resolved starting from the root's serialization id, so
			// InnerExpression is rebuilt as an object rather than left as an id.
			return ResolveEssentialReferencesForParentesisExpression(mainItem.SerializationId, items);
		}
		#endregion
		#region EssentialDeserialize
		/// <summary>
		/// Deserializes from a stream to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="st">A stream containing properly serialized data.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static new ParentesisExpression EssentialDeserialize(Stream st)
		{
			// Disposing the StreamReader closes st as well.
			using (StreamReader sr = new StreamReader(st, Encoding.UTF8))
			{
				return new ParentesisExpression().EssentialDeserializeFromString(sr.ReadToEnd()) as ParentesisExpression;
			}
		}

		/// <summary>
		/// Deserializes from a file to a new instance of ParentesisExpression.
		/// </summary>
		/// <param name="fileName">Name of file from where to read the serialized instance of ParentesisExpression.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static new ParentesisExpression EssentialDeserialize(string fileName)
		{
			using (FileStream fileStream = File.OpenRead(fileName))
			{
				return EssentialDeserialize(fileStream);
			}
		}
		#endregion
		#region EssentialGzipDeserialize
		/// <summary>
		/// Deserializes a ParentesisExpression instance from a gzipped file using Essential serialization format.
		/// </summary>
		/// <param name="fileName">A gzipped input file name to deserialize from an instance of this class.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static new ParentesisExpression EssentialGzipDeserialize(string fileName)
		{
			using (FileStream fileStream = File.OpenRead(fileName))
			{
				using (Stream gzStream = SerializationUtil.UnGzip(fileStream))
				{
					return EssentialDeserialize(gzStream);
				}
			}
		}
		#endregion
		#region EssentialGzipBase64Deserialize
		/// <summary>
		/// Deserializes a ParentesisExpression instance from a gzipped file using Essential serialization format.
		/// </summary>
		/// <param name="fileName">A gzipped input file name to deserialize from an instance of this class.</param>
		/// <returns>The deserialized instance of ParentesisExpression.</returns>
		public static new ParentesisExpression EssentialGzipBase64Deserialize(string fileName)
		{
			return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(File.ReadAllText(fileName)));
		}
		#endregion
		#endregion
		#endregion
		#region Misc
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			// A null InnerExpression prints as "(  )".
			return string.Format(
				"( {0} )", 
				this.InnerExpression);
		}
		#endregion
		#region Private fields
		private Guid _id;
		private Expression _InnerExpression;
		#endregion
		#region Constructors

		/// <summary>
		/// Parameter free constructor must be defined for serialization purposes only.
		/// </summary>
		public ParentesisExpression()
		{
		}
		#endregion

		#region Public properties
		#region Id
		/// <inheritdoc />
		[YamlIgnore]
        [DataMember(Order = 1)]
        public override Guid Id
		{
			get
			{
				return _id;
			}

			set
			{
				// Setting the same Guid raises no PropertyChanged.
				if (_id.Equals(value))
				{
					return;
				}

				this._id = value;
				OnPropertyChanged("Id");
			}
		}
		#endregion
		#region InnerExpression
		/// <summary>
		/// Gets or sets InnerExpression.
		/// </summary>
		[DataMember(Order = 2)]
        public Expression InnerExpression
		{ 
			get
			{
				return this._InnerExpression;
			}

			set
			{
				// Assigning an equal value, including null over null, raises no event and leaves
				// the subscriptions untouched.
				if (object.Equals(this._InnerExpression, value))
				{
					return;
				}

				// The handler must come off the old child before the field is replaced. Otherwise
				// the detached child would keep raising "InnerExpression" changes on this element.
				if (this._InnerExpression != null)
				{
					this._InnerExpression.PropertyChanged -= InnerExpressionOnPropertyChanged;
				}

				this._InnerExpression = value;
				if (this._InnerExpression != null)
				{
					this._InnerExpression.PropertyChanged += InnerExpressionOnPropertyChanged;
				}

				OnPropertyChanged("InnerExpression");
			}
		}
		#endregion
		#region DebuggerDisplay
		private string DebuggerDisplay
		{
			get
			{
				return string.Format("ParentesisExpression: {0}", this.ToString());
			}
		}
		#endregion
		#endregion

		#region Public methods
		#region Visitor
		/// <summary>
		/// Visits recursively all members of model class.
		/// </summary>
		/// <param name="action">Action to invoke for each nested member.</param>
		public override void Visit(Action<IModelElement> action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			// Pre-order traversal: this element is passed to action before the inner expression
			// and all of its descendants.
			action(this);
			if (this.InnerExpression != null)
			{
				this.InnerExpression.Visit(action);
			}
		}
		#endregion
		#region RuntimeId
		/// <summary>
		/// Gets the local id.
		/// </summary>
		/// <returns>The local id.</returns>
		public override string GetLocalId()
		{
			// The local id is the display text, so it changes whenever InnerExpression changes.
			return this.ToString();
		}

		/// <summary>
		/// Gets the global id.
		/// </summary>
		/// <returns>The global id.</returns>
		public string GetGlobalId()
		{
			return this.GetLocalId();
		}
		#endregion
		#region Validation
		/// <summary>
		/// Validates the element.
		/// </summary>
		/// <param name="errorReporter">A IErrorReporter instance. If null, exception is thrown when problem occurs, otherwise error reported to it.</param>
		public override void ValidateElement(IErrorReporter errorReporter)
		{
			// A reporter is required here, unlike the serialization methods, where null means
			// "throw".
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}

			// The global id is the ToString text, for example "( x )" for an inner expression that
			// prints as x. It is therefore not unique across equal-looking expressions.
			var idString = this.GetGlobalId();

			// A missing inner expression is reported as an Error but does not stop validation.
			if (this.InnerExpression == null)
			{
				errorReporter.ReportError(ErrorType.Error, string.Format(CultureInfo.InvariantCulture, "InnerExpression is mandatory in ParentesisExpression: {0} but has no value.", idString), this, idString);
			}
		}
		#endregion
		#region BuildIndex
		/// <summary>
		/// Builds the element indexes inside this instance model element.
		/// </summary>
		/// <param name="model">The model instance containing element.</param>
		/// <param name="parent">The parent model element.</param>
		public override void BuildElementIndexes(IModel model, IModelElement parent)
		{
			// The model and container are set on this element before recursing, and the child
			// receives this element as its parent.
			base.Model = model;
			base.ContainerModelElement = parent;
			if (this.InnerExpression != null)
			{
				this.InnerExpression.BuildElementIndexes(model, this);
			}
		}
		#endregion
		#region MergeItem
		/// <summary>
		/// Merges a 2-Way Diff or a 3-Way Diff list of differences into this instance of ParentesisExpression.
		/// </summary>
		/// <param name="rightItem">A diff instance to merge into left instance.</param>
		/// <param name="errorReporter">A IErrorReporter instance. If null, exception is thrown when problem occurs, otherwise error reported to it.</param>
		public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
		{
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}

			// A right item that is not a ParentesisExpression is ignored without any report. A
			// null errorReporter still throws first, even in that case.
			var rightParentesisExpression = rightItem as ParentesisExpression;
			if (rightParentesisExpression == null)
			{
				return;
			}

			// Both members go through the same merge strategy, so a base/left/right conflict on
			// either one is treated as an error by MergeUtils.
			this.InnerExpression = MergeUtils.Merge(this.InnerExpression, rightParentesisExpression.InnerExpression, EMergeStrategy.ErrorOnMismatch);
			this.Type = MergeUtils.Merge(this.Type, rightParentesisExpression.Type, EMergeStrategy.ErrorOnMismatch);
		}
		#endregion
		#endregion
		#region Private methods
		#region Event handlers
		#region Property Changed
		private void InnerExpressionOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// A change anywhere inside the child is reported upward as a change of
			// InnerExpression, so listeners see nested edits without subscribing to the child.
			base.OnPropertyChanged("InnerExpression");
		}
		#endregion
		#endregion
		#endregion
	}
}
