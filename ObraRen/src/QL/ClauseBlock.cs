/*
 * Models a conditional block in a question tree: an expression Condition, an ordered list of child
 * blocks and a Name. Change notification flows upward because the block subscribes to its
 * condition's property changes and to its child collection. Children added later are given this
 * block as container and its Model. BuildElementIndexes sets these links for a whole loaded tree,
 * top down. Visit walks the tree in preorder, and that walk drives essential serialization and the
 * nested-question search. File methods resolve a format and dispatch to XML, JSON/YAML, binary,
 * gzip or the indented essential text form, reporting failures to an optional error reporter.
 */
namespace ObraRen.QL

{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using Evvidor.Onion;
    using Evvidor.Onion.Validation;
    using QExp;
[Serializable]
    [DataContract]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class ClauseBlock: Block
    {
        public ClauseBlock()
        {
            // Assigned through the property setter rather than the field so the CollectionChanged
            // handler is attached from the start; otherwise the first children added would get no
            // container, Model or change forwarding.
            Blocks = new ObservableCollection<Block>();
        }

        #region Generated Properties

		#region Identifier
	    private Guid _id;
		
        [YamlDotNet.RepresentationModel.YamlIgnore]
        [DataMember(Order=1)]        
        public override Guid Id 
        {
            get { return _id; } 
            set 
            { 
                // Setting the same Guid again returns early, so listeners see no notification that
                // changes nothing.
                if ( _id.Equals(value) ) 
                    return;
    
                _id = value; 
                OnPropertyChanged("Id"); 
            }
        }
        #endregion Identifier
	
		#region Condition
	    private Expression _Condition;
		
        [DataMember(Order=2)]        
        public Expression Condition 
        {
            get { return _Condition; } 
            set 
            { 
                // The handler is moved from the old expression to the new one, so edits inside the
                // current condition re-raise "Condition" on this block and a replaced expression
                // no longer does.
                if ( object.Equals(_Condition, value) ) 
                    return;
     			
     			// remove subscription to  _Condition
				// remove event handler
				if ( _Condition != null ) 
	            	_Condition.PropertyChanged -= ConditionOnPropertyChanged;
				
				// update value
                _Condition = value; 
				

     			// subscribe to _Condition
				// add event handler
				if ( _Condition != null ) 
	            	_Condition.PropertyChanged += ConditionOnPropertyChanged; 
		
		
                OnPropertyChanged("Condition"); 
            }
        }
        #endregion Condition
	
		#region Blocks
	    private ObservableCollection<Block> _Blocks;
		
        [DataMember(Order=3)]        
        public ObservableCollection<Block> Blocks 
        {
            get { return _Blocks; } 
            set 
            { 
                // Swapping the whole collection moves the CollectionChanged handler, but items
                // already in the new collection get no container, Model or handler, because no add
                // event fires for them.
                if ( object.Equals(_Blocks, value) ) 
                    return;
     			
     			// remove subscription to  _Blocks
				// remove event handler
				if ( _Blocks != null ) 
	            	_Blocks.CollectionChanged -= BlocksOnCollectionChanged;
				
				// update value
                _Blocks = value; 
				

     			// subscribe to _Blocks
				// add event handler
				if ( _Blocks != null ) 
	            	_Blocks.CollectionChanged += BlocksOnCollectionChanged; 
		
		
                OnPropertyChanged("Blocks"); 
            }
        }
        #endregion Blocks
	
        #endregion Generated Properties
     
        private string DebuggerDisplay { get { return string.Format("ClauseBlock: {0}", ToString()); } }
     
     
		#region Generated Parent-Child methods	
		/// <summary>
		/// Preorder walk: the action runs on this block first, then on the Condition subtree, then
		/// on each child block in list order; child blocks recurse the same way.
		/// </summary>
		public override void Visit(Action<IModelElement> action)
		{
			if ( action == null ) 
				throw new ArgumentNullException("action");
			
     		// invoke this
			action(this);
			if ( Condition != null )
				Condition.Visit(action);
			// Nested clause blocks appear in their place in the order, so a parent is always
			// visited before its descendants.
			if ( Blocks != null )
				foreach ( var next in Blocks ) 
					next.Visit(action);
			
		}
		#endregion Generated Parent-Child methods	
				#region Element retrieval
		/// <summary>
		/// A new list is built on every read, holding only direct children; adding to or removing
		/// from it leaves Blocks unchanged.
		/// </summary>
		public List<ClauseBlock> Clauses
		{
			get { return GetClauses(); }
		}
		
		/// <summary>
		/// Like Clauses, this holds direct children only and is rebuilt each read; questions inside
		/// nested clause blocks are not included, unlike GetAllNestedQuestions.
		/// </summary>
		public List<Question> Questions
		{
			get { return GetQuestions(); }
		}

		#endregion Element retrieval
		

		#region Generated Local/Global Ids
		/// <summary>
		/// The id is whatever ToString returns, so two blocks that print alike share an id in error
		/// messages.
		/// </summary>
		public override string GetLocalId() 
		{ 
			return ToString(); 
		}

		public string GetGlobalId() 
        { 
			return GetLocalId(); 
		}
		
		#endregion Generated Local/Global Ids

		#region Generated VI-VO methods
		/// <summary>
		/// Only this block's own attributes are checked; child blocks and the condition are not
		/// validated from here.
		/// </summary>
		public override void ValidateElement(IErrorReporter errorReporter)
		{
			if (errorReporter == null)
			    throw new ArgumentNullException("errorReporter");
			// Both checks run independently, so a block missing both values produces two error
			// reports.
			var globalId = GetGlobalId();
			// Attribute validation
			if ( Condition == null )
				errorReporter.ReportError(ErrorType.Error, String.Format(CultureInfo.InvariantCulture, "Condition is mandatory in ClauseBlock: {0} but has no value.", globalId), this, globalId);
			if ( string.IsNullOrEmpty(Name) )
				errorReporter.ReportError(ErrorType.Error, String.Format(CultureInfo.InvariantCulture, "Name is mandatory in ClauseBlock: {0} but has no value.", globalId), this, globalId);
		}				
		
		/// <summary>
		/// Sets the model and parent on this block and then recurses, so after one call on the root
		/// each descendant knows the shared model and its direct container.
		/// </summary>
		public override void BuildElementIndexes(IModel model, IModelElement parent) 
		{
			base.Model = model;
			base.ContainerModelElement = parent;
			// Condition is mandatory and cannot have Empty Instances
			if ( Condition != null )
				Condition.BuildElementIndexes(model, this);
			// register Blocks in the element index
			foreach ( var next in Blocks ) 
				next.BuildElementIndexes(model, this);
		}


        /// <summary>
        /// A right item of another type is ignored without a report. With TakeMine,
        /// values already set on this block are kept and only missing ones are taken from the right
        /// side.
        /// </summary>
        public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
		{
			if (errorReporter == null)
				throw new ArgumentNullException("errorReporter");

			// The cast yields null for both a null argument and a foreign type, so both cases
			// return without changes.
			var rightModel = rightItem as ClauseBlock;
			if (rightModel == null)
				return;

			// Merged in the order Condition, Blocks, Name; only the block merge receives the error
			// reporter, so problems from the list merge are reported while the scalar merges
			// report nothing.
			Condition = MergeUtils.Merge(Condition, rightModel.Condition, EMergeStrategy.TakeMine);
			MergeUtils.MergeObservableCollection<Block>(Blocks, rightModel.Blocks, EMergeStrategy.TakeMine, errorReporter);
			Name = MergeUtils.Merge(Name, rightModel.Name, EMergeStrategy.TakeMine);
		}		
		#endregion Generated VI-VO methods	
		
		#region Deserialize/Serialize
		
        /// <summary>
        /// Auto is resolved from the file name first; any value that reaches the switch without a
        /// named case, including an unresolved Auto, falls back to the essential text format.
        /// </summary>
        public static ClauseBlock DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
        {
            try
            {
            if (serializationFormat == ESerializationFormat.Auto)
                serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName); 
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
					return EssentialDeserialize(fileName);
				default:
					return EssentialDeserialize(fileName);
            }
            }
            catch (Exception e)
            {
                // With a reporter the failure becomes a Fatal report and the caller gets null;
                // without one the original exception propagates unchanged.
                if (errorReporter != null)
                {
                    errorReporter.ReportError(ErrorType.Fatal, e.Message, null, null);
                    return null; 
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Same dispatch as DeserializeFile, but a format matching no case writes nothing, and a
        /// failure with a reporter present is only reported, so the caller cannot detect it from
        /// the return.
        /// </summary>
        public void SerializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
        {
            try
            {
	            if (serializationFormat == ESerializationFormat.Auto)
	                serializationFormat = SerializationUtil.ResolveSerializationFormatFor(fileName); 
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
	            	
	            }
           	}
            catch (Exception e)
            {
                if (errorReporter != null)
                {
                    errorReporter.ReportError(ErrorType.Fatal, e.Message, null, null);
                }
                else
                    throw; 
            }
        }
    
        // XML SERIALIZATION
        public static ClauseBlock XmlDeserialize(Stream st)
        {
			return XmlDeserialize<ClauseBlock>(st);
        }

        public static ClauseBlock XmlDeserialize(string fileName)
        {
			return XmlDeserialize<ClauseBlock>(fileName);
        }


        /// <summary>
        /// The file stream and the decompressing stream are both disposed when parsing finishes,
        /// including when it throws.
        /// </summary>
        public static ClauseBlock XmlGzipDeserialize(string fileName)
        {
            using (FileStream fs = File.OpenRead(fileName))
            {
                using (Stream ss = SerializationUtil.UnGzip(fs))
                    return XmlDeserialize(ss);
            }
        }

        // BINARY SERIALIZATION
        public void BinarySerialize(Stream st)
        {
			base.BinarySerialize<ClauseBlock>(st);
        }

        public static ClauseBlock BinaryDeserialize(Stream st)
        {
			return BinaryDeserialize<ClauseBlock>(st);
        }


        public void BinarySerialize(string fileName)
        {
			base.BinarySerialize<ClauseBlock>(fileName);
        }

        public static ClauseBlock BinaryDeserialize(string fileName)
        {
			return BinaryDeserialize<ClauseBlock>(fileName);
        }

        // YAML SERIALIZATION
        public static ClauseBlock YamlDeserializeFromString(string payload)
        {
			return YamlDeserializeFromString<ClauseBlock>(payload);
        }
        
        public static ClauseBlock YamlDeserialize(string fileName)
        {
            // The whole file is read into memory and parsed with the YAML reader.
            return YamlDeserializeFromString<ClauseBlock>(File.ReadAllText(fileName));
        }
		public static ClauseBlock JsonDeserializeFromString(string payload)
        {
			// Since YAML = JSON
			return YamlDeserializeFromString<ClauseBlock>(payload); 
        }

        public static ClauseBlock JsonDeserialize(string fileName)
        { 
            // JSON text goes through the same YAML parsing path as YamlDeserialize.
            return JsonDeserializeFromString(File.ReadAllText(fileName)); 
		}

        public void JsonSerialize(string fileName)
        {
            // Writes the base class's JSON string to the file, replacing any existing content.
            File.WriteAllText(fileName, JsonSerialize());
        }
        #endregion Deserialize/Serialize

 		#region Query support
		    
        /// <summary>
        /// Combines Condition, the nested blocks in their order and Name with XOR, so two equal
        /// nested blocks do not cancel out.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCodeValue = 1;
            if (Condition != null) hashCodeValue ^= Condition.GetHashCode() * 7919;
            // Operator precedence makes each step (acc * 31) ^ hash. Example: empty Blocks gives
            // 7907; one child hashing to 5 gives 7907 * 31 = 245117, and 245117 ^ 5 = 245112.
            hashCodeValue ^= Blocks.Aggregate(7907, (acc, next) => acc * 31 ^ next.GetHashCode());
            hashCodeValue ^= (Name != null ? Name.GetHashCode() : 7883) * 7901;
            return hashCodeValue;
        }
        /// <summary>
        /// Same shape as GetHashCode with different constants, so the two values differ for the
        /// same block.
        /// </summary>
        public int GetDataHashCode()
        {
            var hashCodeValue = 1;
            if (Condition != null) hashCodeValue ^= Condition.GetHashCode() * 7879;
            hashCodeValue ^= Blocks.Aggregate(7877, (acc, next) => acc * 31 ^ next.GetHashCode());
            hashCodeValue ^= (Name != null ? Name.GetHashCode() : 7867) * 7873;
            return hashCodeValue;
        }
        /// <summary>
        /// Equal when of the same type with an equal Condition, equal blocks in the same order and
        /// the same Name.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // The GetType comparison keeps a derived type from being equal to a plain ClauseBlock
            // even when all fields match; Equals here resolves to the static helper below, which
            // handles a null Condition.
            return obj is ClauseBlock other && GetType() == other.GetType() && Equals(Condition, other.Condition) && Blocks.SequenceEqual(other.Blocks) && Name == other.Name;
        }
        
        /// <summary>
        /// Two nulls are equal and a single null is not; otherwise the virtual instance Equals
        /// decides, so the operators below follow the field-by-field comparison.
        /// </summary>
        public static bool Equals(Object obj1, Object obj2)
        {
            if (obj1 == null && obj2 == null) return true;
            if (obj1 == null || obj2 == null) return false;
            return obj1.Equals(obj2);
        }
        
        public static bool operator ==(ClauseBlock obj1, ClauseBlock obj2)
        {
            return Equals(obj1, obj2);
        }

        public static bool operator !=(ClauseBlock obj1, ClauseBlock obj2)
        {
            return !Equals(obj1, obj2);
        }
        #endregion Query support
        
        		#region Diff
		public override bool Diff(IModelElement element, IErrorReporter errorReporter)
		{
			var typedElement = element as ClauseBlock;
			if ( typedElement == null ) 
			{
				DiffUtil.ReportRightNull(this, errorReporter);
				return false;
			}
			 
			// The single & evaluates all three comparisons even after one fails, so every
			// difference is reported, not only the first; the result is true only when all three
			// match.
			return   DiffUtil.Diff(this, "Name", Name, typedElement.Name, errorReporter)
				& DiffUtil.Diff(this, "Condition", Condition, typedElement.Condition, errorReporter)
				& DiffUtil.DiffList<Block>(this, "Blocks", Blocks, typedElement.Blocks, errorReporter)
;
		}
		#endregion Diff

		#region Essential deserialize/serialize
		
		public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
        {
        	// Each element in the preorder walk appends its own record at the same indent level,
        	// so nested blocks and condition parts become separate flat records linked by serial
        	// ids.
        	this.Visit(modelElement =>
            {
                modelElement.EssentialSerializeElement(sb, indentLevel);
                return;
            }); 
        	return sb;
        }
		
		public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
        {
        	if (sb == null) 
        		throw new ArgumentNullException("sb");         
            
        	// indentLevel++ is a post-increment: the header and braces use the caller's level and
        	// the fields one deeper. Example: level 0 gives "ClauseBlock <id>" and "{" with no
        	// tabs and each field line with one tab.
        	var identTab = new String('\t', indentLevel++);
            sb.AppendFormat("{0}{1} {2}\n", identTab, "ClauseBlock", SerializationUtil.GetUniqueSerialId(this));
            sb.AppendFormat("{0}{1}\n", identTab, "{");
			             
            SerializationUtil.EssentialSerialize("Id", Id.ToString(), sb, indentLevel);
            // Condition and Blocks are written as references only; their own records come from the
            // Visit walk in EssentialSerialize.
            SerializationUtil.EssentialSerializeRef("Condition", Condition, sb, indentLevel);
            SerializationUtil.EssentialSerializeList<IModelElement>("Blocks", Blocks, sb, indentLevel);
            SerializationUtil.EssentialSerialize("Name", Name, sb, indentLevel);
            sb.AppendFormat("{0}{1}\n", identTab, "}");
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

		// Essential SERIALIZATION
        public void EssentialSerialize(Stream st)
        {
        	// Disposing the writer flushes the text and also closes the stream passed in, so the
        	// caller's stream is unusable afterwards.
        	using (StreamWriter sw = new StreamWriter(st, Encoding.UTF8))
			{
				sw.Write(this.EssentialSerialize(new StringBuilder (), 0).ToString());
			}
        }

        public void EssentialSerialize(string fileName)
        {
            using (FileStream fs = File.Create(fileName))
            { 
                this.EssentialSerialize(fs);
            }
        }
        
        public void EssentialGzipSerialize(string fileName)
        {
            using (FileStream fs = File.Create(fileName))
            {
                using (Stream ss = SerializationUtil.Gzip(fs))
                   EssentialSerialize(ss);
            }
        }

        public void EssentialGzipBase64Serialize(string filename)
        {
			// The inner using closes the gzip stream before ms.ToArray reads the buffer, so the
			// compressed data is complete when it is Base64-encoded.
			using (var ms = new MemoryStream())
            {
                using (Stream ss = SerializationUtil.Gzip(ms))
                    this.EssentialSerialize(ss);

				File.WriteAllText(filename, Convert.ToBase64String(ms.ToArray())); 
            }
        }

        public override IModelElement EssentialDeserializeFromString(string data)
        {
        	return EssentialDeserializeString(data); 
        }
        
        public static ClauseBlock EssentialDeserializeString(string payload)
        {
            // Records are parsed first and references resolved second, starting from the chosen
            // ClauseBlock record's serial id.
            var items = Form.DeserializeModelItems(payload);
            // The root is the first record written.
            var mainItem = items.Values.Where(it => it.Element is ClauseBlock).First();
            return Form.ResolveEssentialReferencesForClauseBlock(mainItem.SerializationId, items);
        }

        public static ClauseBlock EssentialDeserialize(Stream st)
        {
            using (StreamReader sr = new StreamReader(st, Encoding.UTF8))
            {
                // A throwaway instance is created only to reach the instance method; the reader's
                // disposal also closes the passed stream.
                return new ClauseBlock().EssentialDeserializeFromString(sr.ReadToEnd()) as ClauseBlock;  
            }
        }

        public static ClauseBlock EssentialDeserialize(string fileName)
        {
            using (FileStream fs = File.OpenRead(fileName))
            { 
                return EssentialDeserialize(fs); 
            }
        }

        public static ClauseBlock EssentialGzipDeserialize(string fileName)
        {
            using (FileStream fs = File.OpenRead(fileName))
            {
                using (Stream ss = SerializationUtil.UnGzip(fs))
                    return EssentialDeserialize(ss);
            }
        }
        
        public static ClauseBlock EssentialGzipBase64Deserialize(string fileName)
        {
            // The whole file is read as text and decoded from Base64 and gzip back to the
            // essential string before parsing.
            return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(File.ReadAllText(fileName))); 
        }
        
        #endregion Essential deserialize/serialize
        
        #region Generated Observer Support Code
        private void ConditionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change inside the condition is reported as a change of Condition
            // itself.
            OnPropertyChanged("Condition"); 
        }

        private void BlocksOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        	// remove the handlers from any OldItems
            if (e.OldItems != null)
            {
				// Removed children lose the property handler, container and Model, so they stop
				// raising "Blocks" here and no longer point into this tree.
				foreach (var oldModelItem in e.OldItems.Cast<Block>())
	            {
	                oldModelItem.PropertyChanged -= BlocksOnPropertyChanged;
	                oldModelItem.ContainerModelElement = null;
	                oldModelItem.Model = null;
	            }
            }
            // add handlers to the new items 
            if (e.NewItems != null)
            {
                foreach (var newModelItem in e.NewItems.Cast<Block>())
                {
                	// New children take this block as container and share its current Model; if
                	// Model is not set yet they get that unset value until BuildElementIndexes
                	// runs.
                	newModelItem.ContainerModelElement = this;
                	newModelItem.Model = Model;
                	newModelItem.PropertyChanged += BlocksOnPropertyChanged;
                }  
            }
            // Raised after the handlers are moved, so listeners reacting to "Blocks" see children
            // already linked.
            OnPropertyChanged("Blocks"); 
        }
        
        private void BlocksOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A property change on any child block is reported as a change of Blocks.
            OnPropertyChanged("Blocks"); 
        }
        #endregion
        #region Custom Code

		/// <summary>
		/// Depth-first, parent before children, and descends only through ClauseBlock children.
		/// Example: a root holding clause A, which holds clause B, yields [root, A, B].
		/// </summary>
		internal List<ClauseBlock> GetAllClauses()
		{
			var result = new List<ClauseBlock>() { this }; 
			foreach (var block in Blocks.Where(b=>b is ClauseBlock))
				result.AddRange(((ClauseBlock)block).GetAllClauses());
			return result; 
		}

		private List<ClauseBlock> GetClauses()
		{
			return Blocks.Where(b=>b is ClauseBlock).Cast<ClauseBlock>().ToList(); 
		}
		
		private List<Question> GetQuestions()
		{
			return Blocks.Where(b=>b is Question).Cast<Question>().ToList(); 
		}

		/// <summary>
		/// Only the condition's dependences are returned; those of nested blocks are not added.
		/// Without a condition a new empty list is returned, never null.
		/// </summary>
		public override IList<TermExpression> GetDependences()
		{
			if (Condition != null)
				return Condition.Dependences;
			return new List<TermExpression>(); 
		}
		
		/// <summary>
		/// Built on the preorder Visit, so questions at any depth, including any inside the
		/// Condition subtree, are collected in visit order.
		/// </summary>
		public IList<Question> GetAllNestedQuestions()
		{
			List<Question> qlist = new List<Question>(); 
			this.Visit(me=>
			{
				var q = me as Question;
				if (q != null)
					qlist.Add(q); 
			}); 
			return qlist; 
		}		

		#endregion Custom Code
    } 
}
