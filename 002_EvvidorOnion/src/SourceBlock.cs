using System;

namespace Evvidor.Onion
{
	/// <summary>
	/// A place in a source text: Line and Column count from 1, Position is the offset from 0.
	/// </summary>
	[Serializable]
	public class SourcePosition
	{
		public int Line { get; set; }
		public int Column { get; set; }
		public int Position { get; set; }

		/// <summary>
		/// The position of the given offset in the source text.
		/// </summary>
		public static SourcePosition FromOffset(string source, int offset)
		{
			var result = new SourcePosition { Line = 1, Column = 1, Position = offset };
			for (int i = 0; i < offset && i < source.Length; i++)
			{
				if (source[i] == '\n')
				{
					result.Line++;
					result.Column = 1;
				}
				else
				{
					result.Column++;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// The span of source text an element was read from.
	/// </summary>
	[Serializable]
	public class SourceBlock
	{
		public SourcePosition Start { get; set; }
		public SourcePosition End { get; set; }
	}
}
