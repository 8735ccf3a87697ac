/*
 * Draws a one-pixel blinking caret over a TextEditor, placed after the text that comes before its
 * caret index. Focus and selection events from the editor start or stop a DispatcherTimer. Each
 * tick flips the blink flag and invalidates the visual. OnRender draws only while the adorner is
 * visible, in the "on" half of the blink, and while there is no selection.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Evvidor.Editors
{
    public class CaretAdorner :
            Adorner
    {
        #region Private members

        private Evvidor.Editors.Text.TextEditor textEditor;
        /// <summary>
        /// Ticks every 500 ms, so the caret shows for half a second and then hides for half a
        /// second.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// True between StartAnimation and StopAnimation; the blink flag alone cannot show the
        /// caret while this is false.
        /// </summary>
        private bool isVisible;
        private bool blink;

        #endregion

        #region Ctor

        public CaretAdorner(Evvidor.Editors.Text.TextEditor textEditor) : base(textEditor)
        {
            this.textEditor = textEditor;
            this.textEditor.GotFocus += TextEditor_GotFocus;
            this.textEditor.LostFocus += TextEditor_LostFocus;
            this.textEditor.SelectionChanged += TextEditor_SelectionChanged;
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer.Tick += Timer_Tick;
            // Clicks pass through the adorner to the editor beneath it.
            this.IsHitTestVisible = false;
            // Focus may already be set before the adorner exists, and then GotFocus would never
            // start the timer.
            if (this.textEditor.IsFocused)
                this.StartAnimation();
        }

        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.isVisible && this.blink && this.textEditor.SelectionLength <= 0)
            {
                // The caret's x is the measured width of the text before the caret, e.g. with
                // "abc" and CaretIndex 2 it sits after the width of "ab".
                var text = this.textEditor.Text.Substring(0, this.textEditor.CaretIndex);
                // A space stands in for empty text so the FormattedText still has a line height
                // for the caret.
                var formattedText = new FormattedText(
                    (string.IsNullOrEmpty(text) ? " " : text),
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(
                        this.textEditor.FontFamily,
                        this.textEditor.FontStyle,
                        this.textEditor.FontWeight,
                        this.textEditor.FontStretch),
                    this.textEditor.FontSize,
                    this.textEditor.Foreground);
                Rect rect = new Rect(formattedText.WidthIncludingTrailingWhitespace, 0, 1, formattedText.Height);
                if (this.textEditor.CaretIndex == 0)
                    rect.X = 0;
                drawingContext.DrawRectangle(this.textEditor.CaretBrush, null, rect);
            }
        }

        #region Events

        private void TextEditor_GotFocus(object sender, RoutedEventArgs e)
        {
            this.StartAnimation();
        }
        private void TextEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            this.StopAnimation();
        }
        private void TextEditor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // A non-empty selection, or lost focus, hides the caret until the selection collapses
            // again while the editor is focused.
            if (!this.textEditor.IsFocused || this.textEditor.SelectionLength > 0)
                this.StopAnimation();
            else
                this.StartAnimation();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.blink = !this.blink;
            this.InvalidateVisual();
        }

        #endregion

        #region Private methods

        private void StartAnimation()
        {
            this.isVisible = true;
            // Starting with blink on shows the caret at once instead of after the first 500 ms
            // tick, so moving the caret keeps it visible.
            this.blink = true;
            this.timer.Start();
            this.InvalidateVisual();
        }

        private void StopAnimation()
        {
            this.isVisible = false;
            this.timer.Stop();
            this.InvalidateVisual();
        }

        #endregion
    }

}
