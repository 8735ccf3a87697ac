/*
 * Holds one node's raw property map, type text and serialization id; only Element can be set from
 * outside the assembly.
 */
using System.Collections.Generic;

namespace Evvidor.Onion
{
	public class DeserializationNodeHelper
	{
		public IDictionary<string, object> Properties { get; internal set; }
		public string TypeInfo { get; internal set; }
		public string SerializationId { get; internal set; }
		public IModelElement Element { get; set; }
	}
}
