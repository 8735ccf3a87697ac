using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;
using ProtoBuf;
using YamlDotNet.RepresentationModel;
using YamlDotNet.RepresentationModel.Serialization;
using Evvidor.Onion.Validation;

namespace Evvidor.Onion
{
    /// <summary>
    /// Base type to all models in Onion.
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public abstract class ModelElement :
        IModelElement,
        INotifyPropertyChanged
    {
        #region INotifyPropertyChanged specific
#if !(SILVERLIGHT)
        private PropertyChangedEventHandler _propertyChanged;
#endif
        private bool _changeNotificationAreSuspended;

        #endregion

        #region Core
        [XmlIgnore]
        [YamlIgnore]
        public abstract Guid Id { get; set; }
        public abstract StringBuilder EssentialSerialize(StringBuilder sb, int indentLevel);
        public abstract StringBuilder EssentialSerializeElement(StringBuilder sb, int indentLevel);

        public abstract bool Diff(IModelElement element, IErrorReporter errorReporter);

        protected ModelElement()
        {
            if (Id.Equals(Guid.Empty))
            {
                Id = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Location of file for this item.
        /// </summary>
        [YamlIgnore]
        [XmlIgnore]
        public SourceFile SourceFile
        {
            get;
            set;
        }

        /// <summary>
        /// Location of file block for this item.
        /// </summary>
        [XmlIgnore]
        [YamlIgnore]
        public SourceBlock SourceBlock { get; set; }

        /// <summary>
        /// Deep clone contents of this element.
        /// </summary>
        public T Clone<T>() where T : ModelElement
        {
            using (var serialized = new MemoryStream())
            {
                Serializer.NonGeneric.Serialize(serialized, this);
                using (var copySource = new MemoryStream(serialized.ToArray()))
                {
                    return Serializer.Deserialize<T>(copySource);
                }
            }
        }

        public ModelElement Clone()
        {
            var cloneMethod = GetType().GetMethod("Clone", 1, Type.EmptyTypes);
            var finalMethod = cloneMethod.MakeGenericMethod(GetType());
            return finalMethod.Invoke(this, null) as ModelElement;
        }

        public T Copy<T>() where T : ModelElement
        {
            var copy = Clone<T>();
            copy.Visit(mi =>
            {
                mi.Id = Guid.NewGuid();
            });
            return copy;
        }

        public ModelElement Copy()
        {
            var copyMethod = GetType().GetMethod("Copy", 1, Type.EmptyTypes);
            var finalMethod = copyMethod.MakeGenericMethod(GetType());
            return finalMethod.Invoke(this, null) as ModelElement;
        }

        /// <summary>
        /// Reference to the model this element belongs to.
        /// </summary>
        [XmlIgnore]
        [YamlIgnore]
        public IModel Model { get; set; }

        /// <summary>
        /// Reference to a model element that
        /// is a higher level container element for
        /// this model element.
        /// This reference will be automatically set for all
        /// properties wth names ending with term 'Container'
        /// when items are built'.
        /// </summary>
        [XmlIgnore]
        [YamlIgnore]
        public IModelElement ContainerModelElement { get; set; }

        public virtual string GetLocalId()
        {
            return Id.ToString();
        }

        /// <summary>
        /// Visit program elements recursively
        /// with the given action.
        /// </summary>
        public virtual void Visit(Action<IModelElement> action)
        {
        }

        public virtual void BuildElementIndexes(IModel model, IModelElement parent)
        {
        }

        public virtual void ValidateElement(IErrorReporter errorReporter)
        {
        }

        public virtual void MergeItem(IModelElement rightItem, IErrorReporter errorReporter)
        {
        }

        #endregion

        #region XML

        /// <summary>
        /// Does XML serialization to a stream. Use gzip stream
        /// to save space.
        /// </summary>
        public void XmlSerialize(Stream st)
        {
            XmlSerializer ser = new XmlSerializer(GetType());
            ser.Serialize(st, this);
        }

        /// <summary>
        /// Serializes metadata model to a file in XML.
        /// </summary>
        /// <param name="fileName"></param>
        public void XmlGzipSerialize(string fileName)
        {
            using (FileStream st = File.Create(fileName))
            {
                using (Stream zipped = SerializationUtil.Gzip(st))
                {
                    XmlSerialize(zipped);
                }
            }
        }

        /// <summary>
        /// Does XML deserialization from a stream. 
        /// Use gzip stream to save space.
        /// </summary>
        public static T XmlDeserialize<T>(Stream st) where T : IModelElement
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            return (T)ser.Deserialize(st);
        }

        /// <summary>
        /// Does XML serialization to a file. 
        /// </summary>
        public void XmlSerialize(string fileName)
        {
            var fmode = File.Exists(fileName) ? FileMode.Truncate : FileMode.CreateNew;
            using (FileStream st = new FileStream(fileName, fmode))
            {
                XmlSerialize(st);
            }
        }

        /// <summary>
        /// Deserialize object from a file. 
        /// then uses implicit type conversion to
        /// convert to right data type.
        /// </summary>
        public static T XmlDeserialize<T>(string fileName) where T : IModelElement
        {
            using (FileStream st = File.OpenRead(fileName))
            {
                T tr = XmlDeserialize<T>(st);
                SetFileNameForModel(tr, fileName);
                return tr;
            }
        }

        #endregion

        #region BinaryContract

        public void BinarySerialize<T>(Stream st) where T:ModelElement
        {
            Serializer.Serialize<T>(st, (T)this);
        }

        public static T BinaryDeserialize<T>(Stream st) where T : IModelElement
        {
            return Serializer.Deserialize<T>(st);
        }

        public void BinarySerialize<T>(string fileName) where T:ModelElement
        {
            var fmode = File.Exists(fileName) ? FileMode.Truncate : FileMode.CreateNew;
            using (FileStream st = new FileStream(fileName, fmode))
            {
                BinarySerialize<T>(st);
            }
        }

        public static T BinaryDeserialize<T>(string fileName) where T : IModelElement
        {
            using (FileStream st = File.OpenRead(fileName))
            {
                T tr = BinaryDeserialize<T>(st);
                SetFileNameForModel(tr, fileName);
                return tr;
            }
        }

        #endregion

        #region YAML

        public string YamlSerialize<T>() where T : IModelElement
        {
            var ys = new YamlSerializer(GetType(), YamlSerializerModes.Roundtrip);
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                ys.Serialize(sw, this);
                return sw.ToString();
            }
        }

        public string YamlSerialize()
        {
            var ys = new YamlSerializer(GetType(), YamlSerializerModes.Roundtrip);
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                ys.Serialize(sw, this);
                return sw.ToString();
            }
        }

