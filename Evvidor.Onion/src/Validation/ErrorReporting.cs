using System.Collections.Generic;
using System.Linq;

namespace Evvidor.Onion.Validation
{
	/// <summary>
	/// Severity of a report.
	/// </summary>
	public enum ErrorType
	{
		Undefined = 0,
		Info = 1,
		Warning = 2,
		Error = 3,
		Fatal = 4,
	}

	public interface IErrorInfo
	{
		string Message { get; set; }
		ErrorType ErrorType { get; set; }
		SourceFile SourceFile { get; set; }
		int Line { get; set; }
		int Column { get; set; }
		int Length { get; set; }
		IModelElement ContextElement { get; set; }
		string ContextId { get; set; }
		IModelElement ModelElement { get; set; }
		string ModelElementId { get; set; }
	}

	public interface IErrorReporter
	{
		void ReportError(ErrorType errorType, string message, IModelElement element = null, string elementId = null, IModelElement contextElement = null, string contextId = null);
		bool HasErrors { get; }
		IList<IErrorInfo> Errors { get; }
	}

	/// <summary>
	/// Keeps every report, with the element's source position where it has one.
	/// </summary>
	public class SimpleErrorReporter : IErrorReporter
	{
		private readonly List<IErrorInfo> _errors = new List<IErrorInfo>();

		public IList<IErrorInfo> Errors { get { return _errors; } }

		/// <summary>
		/// True once an Error or a Fatal has been reported.
		/// </summary>
		public bool HasErrors
		{
			// Only the severity matters. Any number of Info, Warning or Undefined entries leaves
			// this false.
			get { return _errors.Any(e => e.ErrorType == ErrorType.Error || e.ErrorType == ErrorType.Fatal); }
		}

		public void ReportError(ErrorType errorType, string message, IModelElement element = null, string elementId = null, IModelElement contextElement = null, string contextId = null)
		{
			var info = new ErrorInfo
			{
				ErrorType = errorType,
				Message = message,
				ModelElement = element,
				ModelElementId = elementId,
				ContextElement = contextElement,
				ContextId = contextId,
			};
			// Without an element, SourceFile stays null and Line, Column and Length stay 0.
			if (element != null)
			{
				info.SourceFile = element.SourceFile;
				if (element.SourceBlock != null && element.SourceBlock.Start != null)
				{
					info.Line = element.SourceBlock.Start.Line;
					info.Column = element.SourceBlock.Start.Column;
					if (element.SourceBlock.End != null)
					{
						// The span between the start and end positions, for example 40 to 52 gives
						// 12. With a start but no end, Length stays 0.
						info.Length = element.SourceBlock.End.Position - element.SourceBlock.Start.Position;
					}
				}
			}
			// Every report is kept in the order it arrives, duplicates included.
			_errors.Add(info);
		}
	}
}
