using System;

namespace Evvidor.Onion.Parsing
{
	public enum EncodingClass
	{
		unicode = 0,
	}

	public enum UnicodeDetection
	{
		FirstCharIsAscii = 2,
	}

	/// <summary>
	/// Thrown by Fatal once its message is written; it ends the parse.
	/// </summary>
	public class PegException : Exception
	{
		public PegException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// A node of the parse tree: the rule id, the matched span [posBeg_, posEnd_) of the source,
	/// the first child, the next sibling and the parent.
	/// </summary>
	public class PegNode
	{
		public int id_;
		public PegNode child_;
		public PegNode next_;
		public PegNode parent_;
		public int posBeg_;
		public int posEnd_;
		internal PegNode lastChild_;

		public PegNode(PegNode parent, int id, int posBeg)
		{
			parent_ = parent;
			id_ = id;
			posBeg_ = posBeg;
			posEnd_ = posBeg;
		}

		/// <summary>
		/// The first direct child with the given rule id, or null.
		/// </summary>
		public PegNode GetFirstChildOfType(int id)
		{
			for (var node = child_; node != null; node = node.next_)
			{
				if (node.id_ == id) return node;
			}
			return null;
		}

		/// <summary>
		/// The first of the following siblings with the given rule id, or null.
		/// </summary>
		public PegNode FirstBrotherWithType(int id)
		{
			for (var node = next_; node != null; node = node.next_)
			{
				if (node.id_ == id) return node;
			}
			return null;
		}
	}
}
