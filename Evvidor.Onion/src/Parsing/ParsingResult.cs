using System;
using Evvidor.Onion.Validation;

namespace Evvidor.Onion.Parsing
{
	/// <summary>
	/// What a parse gave: the model on success; else the error and the parser's messages.
	/// </summary>
	public class ParsingResult<T>
	{
		public ParsingResult(bool success, T model, PegNode root, IErrorReporter reporter)
		{
			Success = success;
			Model = model;
			Root = root;
			Reporter = reporter;
		}

		public ParsingResult(Exception error, string errorMessages, IErrorReporter reporter)
		{
			Error = error;
			ErrorMessages = errorMessages;
			Reporter = reporter;
		}

		public bool Success { get; private set; }
		public T Model { get; private set; }
		public PegNode Root { get; private set; }
		public IErrorReporter Reporter { get; private set; }
		public Exception Error { get; private set; }
		public string ErrorMessages { get; private set; }
	}
}
