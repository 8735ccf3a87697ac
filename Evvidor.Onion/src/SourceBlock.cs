using System;
using System.Collections.Generic;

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
			return FromOffset(LineStarts(source), offset);
		}

		/// <summary>
		/// The offset of each line's first character, ascending; the first is 0.
		/// </summary>
		public static List<int> LineStarts(string source)
		{
			var starts = new List<int> { 0 };
			for (int i = 0; i < source.Length; i++)
			{
				if (source[i] == '\n')
				{
					starts.Add(i + 1);
				}
			}
			return starts;
		}

		/// <summary>
		/// The position of the given offset, found in the line starts of its source text.
		/// </summary>
		public static SourcePosition FromOffset(List<int> lineStarts, int offset)
		{
			int line = lineStarts.BinarySearch(offset);
			if (line < 0)
			{
				line = ~line - 1;
			}
			return new SourcePosition { Line = line + 1, Column = offset - lineStarts[line] + 1, Position = offset };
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
