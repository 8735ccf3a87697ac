/*
 * Plain holder for one parse outcome: the parser used, the success flag, the tree root, any caught
 * exception and the error text.
 */
using System;
using Evvidor.Onion.Parsing;

namespace ObraRen.Parsers
{
    public struct ParsingResult
    {
        public PegBaseParser Parser { get; set; }

        public bool Success { get; set; }

        public PegNode Root { get; set; }

        public Exception Exception { get; set; }

        public string Errors { get; set; }
    }
}
