/*
 * Tests whether a string is a valid identifier by matching it against a single compiled pattern.
 */
using System.Text.RegularExpressions;

namespace Evvidor.Onion
{
	public static class ValidationUtils
	{
		public static bool IsValidIdentifier( string candidateIdentifier )
		{
			return IdentifierRegex.IsMatch( candidateIdentifier );
		}

		/// <summary>
		/// A leading ASCII letter, then letters, digits or underscores: "a_1" passes, while "1a"
		/// and "" fail.
		/// </summary>
		private static readonly Regex IdentifierRegex = new Regex( "^[a-zA-Z]([a-zA-Z0-9_])*$", RegexOptions.Compiled );
	}
}
