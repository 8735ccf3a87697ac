/*
 * Wraps a file name for error reports; ToString returns the name unchanged.
 */
using System;

namespace Evvidor.Onion
{
	[Serializable]
	public class SourceFile
	{
		public string FileName { get; private set; }

		public SourceFile( string fileName )
		{
			FileName = fileName;
		}

		public override string ToString()
		{
			return FileName;
		}
	}
}
