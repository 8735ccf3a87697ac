/*
 * Keeps a list of coloured text spans for an AvalonEdit text area and paints them behind the text.
 * The service owns the list, and each marker holds a back reference to it, so marker setters and
 * Delete call back into the service, which asks the text view to redraw. Removal runs only through
 * Remove, which drops the marker from the list, flags it deleted, raises its Deleted event and
 * redraws. On each background pass, Draw walks every marker and paints a half-transparent
 * rectangle over each visual piece of its span, plus a zigzag line for squiggly markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace obraRen.Editor
{
	#region TextMarker
    /// <summary>
    /// The kind of decoration drawn for a marker in addition to its colours.
    /// </summary>
    public enum TextMarkerType
    {
    	None,
        SquigglyUnderline
    }

    /// <summary>
    /// A coloured span of document text. Its offsets are character positions in the document.
    /// </summary>
    public interface ITextMarker
    {
        int StartOffset { get; }
        int EndOffset { get; }
        /// <summary>
        /// Length is the difference between EndOffset and StartOffset.
        /// </summary>
        int Length { get; }
       
        void Delete();
        bool IsDeleted { get; }
        event EventHandler Deleted;

        Color? BackgroundColor { get; set; }
        Color? ForegroundColor { get; set; }
      
        TextMarkerType MarkerType { get; set; }
        Color MarkerColor { get; set; }
       
        object Tag { get; set; }
        object ToolTip { get; set; }
    }
	#endregion

    /// <summary>
    /// Creates and removes markers. RemoveAll with an always-true predicate clears every marker.
    /// </summary>
    public interface ITextMarkerService
    {
        ITextMarker Create(int startOffset, int length);
        System.Collections.Generic.IEnumerable<ITextMarker> TextMarkers { get; }
        void Remove(ITextMarker marker);
        void RemoveAll(Predicate<ITextMarker> predicate);
    }

    /// <summary>
    /// Keeps the markers of a text area and draws them: a background over their text and, for a
    /// squiggly marker, a wavy line under it.
    /// </summary>
    public sealed class TextMarkerService : IBackgroundRenderer, IVisualLineTransformer, ITextMarkerService
    {
        private readonly TextArea textArea;
        /// <summary>
        /// Markers are kept in creation order, and Draw paints them in this order, so a later
        /// marker is drawn over an earlier one where they overlap.
        /// </summary>
        private readonly List<TextMarker> markers = new List<TextMarker>();

        public TextMarkerService(TextArea textArea)
        {
            if (textArea == null)
                throw new ArgumentNullException("textArea");
            this.textArea = textArea;
        }

        /// <summary>
        /// Adds the marker without redrawing. The first colour or type set on it triggers the
        /// redraw through its setters.
        /// </summary>
        public ITextMarker Create(int startOffset, int length)
        {
            var marker = new TextMarker(this, startOffset, length);
            markers.Add(marker);
            return marker;
        }

        public IEnumerable<ITextMarker> TextMarkers
        {
            // The live list is returned, not a copy, so calling Remove while enumerating this
            // would change the list under the caller.
            get { return markers; }
        }

        public void Remove(ITextMarker marker)
        {
            // A marker of another ITextMarker type, or one already removed, is ignored with no
            // event and no redraw. Calling Delete twice therefore raises Deleted once.
            var textMarker = marker as TextMarker;
            if (textMarker != null && markers.Remove(textMarker))
            {
                textMarker.OnDeleted();
                Redraw();
            }
        }

        public void RemoveAll(Predicate<ITextMarker> predicate)
        {
            // ToList takes a snapshot of the matches first, because Remove changes the list and
            // would otherwise break the enumeration.
            foreach (var marker in markers.Where(m => predicate(m)).ToList())
                Remove(marker);
        }

        internal void Redraw()
        {
            textArea.TextView.Redraw();
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            foreach (var marker in markers)
            {
                // A span that crosses lines yields one rectangle for each visual line it touches,
                // and each rectangle is decorated separately.
                foreach (var rect in textView.GetRectsForSegment(marker.StartOffset, marker.Length))
                {
                    if (marker.BackgroundColor != null)
                        drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(128, marker.BackgroundColor.Value.R, marker.BackgroundColor.Value.G, marker.BackgroundColor.Value.B)), null, rect);
                    if (marker.MarkerType == TextMarkerType.SquigglyUnderline)
                    {
                        var pen = new Pen(new SolidColorBrush(marker.MarkerColor), 1);
                        bool rising = true;
                        // Segments 2 pixels wide alternate between the bottom edge and 2 pixels
                        // above it. For a rectangle from x=10 to x=17, segments cover 10–12, 12–14
                        // and 14–16, and the last pixel stays undrawn because x+2 must not pass
                        // Right.
                        for (double x = rect.Left; x + 2 <= rect.Right; x += 2, rising = !rising)
                            drawingContext.DrawLine(pen, new Point(x, rect.Bottom - (rising ? 0 : 2)), new Point(x + 2, rect.Bottom - (rising ? 2 : 0)));
                    }
                }
            }
        }
    }

    public sealed class TextMarker : ITextMarker
    {
        private readonly TextMarkerService service;
        private Color? backgroundColor;
        private Color? foregroundColor;
        private TextMarkerType markerType;
        private Color markerColor;

        public TextMarker(TextMarkerService service, int startOffset, int length)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            this.service = service;
            StartOffset = startOffset;
            Length = length;
            // Colours start as null and MarkerColor as the default Color, so a new marker draws
            // nothing until a background colour or the squiggly type is set.
            markerType = TextMarkerType.None;
        }

        public event EventHandler Deleted;

        public int StartOffset { get; private set; }
        public int Length { get; private set; }
        public int EndOffset { get { return StartOffset + Length; } }
        public bool IsDeleted { get; private set; }
        public object Tag { get; set; }
        public object ToolTip { get; set; }

        public Color? BackgroundColor
        {
            get { return backgroundColor; }
            // Each setter redraws the whole text view, so setting several properties in a row
            // redraws once per property.
            set { backgroundColor = value; Redraw(); }
        }

        public Color? ForegroundColor
        {
            get { return foregroundColor; }
            set { foregroundColor = value; Redraw(); }
        }

        public TextMarkerType MarkerType
        {
            get { return markerType; }
            set { markerType = value; Redraw(); }
        }

        public Color MarkerColor
        {
            get { return markerColor; }
            set { markerColor = value; Redraw(); }
        }

        public void Delete()
        {
            // Runs through the service, so list removal, the deleted flag, the event and the
            // redraw happen in one path.
            service.Remove(this);
        }

        internal void OnDeleted()
        {
            // IsDeleted is set before the handlers run, so they already see the marker as deleted.
            IsDeleted = true;
            if (Deleted != null)
                Deleted(this, EventArgs.Empty);
        }

        public void Redraw()
        {
            service.Redraw();
        }
    }
}
