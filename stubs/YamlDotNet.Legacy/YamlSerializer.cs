// Stand-in for the YamlSerializer API of early YamlDotNet releases
// (YamlDotNet.RepresentationModel.Serialization and the [YamlIgnore] attribute beside it), which
// no served YamlDotNet has any more. It keeps only the members the model framework calls and hands
// the work on to the served YamlDotNet: read-write properties are written, [YamlIgnore] ones are
// not, and an object whose type differs from the declared one carries a "$type" key, so that it
// reads back as the same type, in YAML and in JSON alike.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.BufferedDeserialization.TypeDiscriminators;
using YamlDotNet.Serialization.EventEmitters;
using YamlDotNet.Serialization.ObjectGraphVisitors;

namespace YamlDotNet.RepresentationModel
{
	/// <summary>
	/// The property is neither written nor read.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class YamlIgnoreAttribute : Attribute
	{
	}
}

namespace YamlDotNet.RepresentationModel.Serialization
{
	[Flags]
	public enum YamlSerializerModes
	{
		None = 0,
		/// <summary>What is written reads back as the same objects.</summary>
		Roundtrip = 1,
		/// <summary>Written as JSON.</summary>
		JsonCompatible = 2,
	}

	public class YamlSerializer
	{
		private const string TypeKey = "$type";
		private readonly Type _serializedType;
		private readonly YamlSerializerModes _mode;

		public YamlSerializer(Type serializedType, YamlSerializerModes mode)
		{
			_serializedType = serializedType;
			_mode = mode;
		}

		public void Serialize(TextWriter output, object o)
		{
			var builder = new SerializerBuilder()
				.WithTypeInspector(inner => new RoundtripTypeInspector(inner))
				.WithEventEmitter(next => new TypeKeyEmitter(next));
			if ((_mode & YamlSerializerModes.JsonCompatible) != 0)
			{
				builder = builder.JsonCompatible().DisableAliases();
			}
			builder.Build().Serialize(output, o, _serializedType);
		}

		public object Deserialize(TextReader input)
		{
			var allowed = new HashSet<System.Reflection.Assembly>();
			for (var t = _serializedType; t != null; t = t.BaseType)
			{
				allowed.Add(t.Assembly);
			}
			var deserializer = new DeserializerBuilder()
				.WithTypeInspector(inner => new RoundtripTypeInspector(inner))
				.IgnoreUnmatchedProperties()
				.WithTypeDiscriminatingNodeDeserializer(o => o.AddTypeDiscriminator(new TypeKeyDiscriminator(allowed)))
				.Build();
			return deserializer.Deserialize(input, _serializedType);
		}

		private static string NameOf(Type type)
		{
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		/// <summary>
		/// Only properties that can be read back, and are not marked [YamlIgnore].
		/// </summary>
		private sealed class RoundtripTypeInspector : ITypeInspector
		{
			private readonly ITypeInspector _inner;

			public RoundtripTypeInspector(ITypeInspector inner)
			{
				_inner = inner;
			}

			public IEnumerable<IPropertyDescriptor> GetProperties(Type type, object container)
			{
				return _inner.GetProperties(type, container)
					.Where(p => p.CanWrite && p.GetCustomAttribute<YamlIgnoreAttribute>() == null);
			}

			public IPropertyDescriptor GetProperty(Type type, object container, string name, bool ignoreUnmatched, bool caseInsensitivePropertyMatching)
			{
				var property = GetProperties(type, container).FirstOrDefault(p => p.Name == name);
				if (property == null && !ignoreUnmatched)
				{
					throw new YamlDotNet.Core.YamlException("Property '" + name + "' not found on type '" + type.FullName + "'.");
				}
				return property;
			}

			public string GetEnumName(Type enumType, string name)
			{
				return _inner.GetEnumName(enumType, name);
			}

			public string GetEnumValue(object enumValue)
			{
				return _inner.GetEnumValue(enumValue);
			}
		}

		/// <summary>
		/// Writes the "$type" key first in a mapping whose object is not of its declared type.
		/// </summary>
		private sealed class TypeKeyEmitter : ChainedEventEmitter
		{
			public TypeKeyEmitter(IEventEmitter next) : base(next)
			{
			}

			public override void Emit(MappingStartEventInfo eventInfo, IEmitter emitter)
			{
				base.Emit(eventInfo, emitter);
				var source = eventInfo.Source;
				if (source.Type != source.StaticType)
				{
					base.Emit(new ScalarEventInfo(new ObjectDescriptor(TypeKey, typeof(string), typeof(string))), emitter);
					base.Emit(new ScalarEventInfo(new ObjectDescriptor(NameOf(source.Type), typeof(string), typeof(string))), emitter);
				}
			}
		}

		/// <summary>
		/// Reads the "$type" key of a mapping; only types of the serialized type's assemblies.
		/// </summary>
		private sealed class TypeKeyDiscriminator : ITypeDiscriminator
		{
			private readonly HashSet<System.Reflection.Assembly> _allowed;

			public TypeKeyDiscriminator(HashSet<System.Reflection.Assembly> allowed)
			{
				_allowed = allowed;
			}

			public Type BaseType { get { return typeof(object); } }

			public bool TryDiscriminate(IParser buffer, out Type suggestedType)
			{
				suggestedType = null;
				Scalar key;
				ParsingEvent value;
				if (buffer.TryFindMappingEntry(s => s.Value == TypeKey, out key, out value) && value is Scalar)
				{
					var type = Type.GetType(((Scalar)value).Value, false);
					if (type != null && _allowed.Contains(type.Assembly))
					{
						suggestedType = type;
						return true;
					}
				}
				return false;
			}
		}
	}

	public class YamlSerializer<T> : YamlSerializer
	{
		public YamlSerializer(YamlSerializerModes mode) : base(typeof(T), mode)
		{
		}

		public new T Deserialize(TextReader input)
		{
			return (T)base.Deserialize(input);
		}
	}
}
