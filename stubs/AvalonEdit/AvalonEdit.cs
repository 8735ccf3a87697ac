// Stand-in for the AvalonEdit code editor (ICSharpCode.AvalonEdit), which no registry here serves.
// It keeps only the members obraRen calls: the editor is a plain text box; its text view asks the
// background renderers to draw over the text (the error markers); highlighting definitions are
// read and registered, and foldings computed and kept, but neither is drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
	public class TextEditorOptions
	{
	}

	/// <summary>
	/// The editor: a text box whose Document follows its text.
	/// </summary>
	public class TextEditor : TextBox
	{
		public TextEditor()
		{
			AcceptsReturn = true;
			AcceptsTab = true;
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			Document = new TextDocument();
			Options = new TextEditorOptions();
			TextArea = new TextArea(this);
			Loaded += (sender, e) => AdornerLayer.GetAdornerLayer(this)?.Add(TextArea.TextView.Layer);
		}

		public TextDocument Document { get; private set; }
		public TextArea TextArea { get; private set; }
		public TextEditorOptions Options { get; private set; }
		public IHighlightingDefinition SyntaxHighlighting { get; set; }
		public bool ShowLineNumbers { get; set; }

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			Document.Text = Text;
			base.OnTextChanged(e);
			TextArea.TextView.Redraw();
		}
	}

	public class TextArea
	{
		internal TextArea(TextEditor editor)
		{
			Document = editor.Document;
			TextView = new TextView(editor);
		}

		public TextDocument Document { get; private set; }
		public TextView TextView { get; private set; }
		public IIndentationStrategy IndentationStrategy { get; set; }
	}
}

namespace ICSharpCode.AvalonEdit.Document
{
	public interface ITextSource
	{
		int TextLength { get; }
		char GetCharAt(int offset);
	}

	public class TextDocument : ITextSource
	{
		private string _text = string.Empty;

		public string Text
		{
			get { return _text; }
			set { _text = value ?? string.Empty; }
		}

		public int TextLength { get { return _text.Length; } }

		public char GetCharAt(int offset)
		{
			return _text[offset];
		}

		/// <summary>
		/// The offset of a line and column, both counted from 1.
		/// </summary>
		public int GetOffset(int line, int column)
		{
			int offset = 0;
			for (int current = 1; current < line; current++)
			{
				int next = _text.IndexOf('\n', offset);
				if (next < 0) throw new ArgumentOutOfRangeException("line", line, "The document has fewer lines.");
				offset = next + 1;
			}
			// The column is clamped only to the end of the whole text, so a column past the end of
			// its line runs into the next line. AvalonEdit clamps it to the end of that line, and
			// a column below 1 to the line's start.
			return Math.Min(offset + column - 1, _text.Length);
		}
	}
}

namespace ICSharpCode.AvalonEdit.Rendering
{
	/// <summary>
	/// Draws over the text of the view.
	/// </summary>
	public interface IBackgroundRenderer
	{
		void Draw(TextView textView, DrawingContext drawingContext);
	}

	/// <summary>
	/// Changes how text is shown; the stand-in shows plain text.
	/// </summary>
	public interface IVisualLineTransformer
	{
	}

	public class TextView
	{
		private readonly TextEditor _editor;

		internal TextView(TextEditor editor)
		{
			_editor = editor;
			BackgroundRenderers = new List<IBackgroundRenderer>();
			LineTransformers = new List<IVisualLineTransformer>();
			Services = new ServiceContainer();
			Layer = new RenderLayer(this, editor);
		}

		public IList<IBackgroundRenderer> BackgroundRenderers { get; private set; }
		public IList<IVisualLineTransformer> LineTransformers { get; private set; }
		public ServiceContainer Services { get; private set; }
		public TextDocument Document { get { return _editor.Document; } }
		internal Adorner Layer { get; private set; }

		public void Redraw()
		{
			Layer.InvalidateVisual();
		}

