/*
 * Focusable container for the LinePanels and TextEditors of a document, giving them shared
 * selection and clipboard behaviour. Lines and Editors are rebuilt from the visual tree on each
 * access. The selected text runs from the line of the first editor with a selection to the line of
 * the last one. Focus that enters the panel is passed to the last focused editor or else to the
 * first editor, and Ctrl+C copies the selection as plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvidor.Onion;

namespace Evvidor.Editors.Text
{
    public class DocumentPanel :
            ItemsControl
    {
        static DocumentPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentPanel), new FrameworkPropertyMetadata(typeof(DocumentPanel)));
        }

        public DocumentPanel()
        {
            this.Focusable = true;
            this.FocusVisualStyle = null;
        }

        #region Public properties

        /// <summary>
        /// A new list is built by GetAllChilds on each read; a held list goes stale once lines
        /// change.
        /// </summary>
        public List<LinePanel> Lines
        {
            get { return this.GetAllChilds<LinePanel>(); }
        }
        public List<TextEditor> Editors
        {
            get
            {
                var editors = new List<TextEditor>();
                // Lines are visited in order, so editors come in line order and, within a line, in
                // the order GetAllChilds returns them.
                this.Lines.ForEach(L => editors.AddRange(L.Editors));
                return editors;
            }
        }
        /// <summary>
        /// Set from outside this class within the assembly; it restores focus here and drives
        /// ListEditor's Delete key when nothing is selected.
        /// </summary>
        public TextEditor LastFocusedEditor { get; internal set; }
        public IEnumerable<TextEditor> SelectedEditors
        {
            get { return this.Editors.Where(E => E.SelectionLength > 0); }
        }
        public string SelectedText
        {
            get
            {
                var editors = this.Editors;
                var firstSelectedEditor = editors.FirstOrDefault(E => E.SelectionLength > 0);
                if (firstSelectedEditor == null)
                    return string.Empty;

                var lastSelectedEditor = editors.LastOrDefault(E => E.SelectionLength > 0);

                var lines = Lines;
                var from = lines.IndexOf(firstSelectedEditor.LinePanel);
                var to = lines.IndexOf(lastSelectedEditor.LinePanel);
                var text = new StringBuilder();
                // Every editor on each line in the range adds its SelectedText, which is empty
                // where it has no selection, and each line ends with a break, e.g. "ab" and "cd"
                // on two lines give "ab\r\ncd\r\n".
                for (int i = from; i <= to; i++)
                {
                    lines[i].Editors.ForEach(E => text.Append(E.SelectedText));
                    text.AppendLine();
                }

                if (text.Length <= 2)
                    return text.ToString();
                // Drops the final two-character line break, leaving "ab\r\ncd".
                return text.Remove(text.Length - 2, 2).ToString();
            }
        }

        #endregion

        #region Public methods

        public void ClearSelection()
        {
            this.Editors.ForEach(E => E.SelectNone());
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            this.Lines.ForEach(L => sb.AppendLine(L.ToString()));
            return sb.ToString();
        }

        #endregion

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Passing focus on keeps the keyboard on an editor rather than on the panel, which has
            // no focus visual.
            if (this.LastFocusedEditor != null)
                KeyboardHelper.SetFocus(this.LastFocusedEditor);

            else
            {
                var editors = this.Editors;
                if (editors.Count > 0)
                {
                    // On the first visit the caret goes to the start of the first editor.
                    editors[0].Select(0, 0);
                    KeyboardHelper.SetFocus(editors[0]);
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.Key)
            {
                case Key.C:
                    // When a ListEditor below has already marked Ctrl+C handled, this class
                    // handler is not called, so this plain-text copy runs only when no such
                    // handler did.
                    if (KeyboardHelper.IsCtrlPressed()) Clipboard.SetDataObject(this.SelectedText);
                    break;
            }
        }

    }

}
