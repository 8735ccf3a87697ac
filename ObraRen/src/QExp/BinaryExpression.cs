/*
 * Models one binary operator node of an expression tree: an operator string with Left and Right
 * child expressions, plus an Id and the inherited Type. Setting Left or Right moves a
 * PropertyChanged subscription from the old child to the new one, so edits anywhere below surface
 * as a change of Left or Right on this node. Visit, BuildElementIndexes and EssentialSerialize
 * walk this node first, then Left, then Right. Merge, Diff, equality and hashing look at Operator,
 * Left, Right and Type and leave Id out, and the file methods dispatch on ESerializationFormat to
 * per-format readers and writers.
 */
namespace ObraRen.QExp
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Text;
	using YamlDotNet.RepresentationModel;
	using Evvidor.Onion;
	using Evvidor.Onion.Validation;

	
	#pragma warning disable 1591
		
	/// <summary>
	/// The DataMember Order values fix the order of Id, Operator, Left and Right in data-contract
	/// output.
	/// </summary>
	[Serializable]
	[DataContract]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class BinaryExpression: Expression
	{
		/// <summary>
		/// Within this class only the property setters write these fields, so each stored change
		/// raises PropertyChanged.
		/// </summary>
		private Guid _id;
		private string _Operator;
		private Expression _Left;
		private Expression _Right;
		
		public BinaryExpression()
		{}
		
		
				/// <summary>
				/// Id is kept in data-contract output but YamlIgnore leaves it out of YAML.
				/// </summary>
				[DataMember(Order=1)]
		[YamlIgnore]
			
		public override Guid Id
		{
			get
			{
				return this._id;
			}
			
			set
			{
				if (Equals(this._id, value)) { return; }
			
				this._id = value;
				
				OnPropertyChanged("Id");
			}
		}
				
				[DataMember(Order=2)]
		
		public string Operator
		{
			get
			{
				return this._Operator;
			}
			
			set
			{
				if (Equals(this._Operator, value)) { return; }
			
				this._Operator = value;
				
				OnPropertyChanged("Operator");
			}
		}
				
				[DataMember(Order=3)]
		
		public Expression Left
		{
			get
			{
				return this._Left;
			}
			
			set
			{
				// Equals here is structural, so assigning a distinct but equal subtree returns
				// early: the old instance stays stored and stays subscribed.
				if (Equals(this._Left, value)) { return; }
			
				// The old child is unhooked first, otherwise a detached subtree would keep raising
				// Left changes on this node.
				if (this._Left != null) { this._Left.PropertyChanged -= LeftOnPropertyChanged; }
				
				this._Left = value;
				
				// A null value clears Left without subscribing; ValidateElement later warns about
				// it.
				if (this._Left != null) { this._Left.PropertyChanged += LeftOnPropertyChanged; }

				OnPropertyChanged("Left");
			}
		}
				
				[DataMember(Order=4)]
		
		public Expression Right
		{
			get
			{
				return this._Right;
			}
			
			set
			{
				// Same structural early return as Left: an equal subtree keeps the old instance.
				if (Equals(this._Right, value)) { return; }
			
				if (this._Right != null) { this._Right.PropertyChanged -= RightOnPropertyChanged; }
				
				this._Right = value;
				
				if (this._Right != null) { this._Right.PropertyChanged += RightOnPropertyChanged; }

				OnPropertyChanged("Right");
			}
		}
		
		
		private string DebuggerDisplay
		{
			get
			{
				// Shows the ToString text, e.g. "BinaryExpression: x * 2".
				return string.Format("BinaryExpression: {0}",this.ToString());
			}
		}
		
		
		
		/// <summary>
		/// Pre-order walk: action sees this node before Left's subtree, then Right's; recursion
		/// depth equals tree depth.
		/// </summary>
		public override void Visit(Action<IModelElement> action)
		{
			if (action == null) { throw new ArgumentNullException("action"); }
			
			action(this);
			
			if (Left != null) { Left.Visit( action); }
			if (Right != null) { Right.Visit( action); }
		}

		
		/// <summary>
		/// The id is the ToString text, so for Left printing "x", Operator "*" and Right printing
		/// "2" it is "x * 2"; it changes whenever a child changes, and nodes printing the same text
		/// share it.
		/// </summary>
		public override string GetLocalId()
		{
			return this.ToString();
		}
		
		
		public string GetGlobalId()
		{
			return this.GetLocalId();
		}
		
		
		/// <summary>
		/// Checks only this node, not its children, and reports each missing part as a separate
		/// Warning rather than an Error.
		/// </summary>
		public override void ValidateElement(IErrorReporter errorReporter)
		{
			if (errorReporter == null) { throw new ArgumentNullException("errorReporter"); }
			
			// Computed once and reused as both message text and id for every report.
			var globalId = GetGlobalId();

			if (string.IsNullOrEmpty(Operator))
			{
				errorReporter.ReportError(ErrorType.Warning, string.Format(CultureInfo.InvariantCulture, "Operator is mandatory in BinaryExpression: {0} but has no value.", globalId),this,globalId);
			}
			
			if (Left == null)
			{
				errorReporter.ReportError(ErrorType.Warning, string.Format(CultureInfo.InvariantCulture, "Left is mandatory in BinaryExpression: {0} but has no value.", globalId),this,globalId);
			}
			
			if (Right == null)
			{
				errorReporter.ReportError(ErrorType.Warning, string.Format(CultureInfo.InvariantCulture, "Right is mandatory in BinaryExpression: {0} but has no value.", globalId),this,globalId);
			}
		}
		
		
		/// <summary>
		/// Children are indexed with this node as parent, so each child's ContainerModelElement
		/// points back here.
		/// </summary>
		public override void BuildElementIndexes(IModel model, IModelElement parent)
		{
			Model = model;
			this.ContainerModelElement = parent;
						if (Left != null ) {Left.BuildElementIndexes(model, this);}
			if (Right != null ) {Right.BuildElementIndexes(model, this);}
		}
		
		/// <summary>
		/// Each member of rightItem overwrites this node's under EMergeStrategy.Overwrite; Id is
		/// not merged, and a rightItem that is not a BinaryExpression leaves this node unchanged.
		/// </summary>
		public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
		{
			if (errorReporter == null)
			{
				throw new ArgumentNullException("errorReporter");
			}

			var rightItemAsBinaryExpression = rightItem as BinaryExpression;

			if (rightItemAsBinaryExpression == null)
			{
				return;
			}
			
			Operator = MergeUtils.Merge(Operator,rightItemAsBinaryExpression.Operator, EMergeStrategy.Overwrite);
			// Assigning through the setters moves the child subscriptions to the merged subtrees.
			Left = MergeUtils.Merge(this.Left,rightItemAsBinaryExpression.Left, EMergeStrategy.Overwrite);
			Right = MergeUtils.Merge(this.Right,rightItemAsBinaryExpression.Right, EMergeStrategy.Overwrite);
			Type = MergeUtils.Merge(Type,rightItemAsBinaryExpression.Type, EMergeStrategy.Overwrite);
		}
		
		/// <summary>
		/// With a reporter, any exception becomes an Error report and null is returned; without one
		/// the exception propagates.
		/// </summary>
		public static BinaryExpression DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
		{
			try
			{
				// Auto is first resolved from the file name. If it still comes back as Auto, the
				// switch falls through to the Essential text format.
				if (serializationFormat == ESerializationFormat.Auto) 
				{
					serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName);
				}
				
				switch (serializationFormat)
				{
					case ESerializationFormat.EssentialGzipBase64: return EssentialGzipBase64Deserialize(fileName);
					case ESerializationFormat.EssentialGzip: return EssentialGzipDeserialize(fileName);
					case ESerializationFormat.Essential: return EssentialDeserialize(fileName);
					case ESerializationFormat.Auto: return EssentialDeserialize(fileName);
					case ESerializationFormat.Xml: return XmlDeserialize(fileName);
					case ESerializationFormat.XmlGzip: return XmlGzipDeserialize(fileName);
					case ESerializationFormat.Yaml: return YamlDeserialize(fileName);
					case ESerializationFormat.Binary: return BinaryDeserialize(fileName);
					case ESerializationFormat.Json: return JsonDeserialize(fileName);
					// Formats without a case of their own are read as Essential text.
					default: return EssentialDeserialize(fileName);
				}
			}
			catch (Exception ex)
			{
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Error, ex.Message,null,null);
					return null;
				}
				throw;
			}
		}

		/// <summary>
		/// Mirrors DeserializeFile, but with no default branch: a format without a case writes
		/// nothing and reports nothing.
		/// </summary>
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
					case ESerializationFormat.EssentialGzipBase64: EssentialGzipBase64Serialize(fileName); break;
					case ESerializationFormat.EssentialGzip: EssentialGzipSerialize(fileName); break;
					case ESerializationFormat.Essential: EssentialSerialize(fileName); break;
					case ESerializationFormat.Auto: EssentialSerialize(fileName); break;
					case ESerializationFormat.Xml: XmlSerialize(fileName); break;
					case ESerializationFormat.XmlGzip: XmlGzipSerialize(fileName); break;
					case ESerializationFormat.Yaml: YamlSerialize(fileName); break;
					case ESerializationFormat.Binary: BinarySerialize(fileName); break;
					case ESerializationFormat.Json: JsonSerialize(fileName); break;
				}
			}
			catch (Exception ex)
			{
				if (errorReporter != null)
				{
					errorReporter.ReportError(ErrorType.Error, ex.Message,null,null);
					return;
				}
				throw;
			}
		}

		public static BinaryExpression XmlDeserialize(Stream st)
        {
            return XmlDeserialize<BinaryExpression>(st);
        }
        
		
		public static BinaryExpression XmlDeserialize(string fileName)
        {
            return XmlDeserialize<BinaryExpression>(fileName);
        }
        
        /// <summary>
        /// Decompresses the file stream and reads XML from it; both streams are disposed when the
        /// read ends.
        /// </summary>
        public static BinaryExpression XmlGzipDeserialize(string fileName)		{
			using(var fs = File.OpenRead(fileName))
			using(var s = fs.UnGzip())
			{
				return XmlDeserialize(s);
			}
		}
		
		public void BinarySerialize(Stream st)
        {
            BinarySerialize<BinaryExpression>(st);
        }
				
		public static BinaryExpression BinaryDeserialize(Stream st)
        {
            return BinaryDeserialize<BinaryExpression>(st);
        }

		public void BinarySerialize(string fileName)
        {
            BinarySerialize<BinaryExpression>(fileName);
        }
				
		public static BinaryExpression BinaryDeserialize(string fileName)
        {
            return BinaryDeserialize<BinaryExpression>(fileName);
        }
        
        
		public static BinaryExpression YamlDeserializeFromString(string payload)
        {
            return YamlDeserializeFromString<BinaryExpression>(payload);
        }
        
		/// <summary>
		/// Reads the whole file into memory before parsing.
		/// </summary>
		public static BinaryExpression YamlDeserialize(string fileName)
        {
            return YamlDeserializeFromString<BinaryExpression>(File.ReadAllText(fileName));
        }
        
        
		public static BinaryExpression JsonDeserializeFromString(string payload)
        {
            return YamlDeserializeFromString<BinaryExpression>(payload);
        }
        
		/// <summary>
		/// Reads the whole file into memory before parsing.
		/// </summary>
		public static BinaryExpression JsonDeserialize(string fileName)
        {
            return JsonDeserializeFromString(File.ReadAllText(fileName));
        }

		public void JsonSerialize(string fileName)
        {
            File.WriteAllText(fileName, JsonSerialize());
        }
        
		/// <summary>
		/// XORs each member's hash times its own prime; a null Operator or Type still adds a fixed
		/// constant, a null child adds nothing. Id is left out to match Equals. The value changes
		/// with any member, so a node should not be edited while used as a hash key.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var result = 1;
				
				result ^= (Operator != null ? Operator.GetHashCode() : 7907) * 7919;
				// Children add their own hashes, so the hash follows the whole subtree.
				if (Left != null) { result ^= (this.Left).GetHashCode() * 7901; }
				if (Right != null) { result ^= (this.Right).GetHashCode() * 7883; }
				result ^= (Type != null ? Type.GetHashCode() : 7877) * 7879;
			
				return result;
			}
		}

		/// <summary>
		/// Same members as GetHashCode but different multipliers, so its values differ from
		/// GetHashCode's.
		/// </summary>
		public int GetDataHashCode()
		{
			unchecked
			{
				var result = 1;
				
				result ^= (Operator != null ? Operator.GetHashCode() : 7867) * 7873;
				if (Left != null) { result ^= (this.Left).GetHashCode() * 7853; }
				if (Right != null) { result ^= (this.Right).GetHashCode() * 7841; }
				result ^= (Type != null ? Type.GetHashCode() : 7823) * 7829;
			
				return result;
			}
		}
		
		public override bool Equals(object obj) 
		{
			// Equal when of the same type with equal fields and subtrees; Id takes no part.
			return obj is BinaryExpression other && GetType() == other.GetType() && Operator == other.Operator && Equals(Left, other.Left) && Equals(Right, other.Right) && Type == other.Type;
		}
		
		public static bool Equals(object obj1, object obj2) 
		{
			if (null == obj1 && null == obj2) { return true; }
			if (null == obj1 || null == obj2) { return false; }
			// Both arguments null counts as equal, one null as unequal; otherwise the instance
			// Equals decides. The property setters rely on this through Equals(old, value) to skip
			// redundant change notifications.
			return obj1.Equals(obj2);
		}
		
		/// <summary>
		/// Going through the static Equals makes null == null true and avoids a
		/// NullReferenceException on a null left operand.
		/// </summary>
		public static bool operator==(BinaryExpression obj1, BinaryExpression obj2)
		{
			return Equals(obj1,obj2);
		}
		
		public static bool operator!=(BinaryExpression obj1, BinaryExpression obj2)
		{
			return !Equals(obj1,obj2);
		}
		
		/// <summary>
		/// The non-short-circuit &amp; makes every member get diffed and reported even after a
		/// first difference; the result is true only when all four match.
		/// </summary>
		public override bool Diff(IModelElement element, IErrorReporter errorReporter)
		{
			var otherAsBinaryExpression = element as BinaryExpression;

			if (otherAsBinaryExpression == null)
			{
				// A missing or differently typed counterpart is reported and counts as a
				// difference.
				DiffUtil.ReportRightNull(this, errorReporter);
				return false;
			}
			
			return 
				DiffUtil.Diff(this, "Operator", Operator, otherAsBinaryExpression.Operator, errorReporter) &
				DiffUtil.Diff(this, "Type", Type, otherAsBinaryExpression.Type, errorReporter) &
			
				DiffUtil.Diff(this, "Left", Left, otherAsBinaryExpression.Left, errorReporter) &
				DiffUtil.Diff(this, "Right", Right, otherAsBinaryExpression.Right, errorReporter);
		}

		#region EssentialSerialization
		
		/// <summary>
		/// Because this goes through Visit, this node and every descendant are written as separate
		/// flat records at the same indent level.
		/// </summary>
		public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
		{

			Visit( me => me.EssentialSerializeElement(sb,indentLevel));

			return sb;
		}
		
		public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
		{
			if (sb == null)
			{
				throw new ArgumentNullException("sb");
			}
						
			// Post-increment: the header and braces use the caller's level and the fields one
			// deeper, e.g. level 0 gives an untabbed header and one-tab fields.
			var indentString = new string('\t', indentLevel++);

		    sb.AppendFormat( "{0}{1} {2}\n", indentString, "BinaryExpression" ,this.GetUniqueSerialId());
			sb.AppendFormat( "{0}{1}\n", indentString, "{");
			SerializationUtil.EssentialSerialize("Id", this.Id.ToString(),sb,indentLevel);
			SerializationUtil.EssentialSerialize("Operator", this.Operator,sb,indentLevel);
			
			// Left and Right go through EssentialSerializeRef instead of being nested, while Visit
			// writes their own records.
			SerializationUtil.EssentialSerializeRef("Left", this.Left,sb,indentLevel);
			SerializationUtil.EssentialSerializeRef("Right", this.Right,sb,indentLevel);
			SerializationUtil.EssentialSerialize("Type", this.Type,sb,indentLevel);
			sb.AppendFormat( "{0}{1}\n", indentString,"}");
			return sb;
		}
		
		/// <summary>
		/// Hides the base method; produces the text at indent level 0.
		/// </summary>
		public new string EssentialSerialize()
		{
			return this.EssentialSerialize(new StringBuilder(), 0).ToString();
		}
		
		public new string EssentialSerialize(int indentLevel)
		{
			return EssentialSerialize(new StringBuilder(), indentLevel).ToString();
		}
		
		/// <summary>
		/// Disposing the StreamWriter also closes st, so the caller cannot reuse the stream
		/// afterwards.
		/// </summary>
		public void EssentialSerialize(Stream st)
        {	
        	using(var sw = new StreamWriter(st, Encoding.UTF8))       	
             sw.Write(this.EssentialSerialize(new StringBuilder(), 0).ToString());
        }

		public void EssentialSerialize(string fileName)
		{
            using (var fs = File.Create(fileName))
                this.EssentialSerialize(fs);
		}
		
        /// <summary>
        /// Essential text is written through a gzip stream over the newly created file.
        /// </summary>
        public void EssentialGzipSerialize(string fileName)
        {
            using (var fs = File.Create(fileName))
            using (var s = fs.Gzip())
                this.EssentialSerialize(s);
        }

		public void EssentialGzipBase64Serialize(string filename)
		{
			using (var ms = new MemoryStream())
			{
				// The inner using closes the gzip stream before ms.ToArray, so the compressed data
				// is complete; ToArray still works on the closed MemoryStream.
				using (var s = ms.Gzip()) EssentialSerialize(s);
              	File.WriteAllText(filename, Convert.ToBase64String(ms.ToArray()));	

			}
		}

		public override IModelElement EssentialDeserializeFromString(string data)
		{
			return EssentialDeserializeString(data);
		}
		
		/// <summary>
		/// Enumerable.First throws InvalidOperationException when the payload holds no
		/// BinaryExpression record.
		/// </summary>
		public static BinaryExpression EssentialDeserializeString(string payload)
		{
			var items = Expression.DeserializeModelItems(payload);
			// The root is the first record written.
			var mainItem = items.Values.Where( it => it.Element is BinaryExpression).First();
			// References between records are resolved starting from the root's serialization id,
			// rebuilding the tree.
			return ResolveEssentialReferencesForBinaryExpression(mainItem.SerializationId,items);
		}
		
		/// <summary>
		/// A throwaway instance only serves to call the instance override; disposing the
		/// StreamReader also closes st.
		/// </summary>
		public static BinaryExpression EssentialDeserialize(Stream st)
        {	
        	using(var sr = new StreamReader(st, Encoding.UTF8))
        	{
				return new BinaryExpression().EssentialDeserializeFromString(sr.ReadToEnd()) as BinaryExpression;
			}
		}
		
		public static BinaryExpression EssentialDeserialize(string fileName)
		{
			using (var fs = File.OpenRead(fileName))
				return  EssentialDeserialize(fs);
		}
		
		public static BinaryExpression EssentialGzipDeserialize(string fileName)
		{
			using (var fs = File.OpenRead(fileName))
			using(var s = fs.UnGzip())
				return EssentialDeserialize(s);
		}	
		/// <summary>
		/// Reads the whole file as text and passes it through UnB64GzipAsString to the Essential
		/// parser, the counterpart of EssentialGzipBase64Serialize.
		/// </summary>
		public static BinaryExpression EssentialGzipBase64Deserialize(string fileName)
		{
			
			return EssentialDeserializeString(File.ReadAllText(fileName).UnB64GzipAsString());
		}
		#endregion
		
		/// <summary>
		/// Null children print as empty text (Left null, Operator "+", Right "1" gives " + 1"), and
		/// nested BinaryExpression children print without parentheses, so (a + b) * c and a + (b *
		/// c) both give "a + b * c".
		/// </summary>
		public override string ToString()
		{
			return $"{Left} {Operator} {Right}";
		}
			
		/// <summary>
		/// Re-raises any change inside the child as a change of Left, dropping the child's property
		/// name; since a parent node subscribes in the same way, changes climb to the root.
		/// </summary>
		private void LeftOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged("Left");
		}
		
		private void RightOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged("Right");
		}
	}
	#pragma warning restore 1591
}