		/// <summary>
		/// The rectangles the characters of a span take, one per line.
		/// </summary>
		public IEnumerable<Rect> GetRectsForSegment(int offset, int length)
		{
			var rects = new List<Rect>();
			int end = Math.Min(offset + length, _editor.Text.Length);
			for (int i = Math.Max(offset, 0); i < end; i++)
			{
				var first = _editor.GetRectFromCharacterIndex(i);
				var last = _editor.GetRectFromCharacterIndex(i, true);
				var rect = new Rect(first.TopLeft, new Point(Math.Max(last.Right, first.Right), first.Bottom));
				if (rects.Count > 0 && Math.Abs(rects[rects.Count - 1].Top - rect.Top) < 0.5)
					rects[rects.Count - 1] = Rect.Union(rects[rects.Count - 1], rect);
				else
					rects.Add(rect);
			}
			return rects.Where(r => !r.IsEmpty);
		}

		private sealed class RenderLayer : Adorner
		{
			private readonly TextView _view;

			public RenderLayer(TextView view, UIElement editor) : base(editor)
			{
				_view = view;
				IsHitTestVisible = false;
			}

			protected override void OnRender(DrawingContext drawingContext)
			{
				foreach (var renderer in _view.BackgroundRenderers)
					renderer.Draw(_view, drawingContext);
			}
		}
	}
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
	public interface IHighlightingDefinition
	{
		string Name { get; }
	}

	public interface IHighlightingDefinitionReferenceResolver
	{
	}

	public class HighlightingManager : IHighlightingDefinitionReferenceResolver
	{
		private static readonly HighlightingManager instance = new HighlightingManager();
		private readonly Dictionary<string, IHighlightingDefinition> _definitions = new Dictionary<string, IHighlightingDefinition>();

		public static HighlightingManager Instance { get { return instance; } }

		/// <summary>
		/// Registers the definition under its name and for each file extension.
		/// </summary>
		public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
		{
			_definitions[name] = highlighting;
			foreach (var extension in extensions ?? new string[0])
				_definitions[extension] = highlighting;
		}
	}
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
	public static class HighlightingLoader
	{
		private sealed class Definition : IHighlightingDefinition
		{
			public string Name { get; set; }
		}

		/// <summary>
		/// Reads a syntax definition: its root element must be SyntaxDefinition.
		/// </summary>
		public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
		{
			var document = new XmlDocument();
			document.Load(reader);
			var root = document.DocumentElement;
			if (root == null || root.LocalName != "SyntaxDefinition")
				throw new XmlException("A syntax definition starts with a SyntaxDefinition element.");
			return new Definition { Name = root.GetAttribute("name") };
		}
	}
}

namespace ICSharpCode.AvalonEdit.Folding
{
	public class NewFolding
	{
		public NewFolding(int startOffset, int endOffset)
		{
			StartOffset = startOffset;
			EndOffset = endOffset;
		}

		public int StartOffset { get; set; }
		public int EndOffset { get; set; }
	}

	/// <summary>
	/// Keeps the foldings of a text area.
	/// </summary>
	public class FoldingManager
	{
		private FoldingManager()
		{
			Foldings = new List<NewFolding>();
		}

		public IList<NewFolding> Foldings { get; private set; }

		/// <summary>
		/// The text area is ignored and nothing is drawn. AvalonEdit installs a folding margin on
		/// it.
		/// </summary>
		public static FoldingManager Install(TextArea textArea)
		{
			return new FoldingManager();
		}

		public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
		{
			// firstErrorOffset is ignored here. AvalonEdit keeps existing foldings that start
			// after that offset.
			Foldings = newFoldings.ToList();
		}
	}

	public abstract class AbstractFoldingStrategy
	{
		public abstract IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset);

		public void UpdateFoldings(FoldingManager manager, TextDocument document)
		{
			int firstErrorOffset;
			var foldings = CreateNewFoldings(document, out firstErrorOffset);
			manager.UpdateFoldings(foldings, firstErrorOffset);
		}
	}
}

namespace ICSharpCode.AvalonEdit.Indentation
{
	public interface IIndentationStrategy
	{
	}
}

namespace ICSharpCode.AvalonEdit.Indentation.CSharp
{
	public class CSharpIndentationStrategy : IIndentationStrategy
	{
		public CSharpIndentationStrategy(TextEditorOptions options)
		{
		}
	}
}
