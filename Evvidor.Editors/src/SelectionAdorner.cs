/*
 * Paints a translucent rectangle over the selected text of a TextEditor. OnRender finds the left
 * edge by measuring the text before SelectionStart and the width by measuring the selected text,
 * both in the editor's own font. The rectangle is redrawn whenever the selection changes and
 * whenever layout runs again.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Evvidor.Editors
{
    public class SelectionAdorner :
            Adorner
    {
        #region Private members

        private Evvidor.Editors.Text.TextEditor textEditor;
        /// <summary>
        /// Copy of the editor's SelectionBrush with the editor's SelectionOpacity applied to it.
        /// </summary>
        private Brush selectionBrush;

        #endregion

        #region Ctor

        public SelectionAdorner(Evvidor.Editors.Text.TextEditor textEditor) : base(textEditor)
        {
            this.textEditor = textEditor;
            this.textEditor.SelectionChanged += TextEditor_SelectionChanged;
            // Clone gives a modifiable copy, so setting Opacity leaves the editor's own brush
            // untouched and does not fail if that brush is frozen.
            this.selectionBrush = this.textEditor.SelectionBrush.Clone();
            this.selectionBrush.Opacity = this.textEditor.SelectionOpacity;
            this.IsHitTestVisible = false;
        }

        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.textEditor.SelectionLength > 0)
            {
                // Left edge: e.g. in "hello world" a selection starting at 6 begins after the
                // width of "hello ", trailing space included.
                var formattedText = new FormattedText(
                        this.textEditor.Text.Substring(0, this.textEditor.SelectionStart),
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(
                            this.textEditor.FontFamily,
                            this.textEditor.FontStyle,
                            this.textEditor.FontWeight,
                            this.textEditor.FontStretch),
                        this.textEditor.FontSize,
                        this.textEditor.Foreground);
                var x = formattedText.WidthIncludingTrailingWhitespace;
                formattedText = new FormattedText(
                        this.textEditor.SelectedText,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(
                            this.textEditor.FontFamily,
                            this.textEditor.FontStyle,
                            this.textEditor.FontWeight,
                            this.textEditor.FontStretch),
                        this.textEditor.FontSize,
                        this.textEditor.Foreground);

                // The rectangle is three units taller than the measured text height.
                var rect = new Rect(x, 0, formattedText.WidthIncludingTrailingWhitespace, formattedText.Height + 3);

                drawingContext.DrawRectangle(this.selectionBrush, null, rect);
            }
        }

        /// <summary>
        /// Re-renders on each measure and arrange so the rectangle follows changes in the editor's
        /// size or font.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);
            this.InvalidateVisual();
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = base.ArrangeOverride(finalSize);
            this.InvalidateVisual();
            return size;
        }

        #region Events

        private void TextEditor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            this.InvalidateVisual();
        }

        #endregion

    }
}
