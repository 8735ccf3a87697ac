/*
 * Horizontal row of TextEditors forming one document line. When it first loads, it prepends one
 * read-only four-space editor for each level of Indent summed over its StackPanel ancestors. Its
 * index and its DocumentPanel are found through the visual tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Evvidor.Editors.Text
{
    public class LinePanel :
            StackPanel
    {
        public LinePanel()
        {
            this.Orientation = Orientation.Horizontal;
            this.Loaded += LinePanel_Loaded;
        }

        #region public properties

        public List<TextEditor> Editors
        {
            get { return this.GetAllChilds<TextEditor>(); }
        }
        /// <summary>
        /// -1 when this panel is not among the DocumentPanel's lines.
        /// </summary>
        public int LineIndex
        {
            get { return this.DocumentPanel.Lines.IndexOf(this); }
        }
        public DocumentPanel DocumentPanel
        {
            get
            {
                // Cached after the first successful lookup; a null result is looked up again on
                // the next read.
                if (documentPanel == null)
                    this.documentPanel = this.FindAncestor<DocumentPanel>();
                return this.documentPanel;
            }
        }
        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append(this.LineIndex + ": ");
            this.Editors.ForEach(E => sb.Append(E.Text + " "));
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        #region Events

        void LinePanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the panel re-enters the tree, and the flag keeps the
            // indents from being inserted twice.
            if (!isIndentsAdded)
            {
                var indents = StackPanelBehavior.GetAncestorsIndents(this);
                for (int i = 0; i < indents; i++)
                    this.Children.Insert(0, new TextEditor { Text = "    ", IsReadOnly = true });
                isIndentsAdded = true;
            }
        }
        #endregion

        #region Private fields

        private DocumentPanel documentPanel;
        private bool isIndentsAdded = false;

        #endregion
    }
}