        public void YamlSerialize<T>(string fileName) where T:IModelElement
        {
            var ys = new YamlSerializer(GetType(), YamlSerializerModes.Roundtrip);
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                ys.Serialize(sw, this);
                File.WriteAllText(fileName, sw.ToString(), Encoding.UTF8);
            }
        }

        public void YamlSerialize(string fileName)
        {
            var ys = new YamlSerializer(GetType(), YamlSerializerModes.Roundtrip);
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                ys.Serialize(sw, this);
                File.WriteAllText(fileName, sw.ToString(), Encoding.UTF8);
            }
        }

        public static T YamlDeserialize<T>(StringReader sr) where T:IModelElement
        {
            var ds = new YamlSerializer<T>(YamlSerializerModes.Roundtrip);
            return ds.Deserialize(sr);
        }

        public static T YamlDeserialize<T>(string fileName) where T:IModelElement
        {
            using (StringReader sr = new StringReader(File.ReadAllText(fileName)))
            {
                var ds = new YamlSerializer<T>(YamlSerializerModes.Roundtrip);
                T tr = ds.Deserialize(sr);
                SetFileNameForModel(tr, fileName);
                return tr;
            }
        }

        public static T YamlDeserializeFromString<T>(string data) where T : IModelElement
        {
            using (StringReader sr = new StringReader(data))
            {
                return YamlDeserialize<T>(sr);
            }
        }
        #endregion // YAML

        #region JSON

        public string JsonSerialize()
        {
            var ys = new YamlSerializer(GetType(), YamlSerializerModes.Roundtrip | YamlSerializerModes.JsonCompatible);
            using (StringWriter sw = new StringWriter())
            {
                ys.Serialize(sw, this);
                return sw.ToString();
            }
        }

        #endregion // JSON

        #region ESSENTIAL

        public static T EssentialDeserialize<T>(string fileName) where T : ModelElement, new()
        {
            var obj = new T();
            return obj.EssentialDeserializeFromString(File.ReadAllText(fileName)) as T;
        }

        public static T EssentialDeserializeFromString<T>(string data) where T : ModelElement, new()
        {
            T obj = new T();
            return obj.EssentialDeserializeFromString(data) as T;
        }

        virtual public IModelElement EssentialDeserializeFromString(string data)
        {
            return null;
        }

        #endregion //EssentialDeserialize


        private static void SetFileNameForModel(IModelElement modelElement, string fileName)
        {
            SourceFile finfo = new SourceFile(fileName);
            modelElement.Visit (me => 
            {
                if (me.SourceFile == null)
                {
                    me.SourceFile = finfo;
                }
            });
        }

        public IEnumerable<T> CollectChildren<T>()
        {
            List<T> accumulator = new List<T>();
            this.Visit(it => 
            {
                if (it is T)
                {
                    accumulator.Add((T)it);
                }
            });
            return accumulator;
        }

        #region INotifyPropertyChanged implementation

#if !(SILVERLIGHT)
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler previousEventHandlers;
                var changedTo = _propertyChanged;
                do
                {
                    previousEventHandlers = changedTo;
                    var desiredValue = (PropertyChangedEventHandler)Delegate.Combine(previousEventHandlers, value);
                    changedTo = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, desiredValue, previousEventHandlers);
                } while (changedTo != previousEventHandlers);
            }

            remove
            {
                PropertyChangedEventHandler previousEventHandlers;
                var changedTo = _propertyChanged;
                do
                {
                    previousEventHandlers = changedTo;
                    var desiredValue = (PropertyChangedEventHandler)Delegate.Remove(previousEventHandlers, value);
                    changedTo = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, desiredValue, previousEventHandlers);
                } while (changedTo != previousEventHandlers);
            }
        }
#endif

        public void OnPropertyChanged(string propertyName)
        {
            if (!_changeNotificationAreSuspended && _propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual void SuspendChangeNotifications()
        {
            _changeNotificationAreSuspended = true;
        }

        public virtual void ResumeChangeNotifications(string propName)
        {
            _changeNotificationAreSuspended = false;
            OnPropertyChanged(propName);
        }

        
        #endregion

    }
}
