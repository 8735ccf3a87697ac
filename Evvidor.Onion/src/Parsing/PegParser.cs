using System.IO;

namespace Evvidor.Onion.Parsing
{
	/// <summary>
	/// Runtime of the generated PEG parsers: each grammar rule is a method that returns true on a
	/// match and advances the position; a rule built with TreeNT adds a node to the parse tree.
	/// </summary>
	public abstract class PegBaseParser
	{
		public delegate bool Matcher();

		protected int pos_;
		protected TextWriter errOut_;
		// Holds the top level nodes as its children.
		private PegNode top_;
		// The node whose children are being matched.
		private PegNode parent_;

		protected PegBaseParser(TextWriter errOut)
		{
			errOut_ = errOut;
			ResetTree();
		}

		protected void ResetTree()
		{
			pos_ = 0;
			top_ = new PegNode(null, -1, 0);
			parent_ = top_;
		}

		public virtual string GetRuleNameFromId(int id)
		{
			return "Rule" + id;
		}

		public virtual void GetProperties(out EncodingClass encoding, out UnicodeDetection detection)
		{
			encoding = EncodingClass.unicode;
			detection = UnicodeDetection.FirstCharIsAscii;
		}

		/// <summary>
		/// The first top level node; after a failed parse, what was built up to the failure.
		/// </summary>
		public PegNode GetRoot()
		{
			return top_.child_;
		}

		public void SetErrorDestination(TextWriter errOut)
		{
			errOut_ = errOut;
		}

		/// <summary>
		/// Matches m as the rule with the given id: a node spanning the match, with the nodes of
		/// the match as its children.
		/// </summary>
		public bool TreeNT(int id, Matcher m)
		{
			var parent = parent_;
			var lastChild = parent.lastChild_;
			int pos = pos_;
			var node = new PegNode(parent == top_ ? null : parent, id, pos);
			Append(parent, node);
			parent_ = node;
			bool matched = m();
			parent_ = parent;
			if (!matched)
			{
				Restore(pos, parent, lastChild);
				return false;
			}
			node.posEnd_ = pos_;
			return true;
		}

		/// <summary>
		/// Matches m; on a failure the position and the tree are as before.
		/// </summary>
		public bool And(Matcher m)
		{
			var parent = parent_;
			var lastChild = parent.lastChild_;
			int pos = pos_;
			if (m()) return true;
			Restore(pos, parent, lastChild);
			return false;
		}

		/// <summary>
		/// True where m does not match here; consumes nothing either way.
		/// </summary>
		public bool Not(Matcher m)
		{
			var parent = parent_;
			var lastChild = parent.lastChild_;
			int pos = pos_;
			bool matched = m();
			Restore(pos, parent, lastChild);
			return !matched;
		}

		public bool Option(Matcher m)
		{
			And(m);
			return true;
		}

		public bool OptRepeat(Matcher m)
		{
			int pos;
			do
			{
				pos = pos_;
			}
			while (And(m) && pos_ > pos);
			return true;
		}

		public bool PlusRepeat(Matcher m)
		{
			if (!And(m)) return false;
			return OptRepeat(m);
		}

		/// <summary>
		/// Writes "&lt;line,col&gt;FATAL:message" for the current position and ends the parse.
		/// </summary>
		public bool Fatal(string message)
		{
			var position = SourcePosition.FromOffset(GetSource(), pos_);
			if (errOut_ != null)
			{
				errOut_.WriteLine("<{0},{1}>FATAL:{2}", position.Line, position.Column, message);
			}
			throw new PegException(message);
		}

		protected abstract string GetSource();

		private static void Append(PegNode parent, PegNode node)
		{
			if (parent.lastChild_ == null) parent.child_ = node;
			else parent.lastChild_.next_ = node;
			parent.lastChild_ = node;
		}

		private void Restore(int pos, PegNode parent, PegNode lastChild)
		{
			pos_ = pos;
			parent.lastChild_ = lastChild;
			if (lastChild == null) parent.child_ = null;
			else lastChild.next_ = null;
		}
	}

	/// <summary>
	/// A PEG parser over a string.
	/// </summary>
	public class PegCharParser : PegBaseParser
	{
		protected string src_;

		public PegCharParser() : this(string.Empty, null)
		{
		}

		public PegCharParser(string src, TextWriter errOut) : base(errOut)
		{
			src_ = src ?? string.Empty;
		}

		/// <summary>
		/// Starts again on a new text: position and tree are reset.
		/// </summary>
		public void SetSource(string src)
		{
			src_ = src ?? string.Empty;
			ResetTree();
		}

		protected override string GetSource()
		{
			return src_;
		}

		/// <summary>
		/// The given characters, in this order.
		/// </summary>
		public bool Char(params char[] chars)
		{
			if (pos_ + chars.Length > src_.Length) return false;
			for (int i = 0; i < chars.Length; i++)
			{
				if (src_[pos_ + i] != chars[i]) return false;
			}
			pos_ += chars.Length;
			return true;
		}

		/// <summary>
		/// A character in one of the ranges, given as pairs of lowest and highest.
		/// </summary>
		public bool In(params char[] ranges)
		{
			if (pos_ >= src_.Length) return false;
			char c = src_[pos_];
			for (int i = 0; i + 1 < ranges.Length; i += 2)
			{
				if (c >= ranges[i] && c <= ranges[i + 1])
				{
					pos_++;
					return true;
				}
			}
			return false;
		}

		public bool OneOf(string chars)
		{
			if (pos_ >= src_.Length || chars.IndexOf(src_[pos_]) < 0) return false;
			pos_++;
			return true;
		}

		public bool Any()
		{
			if (pos_ >= src_.Length) return false;
			pos_++;
			return true;
		}
	}
}
