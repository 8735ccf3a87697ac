/*
 * Defines Style, a model element with a name, a label and an observable list of StyleDef children,
 * plus the tree operations and file formats it takes part in. Change handlers keep every child
 * pointed at this Style and its Model, and turn any edit to the list or to a child into a
 * PropertyChanged for StyleDefinitions. Visit walks the element and its children in pre-order, and
 * the essential text output and child lookups are built on that walk. DeserializeFile and
 * SerializeFile pick a reader or writer by format, resolving Auto from the file name, and either
 * report failures or rethrow them. Equality and hashing compare Name, Label and the list contents
 * in order, and ignore Id.
 */
namespace ObraRen.QLS
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Xml.Serialization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Globalization;
    using Evvidor.Onion;
    using Evvidor.Onion.Validation;
    using YamlDotNet.RepresentationModel;

    /// <summary>
    /// DataMember orders fix the field order for data-contract serialization; DebuggerDisplay
    /// points the debugger at the private summary property below.
    /// </summary>
    [Serializable]
    [DataContract]
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class Style: ModelElement,IHasGlobalId
    {
        private Guid _id;
        /// <summary>
        /// Id is excluded from YAML output and from Equals and both hash codes, so two Styles with
        /// different Ids but the same content compare equal.
        /// </summary>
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
                // Object.Equals is named explicitly so the static Style.Equals below is not
                // picked; an unchanged value returns early and raises no PropertyChanged.
                if (Object.Equals(_id, value))
                {
                    return;
                }
                _id = value;
                OnPropertyChanged(nameof(Id));
            } 
        }
        private string _Name;
        [DataMember(Order = 2)]
        public string Name
        { 
            get 
            { 
                return _Name; 
            } 
            set
            { 
                if (Object.Equals(_Name, value))
                {
                    return;
                }
                _Name = value;
                OnPropertyChanged(nameof(Name));
            } 
        }
        private string _Label;
        [DataMember(Order = 3)]
        public string Label
        { 
            get 
            { 
                return _Label; 
            } 
            set
            { 
                if (Object.Equals(_Label, value))
                {
                    return;
                }
                _Label = value;
                OnPropertyChanged(nameof(Label));
            } 
        }
        private ObservableCollection<StyleDef> _StyleDefinitions;
        [DataMember(Order = 4)]
        public ObservableCollection<StyleDef> StyleDefinitions
        { 
            get 
            { 
                return _StyleDefinitions; 
            } 
            // Replacing the collection moves the CollectionChanged subscription from the old
            // instance to the new one, so the old list no longer drives this Style's
            // notifications.
            set
            { 
                if (Object.Equals(_StyleDefinitions, value))
                {
                    return;
                }
                // Unhooking first stops a collection that has been swapped out from still raising
                // change events on this Style.
                if (_StyleDefinitions != null)
                {
                    _StyleDefinitions.CollectionChanged -= StyleDefinitionsOnCollectionChanged;
                }
                _StyleDefinitions = value;
                // A null assignment leaves no subscription; later code that enumerates
                // StyleDefinitions directly, such as BuildElementIndexes and the hash codes,
                // expects a non-null list.
                if (_StyleDefinitions != null)
                {
                    _StyleDefinitions.CollectionChanged += StyleDefinitionsOnCollectionChanged;
                }
                OnPropertyChanged(nameof(StyleDefinitions));
            } 
        }

        /// <summary>
        /// The nq specifier in DebuggerDisplay shows this text without surrounding quotes.
        /// </summary>
        private string DebuggerDisplay
        {
            get { return string.Format("Style: {0}", ToString()); }
        }

        public Style()
        {
            // Assigning through the property rather than the field is what attaches the
            // CollectionChanged handler to the initial empty list.
            StyleDefinitions = new ObservableCollection<StyleDef>();
        }

        /// <summary>
        /// Pre-order walk: the action sees this Style first, then each StyleDef in list order, and
        /// each StyleDef passes the action on through its own Visit.
        /// </summary>
        public override void Visit(Action<IModelElement> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            action(this);
            if (StyleDefinitions != null)
            {
                foreach (var item in StyleDefinitions)
                {
                    item.Visit(action);
                }
            }
        }

        /// <summary>
        /// Each read builds a new List from CollectChildren, so adding to or removing from the
        /// result does not change the model.
        /// </summary>
        public List<QuestionStyle> AllQuestionStyles
        {
            get
            {
                return CollectChildren< QuestionStyle>().ToList();
            }
        }

        public List<SectionStyle> AllSectionStyles
        {
            get
            {
                return CollectChildren< SectionStyle>().ToList();
            }
        }


        /// <summary>
        /// Local and global ids are both just Name, so an unnamed Style has a null or empty id in
        /// error messages and lookups.
        /// </summary>
        public override String GetLocalId()
        {
            return Name;
        }

        public String GetGlobalId()
        {
            return Name;
        }



        /// <summary>
        /// A missing reporter throws at once; otherwise validation problems are reported rather
        /// than thrown.
        /// </summary>
        public override void ValidateElement(IErrorReporter errorReporter)
        {
            if (errorReporter == null)
            {
                throw new ArgumentNullException(nameof(errorReporter));
            }
            var globalId = GetGlobalId();

            
            // Null and empty names both fail; since globalId is the Name itself, the message then
            // shows an empty id.
            if ( string.IsNullOrEmpty( Name))
            {
                errorReporter.ReportError(ErrorType.Error, string.Format(CultureInfo.InvariantCulture, "Name is mandatory in Style: {0} but has no value.", globalId), this, globalId);
            }
        }

        /// <summary>
        /// Must run after the tree is built or loaded: it records the owning model and parent here,
        /// then passes this Style as the parent to each StyleDef.
        /// </summary>
        public override void BuildElementIndexes(IModel model, IModelElement parent)
        {
            this.Model = model;
            this.ContainerModelElement = parent;
            
            // Throws if StyleDefinitions was set to null.
            foreach (var styleDefinition in StyleDefinitions)
            {
                styleDefinition.BuildElementIndexes(model, this);
            }
        }

        /// <summary>
        /// Merges a right-hand element into this one in place; the reporter is required even when
        /// nothing ends up merged.
        /// </summary>
        public override void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
        {
            if (errorReporter == null)
            {
                throw new ArgumentNullException(nameof(errorReporter));
            }
            var modelElement = rightItem as Style;
            // A right item that is not a Style is ignored without any report.
            if (modelElement == null)
            {
                return;
            }
                
            // Name and Label use the Overwrite strategy through MergeUtils; the assignments go
            // through the setters, so changes raise PropertyChanged.
            this.Name = MergeUtils.Merge(Name, modelElement.Name, EMergeStrategy.Overwrite);
            this.Label = MergeUtils.Merge(Label, modelElement.Label, EMergeStrategy.Overwrite);
            // The list is merged into the existing collection rather than replaced, so its change
            // handlers stay attached and merged items get parented by the CollectionChanged
            // handler.
            MergeUtils.MergeObservableCollection(this.StyleDefinitions, modelElement.StyleDefinitions, EMergeStrategy.Overwrite, errorReporter);
        }


        /// <summary>
        /// Reads a Style from a file in the given format; with a reporter, any exception becomes a
        /// Fatal report and the result is null.
        /// </summary>
        public static Style DeserializeFile(String fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
        {
            try
            {
                // Auto is resolved from the file name before dispatch.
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
                    // Essential, and any value without its own case, falls back to the essential
                    // text reader.
                    default:
                        return EssentialDeserialize(fileName);                        
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is reported; no element or id is attached.
                if (errorReporter != null)
                {
                    errorReporter.ReportError(ErrorType.Fatal, ex.Message, null, null);
                    return null;
                }
                // Without a reporter the exception is rethrown with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Mirrors DeserializeFile: Auto is resolved from the file name, and a reporter turns
        /// failures into Fatal reports instead of exceptions.
        /// </summary>
        public void SerializeFile(String fileName, ESerializationFormat serializationFormat, IErrorReporter errorReporter)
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
                    // Auto is still listed in case the resolver hands it back; values with no case
                    // here write nothing.
                    case ESerializationFormat.Auto:
                    case ESerializationFormat.Essential:
                        EssentialSerialize(fileName);
                        break;
                }
            }
            catch (Exception ex)
            {
                if (errorReporter != null)
                {
                    errorReporter.ReportError(ErrorType.Fatal, ex.Message, null, null);
                    return;
                }
                throw;
            }
        }


        #region Xml Serialization
        public static Style XmlDeserialize(Stream st)
        {
            return XmlDeserialize<Style>(st);
        }
               
        public static Style XmlDeserialize(String fileName)
        {
            return XmlDeserialize<Style>(fileName);
        }        
               
        /// <summary>
        /// Both streams are disposed on return, after the XML reader has consumed the decompressed
        /// data.
        /// </summary>
        public static Style XmlGzipDeserialize(String fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
                using (Stream unzipped = SerializationUtil.UnGzip(stream))
                {
                    return XmlDeserialize(unzipped);
                }
        }
        #endregion Xml Serialization

        #region Binary Serialization 
        public void BinarySerialize(Stream st)
        {
            BinarySerialize<Style>(st);
        }

        public static Style BinaryDeserialize(Stream st)
        {
            return BinaryDeserialize<Style>(st);
        }

        public void BinarySerialize(String fileName)
        {
            BinarySerialize<Style>(fileName);
        }

        public static Style BinaryDeserialize(String fileName)
        {
            return BinaryDeserialize<Style>(fileName);
        }

        #endregion Binary Serialization

        #region Yaml Serialization
        /// <summary>
        /// YAML helpers only read; the YAML writer, like XmlSerialize, is reached from
        /// SerializeFile through members not defined in this class.
        /// </summary>
        public static Style YamlDeserializeFromString(String payload)
        {
            return YamlDeserializeFromString<Style>(payload);
        }
        
        public static Style YamlDeserialize(String fileName)
        {
            return YamlDeserializeFromString<Style>(File.ReadAllText(fileName));                     
        }        
        #endregion Yaml Serialization

        #region Json Serialization
        /// <summary>
        /// JSON text is parsed by the YAML reader.
        /// </summary>
        public static Style JsonDeserializeFromString(String payload)
        {
            return YamlDeserializeFromString<Style>(payload);
        }

        public static Style JsonDeserialize(String fileName)
        {
            return JsonDeserializeFromString(File.ReadAllText(fileName));
        }

        public void JsonSerialize(String fileName)
        {
            File.WriteAllText(fileName, JsonSerialize());
        }
        #endregion Json Serialization

        #region Base methods
        /// <summary>
        /// Nulls are replaced by fixed constants so a missing Name or Label still changes the hash;
        /// each part is multiplied by a prime and combined with XOR.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 1;
            hash = hash ^ ((Name != null ? Name.GetHashCode() : 7907) * 7919);
            hash = hash ^ ((Label != null ? Label.GetHashCode() : 7883) * 7901);
            // Because * binds tighter than ^, each step is (acc * 31) ^ itemHash: an empty list
            // yields the seed 7879, and a single item with hash h yields 244249 ^ h, so order
            // matters, as in SequenceEqual.
            hash = hash ^ StyleDefinitions.Aggregate(7879, (acc, next) => acc * 31 ^ next.GetHashCode());
            return hash;
        }
        
        /// <summary>
        /// Covers the same fields as GetHashCode with different constants, so its values differ
        /// from GetHashCode for the same content.
        /// </summary>
        public int GetDataHashCode()
        {
            int hash = 1;
            hash = hash ^ ((Name != null ? Name.GetHashCode() : 7873) * 7877);
            hash = hash ^ ((Label != null ? Label.GetHashCode() : 7853) * 7867);
            hash = hash ^ StyleDefinitions.Aggregate(7841, (acc, next) => acc * 31 ^ next.GetHashCode());
            return hash;
        }         
        
        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a plain Style;
        /// lists must hold equal items in the same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Style other && GetType() == other.GetType() && Name == other.Name && Label == other.Label && StyleDefinitions.SequenceEqual(other.StyleDefinitions);
        }
        
        /// <summary>
        /// Two nulls are equal and a single null is not; otherwise the instance Equals above
        /// decides.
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
        /// Both operators go through the static Equals, so comparing with null does not call a
        /// method on a null reference.
        /// </summary>
        public static bool operator ==(Style obj1, Style obj2)
        {
            return Equals(obj1, obj2);
        }

        public static bool operator !=(Style obj1, Style obj2)
        {
            return !Equals(obj1, obj2);
        }

        /// <summary>
        /// Returns true only when nothing differs; a non-Style counterpart is reported as missing
        /// on the right side.
        /// </summary>
        public override bool Diff(IModelElement element, IErrorReporter errorReporter)
        {
            Style other = element as Style;           
            if (other == null)
            {
                DiffUtil.ReportRightNull(this, errorReporter);
                return false;
            }
            // The non-short-circuit & runs all three comparisons, so every difference is reported
            // even after the first one fails.
            return DiffUtil.Diff(this, nameof(Name), this.Name, other.Name, errorReporter)
            & DiffUtil.Diff(this, nameof(Label), this.Label, other.Label, errorReporter)
            & DiffUtil.DiffList(this, nameof(StyleDefinitions), this.StyleDefinitions, other.StyleDefinitions, errorReporter);
        }

        #endregion Base methods

        #region Essential Serialization
        /// <summary>
        /// Runs EssentialSerializeElement on this Style and every descendant, in Visit order, all
        /// at the same indent level.
        /// </summary>
        public override StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel)
        {
            
            Visit(modelElement => {               
                modelElement.EssentialSerializeElement(sb, indentLevel);
            });
            return sb;
        }

        /// <summary>
        /// Writes one block: a header with the type name and a unique serial id, then the fields
        /// indented one level deeper, inside braces.
        /// </summary>
        public override StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel)
        {
            if (sb == null)
            {
                throw new ArgumentNullException(nameof(sb));
            }
            // Post-increment: the header and braces use the incoming level, and the fields use one
            // more; level 0 gives an untabbed header and fields with one tab.
            var indent = new String('\t', indentLevel++);
            // The serial id written here is the handle the reader uses to resolve references
            // between blocks.
            sb.AppendFormat("{0}{1} {2}\n", indent, nameof(Style), SerializationUtil.GetUniqueSerialId(this));
            sb.AppendFormat("{0}{{\n", indent);
            SerializationUtil.EssentialSerialize(nameof(Id), Id.ToString(), sb, indentLevel);
            SerializationUtil.EssentialSerialize(nameof(Name), Name, sb, indentLevel);
            SerializationUtil.EssentialSerialize(nameof(Label), Label, sb, indentLevel);
            // Children go through the list helper here; their full blocks come from the Visit walk
            // in EssentialSerialize.
            SerializationUtil.EssentialSerializeList<IModelElement>(nameof(StyleDefinitions), StyleDefinitions, sb, indentLevel);
            sb.AppendFormat("{0}}}\n", indent);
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
            // Disposing the StreamWriter flushes the text and also closes the stream it was given,
            // which is why the gzip and file callers need no separate flush.
            using (var sw = new StreamWriter(st, Encoding.UTF8))
            {
                sw.Write(EssentialSerialize(new StringBuilder(), 0).ToString());
            }
        }
        
        public void EssentialSerialize(string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                EssentialSerialize(stream);
            }
        }
        
        /// <summary>
        /// The zipped stream wraps the file stream, and EssentialSerialize closes it when the
        /// writer is disposed.
        /// </summary>
        public void EssentialGzipSerialize(string fileName)
        {
            using (FileStream stream = File.Create(fileName))
                using (Stream zipped = SerializationUtil.Gzip(stream))
                {
                    EssentialSerialize(zipped);
                }
        }
        
        public void EssentialGzipBase64Serialize(string filename)
        {
            Stream gZipStream;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The gzip stream is closed before the buffer is read, so all compressed bytes are
                // in memoryStream when ToArray runs.
                using (gZipStream = SerializationUtil.Gzip(memoryStream))
                {
                    EssentialSerialize(gZipStream);
                }
                // MemoryStream.ToArray still returns its bytes even if the stream has already been
                // closed.
                File.WriteAllText(filename, Convert.ToBase64String(memoryStream.ToArray()));
            }
        }
        
        public override IModelElement EssentialDeserializeFromString(string data)
        {
            return EssentialDeserializeString(data);
        }
        
        /// <summary>
        /// Parses all blocks into a map keyed by serial id, picks the first Style block as the
        /// root, and resolves references from that root.
        /// </summary>
        public static Style EssentialDeserializeString(string payload)
        {              
                var items = FormStyle.DeserializeModelItems(payload);            
                // First throws if the payload contains no Style block; under DeserializeFile that
                // is reported or rethrown like any other failure.
                var mainItem = items.Values.Where(it => it.Element is Style).First();
                return FormStyle.ResolveEssentialReferencesForStyle(mainItem.SerializationId, items);        
        }

        public static Style EssentialDeserialize(Stream st)
        {
            using (StreamReader streamReader = new StreamReader(st, Encoding.UTF8))
            {
                // A throwaway instance is created only to reach the instance override; the string
                // is decoded as UTF-8.
                return new Style().EssentialDeserializeFromString(streamReader.ReadToEnd()) as Style;
            }

        }
        
        public static Style EssentialDeserialize(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return EssentialDeserialize(stream);
            }
        }
        
        public static Style EssentialGzipDeserialize(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
                using (Stream unzipped = SerializationUtil.UnGzip(stream))
                {
                    return EssentialDeserialize(unzipped);
                }
        }
        
        /// <summary>
        /// The file holds base64 text of gzipped essential text; both layers are undone into a
        /// string before parsing.
        /// </summary>
        public static Style EssentialGzipBase64Deserialize(string fileName)
        {
            return EssentialDeserializeString(SerializationUtil.UnB64GzipAsString(File.ReadAllText(fileName)));
        }
        #endregion Essential Serialization

        /// <summary>
        /// Keeps children wired to this Style: removed items are unsubscribed and detached from
        /// container and model, added items are adopted and subscribed.
        /// </summary>
        private void StyleDefinitionsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
                        // OldItems is null for actions that carry no removed items, in which case
                        // nothing is detached.
                        if (e.OldItems != null)
                        {
                            foreach (StyleDef removedItem in e.OldItems.Cast<StyleDef>())
                            {
                                removedItem.PropertyChanged -= StyleDefinitionsOnPropertyChanged;
                                removedItem.ContainerModelElement = null;
                                removedItem.Model = null;
                            }
                        } 
                        if (e.NewItems != null)
                        {
                            foreach (StyleDef newItem in e.NewItems.Cast<StyleDef>())
                            {
                                newItem.ContainerModelElement = this;
                                // New items receive whatever Model this Style has now, which stays
                                // null until BuildElementIndexes has set it.
                                newItem.Model = Model;
                                newItem.PropertyChanged += StyleDefinitionsOnPropertyChanged;
                            }
                        }
                        // Raised after detaching and attaching, so listeners see children that are
                        // already rewired.
                        OnPropertyChanged(nameof(StyleDefinitions));
        }        

        /// <summary>
        /// Any property change on a child is raised as a change of StyleDefinitions on this Style.
        /// </summary>
        private void StyleDefinitionsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(StyleDefinitions));
        }


    }
}
