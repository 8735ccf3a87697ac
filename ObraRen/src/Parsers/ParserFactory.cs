/*
 * Runs one of three PEG grammars over a source string and packs the outcome into a ParsingResult.
 * Each method builds its parser with the input and the error writer, then calls that grammar's
 * start rule. A PegException becomes a failed result. Whatever happened, each method then reads
 * the tree root and the writer's text. The three methods differ only in parser type and start
 * rule.
 */
using System.IO;
using Evvidor.Onion.Parsing;
using ObraRen.QExp;
using ObraRen.QL;
using ObraRen.QLS;
using System;

namespace ObraRen.Parsers
{
    public class ParserFactory
    {
        public static ParsingResult ParserQExp(string inputString, TextWriter errorsTextWriter)
        {

            QExpPeg parser = new QExpPeg(inputString,errorsTextWriter);
            // default leaves Success false and Parser, Root, Exception and Errors null until each
            // is set below.
            ParsingResult result = default(ParsingResult);
            result.Parser = parser;
            try
            {
                result.Success = parser.ExpressionMain();

            }
            catch (PegException e )
            {
                result.Success = false;
                result.Exception = e;
            }

            // Read after both a normal return and a caught exception, so a failed parse still
            // carries whatever root the parser reports.
            result.Root = parser.GetRoot();
            result.Errors = errorsTextWriter.ToString();
            return result;
        }

        public static ParsingResult ParserQl(string inputString, TextWriter errorsTextWriter)
        {

            QLPeg parser = new QLPeg(inputString, errorsTextWriter);
            ParsingResult result = default(ParsingResult);
            result.Parser = parser;
            try
            {
                result.Success = parser.Form();

            }
            catch (PegException e)
            {
                result.Success = false;
                result.Exception = e;
            }

            result.Root = parser.GetRoot();
            result.Errors = errorsTextWriter.ToString();
            return result;
        }


        public static ParsingResult ParserQls(string inputString, TextWriter errorsTextWriter)
        {

            QLSPeg parser = new QLSPeg(inputString, errorsTextWriter);
            ParsingResult result = default(ParsingResult);
            result.Parser = parser;
            try
            {
                result.Success = parser.FormStyle();

            }
            catch (PegException e)
            {
                result.Success = false;
                result.Exception = e;
            }

            result.Root = parser.GetRoot();
            result.Errors = errorsTextWriter.ToString();
            return result;
        }
    }
}
