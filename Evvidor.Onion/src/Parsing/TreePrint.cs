using System.IO;

namespace Evvidor.Onion.Parsing
{
	/// <summary>
	/// Prints a parse tree, one line per node: indented by depth, the rule name, then the matched
	/// text cut to the column width.
	/// </summary>
	public class TreePrint
	{
		public delegate string GetNodeName(PegNode node);

		private readonly TextWriter _writer;
		private readonly string _src;
		private readonly int _colWidth;
		private readonly GetNodeName _getNodeName;
		private readonly bool _showPositions;

		public TreePrint(TextWriter writer, string src, int colWidth, GetNodeName getNodeName, bool showPositions)
		{
			_writer = writer;
			_src = src;
			_colWidth = colWidth;
			_getNodeName = getNodeName;
			_showPositions = showPositions;
		}

		/// <summary>
		/// Prints node, its following siblings and all their children; the lines start with
		/// indent spaces and two more for each level.
		/// </summary>
		public void PrintTree(PegNode node, int indent, int level)
		{
			for (; node != null; node = node.next_)
			{
				var line = new string(' ', indent + 2 * level) + _getNodeName(node);
				if (_showPositions)
				{
					line += string.Format(" [{0},{1})", node.posBeg_, node.posEnd_);
				}
				var text = _src.Substring(node.posBeg_, node.posEnd_ - node.posBeg_).Replace("\r", " ").Replace("\n", " ");
				line += ": " + text;
				_writer.WriteLine(line.Length > _colWidth ? line.Substring(0, _colWidth) : line);
				PrintTree(node.child_, indent, level + 1);
			}
		}
	}
}
