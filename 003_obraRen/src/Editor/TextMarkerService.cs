using System;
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
}
