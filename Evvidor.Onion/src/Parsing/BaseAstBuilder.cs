using System.Collections.Generic;

namespace Evvidor.Onion.Parsing
{
	/// <summary>
	/// Builds model elements from a parse tree of the source text.
	/// </summary>
	public abstract class BaseAstBuilder
	{
		protected readonly string Filename;
		protected readonly string SourceData;
		private readonly List<int> _lineStarts;

		protected BaseAstBuilder(string filename, string sourceData)
		{
			Filename = filename;
			SourceData = sourceData;
			_lineStarts = SourcePosition.LineStarts(sourceData);
		}

		public abstract IModelElement BuildTree(PegNode node);

		/// <summary>
		/// Records on the element the file and the span of source text the node matched.
		/// </summary>
		protected void BuildSpan(IModelElement element, PegNode node)
		{
			element.SourceFile = new SourceFile(Filename);
			element.SourceBlock = new SourceBlock
			{
				Start = SourcePosition.FromOffset(_lineStarts, node.posBeg_),
				End = SourcePosition.FromOffset(_lineStarts, node.posEnd_),
			};
		}

		/// <summary>
		/// The node's text without surrounding white space; null for no node.
		/// </summary>
		protected string BuildStringTrimmed(PegNode node)
		{
			if (node == null) return null;
			return SourceData.Substring(node.posBeg_, node.posEnd_ - node.posBeg_).Trim();
		}

		protected Token BuildToken(PegNode node)
		{
			var token = new Token { Value = BuildStringTrimmed(node) };
			BuildSpan(token, node);
			return token;
		}

		/// <summary>
		/// Builds firstNode and each following sibling whose rule id is a key of filter, and adds
		/// them to the collection.
		/// </summary>
		protected void BuildAndCollect<T>(ICollection<T> collection, PegNode firstNode, IDictionary<int, object> filter)
		{
			for (var node = firstNode; node != null; node = node.next_)
			{
				if (filter.ContainsKey(node.id_))
				{
					collection.Add((T)BuildTree(node));
				}
			}
		}
	}
}
