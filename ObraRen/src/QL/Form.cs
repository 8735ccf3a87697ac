// ReSharper disable All
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using YamlDotNet.RepresentationModel;
using Evvidor.Onion;
using Evvidor.Onion.Validation;
namespace ObraRen.QL {
/// <summary>
/// Form model element: a name plus an ordered, observable list of blocks. It validates, merges,
/// diffs, hashes and reads or writes itself in several formats. Reading the essential text format
/// rebuilds the object tree by resolving references between flat records. Collection-change
/// handlers keep each block's container and model links in step with the list.
/// </summary>
[System.Serializable]
[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Generated code.")]
[DataContractAttribute]
[DebuggerDisplay("{DebuggerDisplay,nq}")]
public class Form : Model, IHasGlobalId
{
	/// <summary>
	/// Assigns through the Blocks setter, not the field, so the collection-changed handler is
	/// attached from the start. Blocks added later then get their container and model links set.
	/// </summary>
	public Form()
	{
		Blocks = new System.Collections.ObjectModel.ObservableCollection<Block>();
			
	}
	
	/// <summary>
	/// Backing field for Id. It is written by the setter below and by DeserializeModelItem through
	/// the same setter.
	/// </summary>
	private System.Guid _id;
	/// <summary>
	/// Id is the first data-contract member but is left out of YAML output by YamlIgnoreAttribute.
	/// </summary>
	[DataMemberAttribute(Order=1)]
	[YamlIgnoreAttribute]
	public override Guid Id
	{
		get { return _id; }
		set
		{
			// Assigning an equal value returns early, so listeners see PropertyChanged only for
			// real changes.
			if (Object.Equals(_id, value)) return;
			_id = value;
			OnPropertyChanged("Id");
		}
	}

	/// <summary>
	/// Backing field for Name. Name doubles as both the local and the global id and is the one
	/// field ValidateElement requires.
	/// </summary>
	private string _Name;
	[DataMemberAttribute(Order=2)]
	public string Name
	{
		get { return _Name; }
		set
		{
			if (Object.Equals(_Name, value)) return;
			_Name = value;
			OnPropertyChanged("Name");
		}
	}

	/// <summary>
	/// Backing field for Blocks. The setter moves the collection-changed subscription from the old
	/// list to the new one.
	/// </summary>
	private System.Collections.ObjectModel.ObservableCollection<Block> _Blocks;
	[DataMemberAttribute(Order=3)]
	public System.Collections.ObjectModel.ObservableCollection<Block> Blocks
	{
		get { return _Blocks; }
		set
		{
			// Returning early on the same list keeps the handler from being attached twice to one
			// collection.
			if (Object.Equals(_Blocks, value)) return;
			if (_Blocks!=null)
			{
				// Detaching means later edits to the replaced list no longer touch this form.
				// Blocks already inside a newly assigned list are not re-linked here;
				// BuildElementIndexes sets their container and model.
				_Blocks.CollectionChanged -= BlocksOnCollectionChanged;
			}
			_Blocks = value;
			if (_Blocks!=null)
			{
				_Blocks.CollectionChanged += BlocksOnCollectionChanged;
			}
			OnPropertyChanged("Blocks");
		}
	}
	
	/// <summary>
	/// Read by the DebuggerDisplay attribute on the class. It prefixes ToString() with "Form: ".
	/// </summary>
	private String DebuggerDisplay { get { return String.Format("Form: {0}", ToString()); } }
	
	/// <summary>
	/// Pre-order depth-first walk. The form is passed to the action first, then each block's own
	/// Visit runs in list order. A null action throws before anything is visited.
	/// </summary>
	public override void Visit(Action<IModelElement> action)
	{
		if (action == null ) throw new ArgumentNullException("action");
		action(this);
		if (Blocks!=null)
			foreach(var x in Blocks)
				x.Visit(action);
	}
	/// <summary>
	/// Each read walks the whole tree again and returns a new list. Changes to the returned list do
	/// not affect the form.
	/// </summary>
	public System.Collections.Generic.List<ClauseBlock> AllClauses { get { return GetAllClauses(); } }
	public System.Collections.Generic.List<Question> AllQuestions { get { return GetAllQuestions(); } }
	/// <summary>
	/// Keeps only questions whose Calculation is set, in the same pre-order as AllQuestions.
	/// </summary>
	public System.Collections.Generic.List<Question> AllCalculatedQuestions { get { return GetAllQuestions().Where(q => q.Calculation != null).ToList(); } }

	/// <summary>Validate the complete model.</summary>
	public override bool ValidateModel(IErrorReporter errorReporter)
	{
	    // Every element reports into the same reporter. The result is true only if the reporter
	    // holds no errors afterwards, including errors it already held before the call. A null
	    // reporter throws from this form's ValidateElement, because Visit calls it first.
	    Visit(delegate(IModelElement modelItem)
	    {
	        modelItem.ValidateElement(errorReporter);
	    });
	    return !errorReporter.HasErrors;
	}

	/// <summary>Returns a string that represents the local id of the model element.</summary>
	public override string GetLocalId()
	{
	    // Local id is just Name, so a null Name gives a null id.
	    return this.Name;
	}
    /// <summary>Returns a string that represents the global id of the model element. This must be unique across all elements of the model.</summary>
	public string GetGlobalId()
	{
		// Global id is also Name. Uniqueness across the model therefore depends on forms having
		// distinct names.
		return this.Name;
	}

	/// <summary>Validate the state of the element and report in the given error report</summary>
	public override void ValidateElement(IErrorReporter errorReporter)
	{
		if (errorReporter == null ) throw new ArgumentNullException("errorReporter");
		// In the error branch below, Name is null or empty, so globalId is too. For example, an
		// empty Name yields the message "Name is mandatory in Form:  but has no value." with
		// nothing after the colon.
		var globalId = GetGlobalId();
			
		if (string.IsNullOrEmpty(Name))
		{
		    errorReporter.ReportError(ErrorType.Error, 
			    string.Format(CultureInfo.InvariantCulture, "Name is mandatory in Form: {0} but has no value.", globalId),
			    this, globalId);
		}
	}

	/// <summary>
	/// The form is the root: it is its own model and has no parent.
	/// </summary>
	public override void BuildModelIndexes()
	{
	    this.BuildElementIndexes(this, null);
	}

	public override void BuildElementIndexes(IModel model, IModelElement parent)
	{
	    // Sets this element's links, then recurses so each block gets this form as parent and the
	    // same model. A null Blocks list makes the foreach throw.
	    this.Model = model;
	    this.ContainerModelElement = parent;
	    foreach (var item in Blocks)
	    {
	        item.BuildElementIndexes(model, this);
	    }
	}

	/// <summary>Merge the given model into this instance.</summary>
	public override bool MergeModel(IModel rightModel, IErrorReporter errorReporter)
	{
	    // Thin wrapper over MergeItem. Success means the reporter ended without errors.
	    if (errorReporter == null) throw new ArgumentNullException("errorReporter");
	    MergeItem(rightModel, errorReporter);
	    return !errorReporter.HasErrors;
	}

	public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
	{
	    if (errorReporter == null) throw new ArgumentNullException("errorReporter");
	    // A right item that is not a Form is ignored silently: nothing is merged and nothing is
	    // reported.
	    var rightModelTyped = rightItem as Form;
	    if(rightModelTyped == null) return;
			
		// For an atomic property, we merge according to the mergeStrategy (the default is Overwrite)
		Name = MergeUtils.Merge(Name, rightModelTyped.Name, Evvidor.Onion.EMergeStrategy.Overwrite);
		// Blocks are merged into this form's existing collection with the Overwrite strategy. Any
		// conflicts go to the reporter.
		MergeUtils.MergeObservableCollection(Blocks, rightModelTyped.Blocks, Evvidor.Onion.EMergeStrategy.Overwrite, errorReporter);
	}

	/// <summary>
	/// Reads a form from a file in the given format. Auto is first resolved from the file name. Any
	/// exception is reported as Fatal with a null result when a reporter is given; otherwise it is
	/// rethrown with its stack kept.
	/// </summary>
	public static Form DeserializeFile(string fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
	{
	    try
	    {
	        // Auto must be resolved before the switch so that, for example, a name the resolver
	        // maps to Xml reaches the Xml branch.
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
            
                // Auto can still arrive here if the resolver returns it. In that case, like any
                // unlisted value, the file is read as essential text.
                case ESerializationFormat.Auto:
                case ESerializationFormat.Essential:

                    return EssentialDeserialize(fileName);

                default:
                    return EssentialDeserialize(fileName);

            }
	    }
	    catch(Exception ex)
	    {
	        // With a reporter, the message is reported and the method falls through to return
	        // null. Without one, "throw;" rethrows the original exception.
	        if(errorReporter != null) 
	           errorReporter.ReportError(ErrorType.Fatal, ex.Message, null, null);
   			else throw;
			return null;
	    }
	}

	/// <summary>
	/// Writes this form to a file in the given format, with the same Auto resolution and error
	/// handling as DeserializeFile. There is no default case, so a format value not listed here
	/// writes nothing and raises no error.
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

                case ESerializationFormat.Auto:
                case ESerializationFormat.Essential:

                    EssentialSerialize(fileName);
                    break;
            }
	    }
		catch(Exception ex)
	    {
	        if(errorReporter != null) 
	           errorReporter.ReportError(ErrorType.Fatal, ex.Message, null, null);
   			else throw;
	    }
	}
	
	/// <summary>
	/// Delegates to the generic XML helper for the Form type. The stream is read but not disposed
	/// here.
	/// </summary>
	public static Form XmlDeserialize(System.IO.Stream st)
	{
		return XmlDeserialize<Form>(st);
	}

	public static Form XmlDeserialize(string fileName)
	{
		return XmlDeserialize<Form>(fileName);
	}

    /// <summary>
    /// Opens the file, wraps it in a decompressing stream and parses XML from it. The parse
    /// finishes before the using blocks dispose both streams in reverse order.
    /// </summary>
    public static Form XmlGzipDeserialize(string fileName)
    {
        using (var filestream = System.IO.File.OpenRead(fileName))
        using (var unGzipstream = SerializationUtil.UnGzip(filestream))
        {
            return XmlDeserialize(unGzipstream);
        }
    }

	/// <summary>
	/// Binary writers and readers here only pin the generic type argument to Form.
	/// </summary>
	public void BinarySerialize(System.IO.Stream st)
	{
	    BinarySerialize<Form>(st);
	}

	public static Form BinaryDeserialize(System.IO.Stream st)
	{
	    return BinaryDeserialize<Form>(st);
	}
	
	public void BinarySerialize(string fileName)
	{
	    BinarySerialize<Form>(fileName);
	}

	public static Form BinaryDeserialize(string fileName)
	{
	    return BinaryDeserialize<Form>(fileName);
	}

    /// <summary>
    /// Parses a YAML string into a Form through the generic helper.
    /// </summary>
    public static Form YamlDeserializeFromString(string payload)
    {
        return YamlDeserializeFromString<Form>(payload);
    }
    /// <summary>
	/// Deserialize the file content (YAML format) and return the object.
	/// </summary>
	/// <param name="fileName">Path and name of the file.</param>
	/// <returns>Form object corresponding to the content in file.</returns>
	public static Form YamlDeserialize(string fileName)
    {
        // Loads the whole file into memory as text before parsing.
        var yamlString = System.IO.File.ReadAllText(fileName);
        return YamlDeserializeFromString<Form>(yamlString);
    }

    public static Form JsonDeserializeFromString(string payload)
    {
        return YamlDeserializeFromString<Form>(payload);
    }
	
	/// <summary>
	/// Deserialize the file content (JSON format) and return the Form
	/// </summary>
	/// <param name="fileName">Path and name of the file.</param>
	/// <returns>Form object corresponding to the content in file.</returns>
	public static Form JsonDeserialize(string fileName)
	{
		// Reads the whole file, then hands the text to JsonDeserializeFromString.
		var jsonString = System.IO.File.ReadAllText(fileName);
		return JsonDeserializeFromString (jsonString);
	}
    
	/// <summary>
	/// Serialize the object to JSON format and write it to the given file.
	/// </summary>
	/// <param name="fileName">Path and name of the file.</param>
	public void JsonSerialize(string fileName)
	{
		// JsonSerialize() produces the text. WriteAllText creates the file or overwrites it
		// completely.
		System.IO.File.WriteAllText(fileName, JsonSerialize());
	}

	/// <summary>
	/// Hash built only from Name and the blocks in order, the same data Equals compares. So equal
	/// forms hash alike as long as block hashes follow block equality.
	/// </summary>
	public override int GetHashCode()
	{
	    // unchecked lets the multiplications wrap around instead of throwing on overflow.
	    unchecked
	    {
	        // Example with a null Name and no blocks: 1 ^ (7907 * 7919) ^ 7901, that is 1 ^
	        // 62615533 ^ 7901.
	        var result = 1;
	        {
	            // A null Name is replaced by 7907, so it still adds a fixed value before the
	            // multiply by 7919.
	            result ^= (Name != null ? Name.GetHashCode() : 7907) * 7919;
	        }
	        // The blocks are folded in their order, so two equal blocks do not cancel each other
	        // out. An empty collection contributes the seed 7901.
	        result ^= Blocks.Aggregate(7901, (acc, next) => acc * 31 ^ next.GetHashCode());
	        return result;
	    }
	}

    /// <summary>
    /// Same shape as GetHashCode but with other constants, so the two values generally differ for
    /// the same form. Both depend only on Name and Blocks.
    /// </summary>
    public int GetDataHashCode()
    {
        unchecked
        {
            var result = 1;
            {
                result ^= (Name != null ? Name.GetHashCode() : 7879) * 7883;
            }
            // Blocks are folded in their order from the seed 7877.
            result ^= Blocks.Aggregate(7877, (acc, next) => acc * 31 ^ next.GetHashCode());
            return result;
        }
    }

	/// <summary>
	/// The exact-type check makes an instance of a derived type unequal to a plain Form even with
	/// the same data. The pattern match makes null unequal.
	/// </summary>
	public override bool Equals(object obj)
	{
	    // Two forms are equal when they have the same Name and equal blocks in the same order.
	    return obj is Form other && GetType() == other.GetType() && Name == other.Name && Blocks.SequenceEqual(other.Blocks);
	}

    /// <summary>
    /// Two nulls are equal and one null is unequal; otherwise the instance Equals decides.
    /// </summary>
    public static bool Equals(object obj1, object obj2)
    {
        // Both null is checked first, so the following line only has to catch exactly one null.
        if (obj1 == null && obj2 == null) return true;
        if (obj1 == null || obj2 == null) return false;
        return obj1.Equals(obj2);
    }

	public static bool operator ==(Form obj1, Form obj2)
	{
	    // Casting obj2 to object selects the static Equals(object, object). Its null tests compare
	    // object references, so the operator never calls itself.
	    return Equals(obj1, (object)obj2);
	}

	public static bool operator !=(Form obj1, Form obj2)
	{
	    // Defined as the exact negation of ==, so the two operators always agree.
	    return !Equals(obj1, (object)obj2);
	}

    /// <summary>Reports the difference between this instance and the given element.</summary>
    public override bool Diff(IModelElement element, IErrorReporter errorReporter)
    {
        // A right side that is not a Form, or is null, is reported through DiffUtil and counts as
        // different.
        var rightModelTyped = element as Form;
        if (rightModelTyped == null)
        {
            DiffUtil.ReportRightNull(this, errorReporter);
      		return false;
      	}
      	// The non-short-circuit & makes both Name and Blocks get diffed and reported even when
      	// Name already differs.
      	return	
      		DiffUtil.Diff(this, "Name", Name, rightModelTyped.Name, errorReporter)   &
			DiffUtil.DiffList(this, "Blocks", Blocks, rightModelTyped.Blocks, errorReporter);
	}
	
	/// <summary>
	/// Keeps each block's container and model in step with list membership and relays its property
	/// changes. For a Replace, the old item is detached before the new one is attached. A Clear
	/// raises Reset with no OldItems, so this first branch does not run for cleared blocks.
	/// </summary>
	private void BlocksOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		if (e.OldItems != null)
		{
			foreach(Block obj in e.OldItems)
			{
				obj.PropertyChanged -= BlocksOnPropertyChanged;
				// Clearing both links stops a removed block from pointing back at this form or its
				// model.
				obj.ContainerModelElement = null;
				obj.Model = null;
			}
		}
		if (e.NewItems != null)
		{
			foreach(Block obj in e.NewItems)
			{
				obj.ContainerModelElement = this;
				// Copies the form's current Model at the time of the add. If Model changes later,
				// BuildElementIndexes is what pushes the new value down.
				obj.Model = this.Model;
				obj.PropertyChanged += BlocksOnPropertyChanged;
			}
		}
		// Any add, remove, move or replace is surfaced to listeners as a change of the Blocks
		// property.
		OnPropertyChanged("Blocks");
	}

	/// <summary>
	/// A property change inside any attached block is also reported as a Blocks change on the form.
	/// </summary>
	private void BlocksOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		OnPropertyChanged("Blocks");
	}
	
		/// <summary>Serialize using the DPS essential representation of models.</summary>
	public override System.Text.StringBuilder EssentialSerialize(System.Text.StringBuilder sb, int indentLevel)
	{
		// Each visited element appends its own record at the same indent level. The output is a
		// flat sequence of records, the form first, with nesting expressed only through
		// references.
		this.Visit((modelElement) => modelElement.EssentialSerializeElement(sb,indentLevel));
		return sb;
	}

	/// <summary>Serialize using the DPS essential representation of models.</summary>
	public override System.Text.StringBuilder EssentialSerializeElement(System.Text.StringBuilder sb, int indentLevel)
	{
		if (sb == null ) throw new ArgumentNullException("sb");
		
		// The post-increment makes the header and braces use the caller's level and the properties
		// one level deeper. For example, level 0 gives an untabbed header and properties written
		// at level 1.
		var Indent = new String('\t', indentLevel++);
		
		// The header holds the type name and a serial id. The reader later keys records by that id
		// and resolves references through it.
		sb.AppendFormat("{0}{1} {2}\n", Indent, "Form", SerializationUtil.GetUniqueSerialId(this));
		sb.AppendFormat("{0}{1}\n", Indent, "{");
		SerializationUtil.EssentialSerialize("Id", this.Id.ToString(), sb, indentLevel);
		SerializationUtil.EssentialSerialize("Name", Name, sb, indentLevel);
		// Blocks are written as a list under "Blocks". ResolveEssentialReferencesForForm reads
		// exactly this property name back.
		SerializationUtil.EssentialSerializeList<IModelElement>("Blocks", Blocks, sb, indentLevel);

		sb.AppendFormat("{0}{1}\n", Indent, "}");
		
		return sb;
	}
	
	public string EssentialSerialize()
	{
		// Fresh builder at indent level 0 for the whole tree.
		return EssentialSerialize(new System.Text.StringBuilder(), 0).ToString();
	}

	public string EssentialSerialize(int indentLevel)
	{
		return EssentialSerialize(new System.Text.StringBuilder(), indentLevel).ToString();
	}

	public void EssentialSerialize(System.IO.Stream st)
	{
		// Disposing the StreamWriter also closes the stream passed in, so the caller's stream is
		// unusable after this call.
		using(var stWriter = new System.IO.StreamWriter(st, System.Text.Encoding.UTF8))
		{
			stWriter.Write(EssentialSerialize(new System.Text.StringBuilder(),0).ToString());
		}
	}

	public void EssentialSerialize(string fileName)
	{
		// File.Create truncates an existing file before the text is written.
		using(var fst = System.IO.File.Create(fileName))
		{
			this.EssentialSerialize(fst);
		}
	}

    public void EssentialGzipSerialize(string fileName)
    {
        // The compressing stream wraps the file, so the essential text goes through compression on
        // its way to disk.
        using (var filestream = System.IO.File.Create(fileName))
        using (var gzipstream = SerializationUtil.Gzip(filestream))
        {
            EssentialSerialize(gzipstream);
        }
    }

    public void EssentialGzipBase64Serialize(string filename)
    {
        // The inner using ends before ToArray so the compressed bytes are complete.
        // MemoryStream.ToArray still works if the stream was closed along the way.
        using (var memstream = new System.IO.MemoryStream())
        {
            using (var gzipstream = SerializationUtil.Gzip(memstream))
            {
                EssentialSerialize(gzipstream);
            }
            // The whole compressed payload is stored as one Base64 text line, and any existing
            // file is overwritten.
            System.IO.File.WriteAllText(filename, System.Convert.ToBase64String(memstream.ToArray()));
        }
    }
    	
	/// <summary>
	/// Essential deserialize the Form from the given string.
	/// </summary>
	/// <returns>Deserialized object.</returns>
	public override IModelElement EssentialDeserializeFromString(string data)
	{
		// Ignores this instance's own data and returns a newly built form from the given text.
		return EssentialDeserializeString(data);
	}
	
	/// <summary>
	/// Essential deserialize the Form from the given string.
	/// </summary>
	/// <returns>Deserialized object.</returns>
	public static Form EssentialDeserializeString(string payload)
	{
		// Parses every record into a dictionary keyed by serial id. Elements get their scalar
		// values here; references are still unresolved.
		var items = DeserializeModelItems(payload);
		// The root is the first record written.
		var mainItem = items.Values.Where(it => it.Element is Form).First();
		// Resolving from the root fills in references down the whole reachable tree.
		return ResolveEssentialReferencesForForm(mainItem.SerializationId, items);
	}
	
	/// <summary>
	/// Links blocks into the form. Blocks are filled only when the record lists them and the
	/// collection is still empty, so a second call does not add them again.
	/// </summary>
	internal static Form ResolveEssentialReferencesForForm(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		var model = (Form)dic[serializationId].Element;
		var properties = dic[serializationId].Properties;

		if (properties.ContainsKey("Blocks") && model.Blocks.Count == 0)
		{
			// ResolveReferenceList maps the stored ids to already built elements. Cast<Block>
			// throws InvalidCastException if any of them is not a Block.
			model.Blocks.AddRange(SerializationUtil.ResolveReferenceList((string)properties["Blocks"], dic).Cast<Block>().ToList());
			// Each referenced block is then resolved in turn so its own references are filled.
			foreach(var it in SerializationUtil.GetRefs((string)properties["Blocks"]))
			{
			    ResolveEssentialReferencesForBlock(it, dic);
			}
		}
		return model;
	}
	
	/// <summary>
	/// Dispatches on the runtime type. Blocks that are neither Question nor ClauseBlock carry no
	/// references and come back unchanged.
	/// </summary>
	internal static Block ResolveEssentialReferencesForBlock(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
    {
        var modelItem = (Block)dic[serializationId].Element;
        if(modelItem is Question) return ResolveEssentialReferencesForQuestion(serializationId, dic);
    	if(modelItem is ClauseBlock) return ResolveEssentialReferencesForClauseBlock(serializationId, dic);
        return modelItem;
    }
	
	/// <summary>
	/// A question's only reference is its Calculation expression.
	/// </summary>
	internal static Question ResolveEssentialReferencesForQuestion(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		var model = (Question)dic[serializationId].Element;
		var properties = dic[serializationId].Properties;

		// The null check skips a Calculation that is already set, so a record reached twice is not
		// resolved again.
		if (properties.ContainsKey("Calculation") && model.Calculation == null)
		{
			model.Calculation = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Calculation"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["Calculation"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}
		return model;
	}
	
	/// <summary>
	/// A clause block holds a Condition expression and nested Blocks. Recursing through
	/// ResolveEssentialReferencesForBlock resolves clause trees of any depth.
	/// </summary>
	internal static ClauseBlock ResolveEssentialReferencesForClauseBlock(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		var model = (ClauseBlock)dic[serializationId].Element;
		var properties = dic[serializationId].Properties;

		if (properties.ContainsKey("Condition") && model.Condition == null)
		{
			model.Condition = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Condition"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["Condition"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}

		// Same guard as for the form: nested blocks are added only while the list is still empty.
		if (properties.ContainsKey("Blocks") && model.Blocks.Count == 0)
		{
			model.Blocks.AddRange(SerializationUtil.ResolveReferenceList((string)properties["Blocks"], dic).Cast<Block>().ToList());
			foreach(var it in SerializationUtil.GetRefs((string)properties["Blocks"]))
			{
			    ResolveEssentialReferencesForBlock(it, dic);
			}
		}
		return model;
	}
	
	/// <summary>
	/// Dispatches on the expression's runtime type. The first matching check wins, and types not
	/// listed are returned as they are.
	/// </summary>
	internal static ObraRen.QExp.Expression ResolveEssentialReferencesForExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
    {
        var modelItem = (ObraRen.QExp.Expression)dic[serializationId].Element;
        if(modelItem is ObraRen.QExp.BinaryExpression) return ResolveEssentialReferencesForBinaryExpression(serializationId, dic);
    	if(modelItem is ObraRen.QExp.UnaryExpression) return ResolveEssentialReferencesForUnaryExpression(serializationId, dic);
    	if(modelItem is ObraRen.QExp.ParentesisExpression) return ResolveEssentialReferencesForParentesisExpression(serializationId, dic);
    	if(modelItem is ObraRen.QExp.TermExpression) return ResolveEssentialReferencesForTermExpression(serializationId, dic);
    	if(modelItem is ObraRen.QExp.LiteralExpression) return ResolveEssentialReferencesForLiteralExpression(serializationId, dic);
    	if(modelItem is ObraRen.QExp.NumericExpression) return ResolveEssentialReferencesForNumericExpression(serializationId, dic);
    	if(modelItem is ObraRen.QExp.BooleanLiteralExpression) return ResolveEssentialReferencesForBooleanLiteralExpression(serializationId, dic);
    	if(modelItem is ObraRen.QExp.TernaryExpression) return ResolveEssentialReferencesForTernaryExpression(serializationId, dic);
        return modelItem;
    }
	
	/// <summary>
	/// A binary expression resolves its Left and then its Right operand, each guarded so an already
	/// set side is kept.
	/// </summary>
	internal static ObraRen.QExp.BinaryExpression ResolveEssentialReferencesForBinaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		var model = (ObraRen.QExp.BinaryExpression)dic[serializationId].Element;
		var properties = dic[serializationId].Properties;

		if (properties.ContainsKey("Left") && model.Left == null)
		{
			model.Left = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Left"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["Left"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}

		if (properties.ContainsKey("Right") && model.Right == null)
		{
			model.Right = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Right"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["Right"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}
		return model;
	}
	
	/// <summary>
	/// A unary expression has a single InnerExpression reference.
	/// </summary>
	internal static ObraRen.QExp.UnaryExpression ResolveEssentialReferencesForUnaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		var model = (ObraRen.QExp.UnaryExpression)dic[serializationId].Element;
		var properties = dic[serializationId].Properties;

		if (properties.ContainsKey("InnerExpression") && model.InnerExpression == null)
		{
			model.InnerExpression = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["InnerExpression"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["InnerExpression"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}
		return model;
	}
	
	/// <summary>
	/// A parenthesised expression also has one InnerExpression, resolved the same way as the unary
	/// case.
	/// </summary>
	internal static ObraRen.QExp.ParentesisExpression ResolveEssentialReferencesForParentesisExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		var model = (ObraRen.QExp.ParentesisExpression)dic[serializationId].Element;
		var properties = dic[serializationId].Properties;

		if (properties.ContainsKey("InnerExpression") && model.InnerExpression == null)
		{
			model.InnerExpression = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["InnerExpression"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["InnerExpression"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}
		return model;
	}
	
	/// <summary>
	/// Term, literal, numeric and boolean expressions have no references, so these resolvers only
	/// cast the stored element.
	/// </summary>
	internal static ObraRen.QExp.TermExpression ResolveEssentialReferencesForTermExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		return (ObraRen.QExp.TermExpression)dic[serializationId].Element;
	}
	
	internal static ObraRen.QExp.LiteralExpression ResolveEssentialReferencesForLiteralExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		return (ObraRen.QExp.LiteralExpression)dic[serializationId].Element;
	}
	
	internal static ObraRen.QExp.NumericExpression ResolveEssentialReferencesForNumericExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		return (ObraRen.QExp.NumericExpression)dic[serializationId].Element;
	}
	
	internal static ObraRen.QExp.BooleanLiteralExpression ResolveEssentialReferencesForBooleanLiteralExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		return (ObraRen.QExp.BooleanLiteralExpression)dic[serializationId].Element;
	}
	
	/// <summary>
	/// A ternary expression resolves Condition, PositiveExpression and NegativeExpression in that
	/// order, each only if still null.
	/// </summary>
	internal static ObraRen.QExp.TernaryExpression ResolveEssentialReferencesForTernaryExpression(string serializationId, IDictionary<string, DeserializationNodeHelper> dic)
	{
		var model = (ObraRen.QExp.TernaryExpression)dic[serializationId].Element;
		var properties = dic[serializationId].Properties;

		if (properties.ContainsKey("Condition") && model.Condition == null)
		{
			model.Condition = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["Condition"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["Condition"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}

		if (properties.ContainsKey("PositiveExpression") && model.PositiveExpression == null)
		{
			model.PositiveExpression = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["PositiveExpression"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["PositiveExpression"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}

		if (properties.ContainsKey("NegativeExpression") && model.NegativeExpression == null)
		{
			model.NegativeExpression = (ObraRen.QExp.Expression)SerializationUtil.ResolveReference((string)properties["NegativeExpression"], dic);
			foreach(var it in SerializationUtil.GetRefs((string)properties["NegativeExpression"]))
			{
			    ResolveEssentialReferencesForExpression(it, dic);
			}
		}
		return model;
	}
	
	/// <summary>
	/// Essential deserialize the Form from the given stream.
	/// </summary>
	public static Form EssentialDeserialize(System.IO.Stream st)
	{
		// Reads the whole stream as UTF-8 text. Disposing the reader also closes the stream passed
		// in.
		using(var stReader = new System.IO.StreamReader(st, System.Text.Encoding.UTF8))
		{
			// A throwaway Form is used only to reach the instance parse method. The "as" cast
			// gives null rather than throwing if the result is not a Form.
			return new Form().EssentialDeserializeFromString(stReader.ReadToEnd()) as Form;
		}
	}

	/// <summary>
	/// Essential deserialize the Form from the given file.
	/// </summary>
	public static Form EssentialDeserialize(string fileName)
	{
		// The using without braces still disposes the file after the returned form is fully built.
		using(var fst = System.IO.File.OpenRead(fileName))
			return EssentialDeserialize(fst);
	}

    public static Form EssentialGzipDeserialize(string fileName)
    {
        using (var filestream = System.IO.File.OpenRead(fileName))
        using (var gzipstream = SerializationUtil.UnGzip(filestream))
        {
            return EssentialDeserialize(gzipstream);
        }
    }

    public static Form EssentialGzipBase64Deserialize(string fileName)
    {
        // The file holds Base64 text. UnB64GzipAsString decodes and decompresses it back into
        // essential text before parsing.
        var b64String = System.IO.File.ReadAllText(fileName);
        return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(b64String));
    }
    
	/// <summary>
	/// Splits the payload into record strings, parses each one and builds its element from type
	/// name and properties. For a duplicate serial id, the first record is kept and later ones are
	/// dropped. An unknown type name still adds a node, with a null Element.
	/// </summary>
	internal static IDictionary<string, DeserializationNodeHelper> DeserializeModelItems(string payload)
	{
		var dic = new Dictionary<string, DeserializationNodeHelper>();
	
		foreach(var modelItemStr in SerializationUtil.EssentialTokenizer(payload))
		{
			var node = SerializationUtil.ParseEssentialObject(modelItemStr);
			node.Element = DeserializeModelItem(node.TypeInfo, node.Properties);
			if(!dic.ContainsKey(node.SerializationId))
				dic.Add(node.SerializationId, node);
		}
		
		return dic;
	}
	
	/// <summary>
	/// Builds one element from its type name and scalar properties only; references are set later
	/// by the resolvers. Missing keys leave defaults, and Guid.Parse throws FormatException on a
	/// malformed Id.
	/// </summary>
	internal static IModelElement DeserializeModelItem(string typeName, IDictionary<string, object> dic)
	{
		switch(typeName)
		{
			case "Form":
			{
				var model = new Form();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("Name")) 
	 			{
					// Convert.ToString turns a null value into an empty string, so a record
					// holding a null Name yields "" rather than null.
					model.Name = System.Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
				}
				return model;
			}

			case "Block":
			{
				var model = new Block();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("Name")) 
	 			{
					model.Name = System.Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
				}
				return model;
			}

			case "Question":
			{
				var model = new Question();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("Label")) 
	 			{
					model.Label = System.Convert.ToString(dic["Label"], CultureInfo.InvariantCulture);
				}
	 			if(dic.ContainsKey("Type")) 
	 			{
					model.Type = System.Convert.ToString(dic["Type"], CultureInfo.InvariantCulture);
				}
	 			if(dic.ContainsKey("Name")) 
	 			{
					model.Name = System.Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
				}
				return model;
			}

			case "ClauseBlock":
			{
				var model = new ClauseBlock();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("Name")) 
	 			{
					model.Name = System.Convert.ToString(dic["Name"], CultureInfo.InvariantCulture);
				}
				return model;
			}

			case "Expression":
			{
				var model = new ObraRen.QExp.Expression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
				if(dic.ContainsKey("Type")) 
	 			{
					// For expressions, a null Type is kept as null explicitly, unlike the string
					// properties above, which become "".
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

			case "BinaryExpression":
			{
				var model = new ObraRen.QExp.BinaryExpression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("Operator")) 
	 			{
					model.Operator = System.Convert.ToString(dic["Operator"], CultureInfo.InvariantCulture);
				}
				if(dic.ContainsKey("Type")) 
	 			{
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

			case "UnaryExpression":
			{
				var model = new ObraRen.QExp.UnaryExpression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("Operator")) 
	 			{
					model.Operator = System.Convert.ToString(dic["Operator"], CultureInfo.InvariantCulture);
				}
				if(dic.ContainsKey("Type")) 
	 			{
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

			case "ParentesisExpression":
			{
				var model = new ObraRen.QExp.ParentesisExpression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
				if(dic.ContainsKey("Type")) 
	 			{
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

			case "TermExpression":
			{
				var model = new ObraRen.QExp.TermExpression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("Identifier")) 
	 			{
					model.Identifier = System.Convert.ToString(dic["Identifier"], CultureInfo.InvariantCulture);
				}
				if(dic.ContainsKey("Type")) 
	 			{
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

			case "LiteralExpression":
			{
				var model = new ObraRen.QExp.LiteralExpression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("Literal")) 
	 			{
					model.Literal = System.Convert.ToString(dic["Literal"], CultureInfo.InvariantCulture);
				}
				if(dic.ContainsKey("Type")) 
	 			{
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

			case "NumericExpression":
			{
				var model = new ObraRen.QExp.NumericExpression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("StringValue")) 
	 			{
					model.StringValue = System.Convert.ToString(dic["StringValue"], CultureInfo.InvariantCulture);
				}
				if(dic.ContainsKey("Type")) 
	 			{
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

			case "BooleanLiteralExpression":
			{
				var model = new ObraRen.QExp.BooleanLiteralExpression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
	 			if(dic.ContainsKey("StringValue")) 
	 			{
					model.StringValue = System.Convert.ToString(dic["StringValue"], CultureInfo.InvariantCulture);
				}
				if(dic.ContainsKey("Type")) 
	 			{
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

			case "TernaryExpression":
			{
				var model = new ObraRen.QExp.TernaryExpression();
				if(dic.ContainsKey("Id")) 
				{
	               	model.Id = Guid.Parse(System.Convert.ToString(dic["Id"], CultureInfo.InvariantCulture));
	 			}
				if(dic.ContainsKey("Type")) 
	 			{
					model.Type = dic["Type"] != null ? Convert.ToString(dic["Type"], CultureInfo.InvariantCulture) : null;
				}
				return model;
			}

            // Unknown type names yield null, which DeserializeModelItems stores as the node's
            // Element.
            default:
                return null;
		}
	}

	/// <summary>
	/// Pre-order collection, so an outer clause always comes before the clauses nested inside it.
	/// </summary>
	internal System.Collections.Generic.List<ClauseBlock> GetAllClauses()
	{
		var clauses = new System.Collections.Generic.List<ClauseBlock>();
		Visit(me =>
		{
			if (me is ClauseBlock)
				clauses.Add(me as ClauseBlock);
		});
		return clauses;
	}

	/// <summary>
	/// Questions are gathered in the same pre-order walk, in document order.
	/// </summary>
	internal System.Collections.Generic.List<Question> GetAllQuestions()
	{
		var questions = new System.Collections.Generic.List<Question>();
		Visit(me =>
		{
			if (me is Question)
				questions.Add(me as Question);
		});
		return questions;
	}

	/// <summary>
	/// Walks the whole tree without stopping early, so when names repeat the last match in
	/// pre-order is returned. Returns null when no question has the name; comparison is ordinal and
	/// case-sensitive.
	/// </summary>
	public Question GetQuestion(string name)
	{
		Question result = null;
		Visit(me =>
		{
			if (me is Question && (me as Question).Name == name)
				result = me as Question;
		});
		return result;
	}

	/// <summary>
	/// Overwrites the name of every ClauseBlock with a counter in pre-order. For example, clause A
	/// holding clause B, followed by clause C, gives A "block0", B "block1", C "block2". Other
	/// block kinds keep their names.
	/// </summary>
	public void NameBlocks()
	{
		var counter = 0;
		Visit(me =>
		{
			var clause = me as ClauseBlock;
			if (clause != null)
				clause.Name = "block" + counter++;
		});
	}

	/// <summary>
	/// Ast has no DataMember attribute, so data-contract serialization skips it. It also takes no
	/// part in Equals, hashing or the essential format.
	/// </summary>
	public object Ast { get; set; }
    }
}
