/*
 * Describes one validation problem: its kind and message, and its location as a file position, a
 * span length, or model elements with their ids.
 */
using System.Diagnostics;

namespace Evvidor.Onion.Validation
{
	/// <summary>
	/// The debugger shows each error as "kind: message at file(line,column)".
	/// </summary>
	[DebuggerDisplay( "{ErrorType}: {Message} at {SourceFile}({Line},{Column})" )]
	public class ErrorInfo : IErrorInfo
	{
		public string Message { get; set; }
		public ErrorType ErrorType { get; set; }
		public SourceFile SourceFile { get; set; }
		public int Line { get; set; }
		public int Column { get; set; }
		public int Length { get; set; }
		public IModelElement ContextElement { get; set; }
		public string ContextId { get; set; }
		public IModelElement ModelElement { get; set; }
		public string ModelElementId { get; set; }
	}
}
