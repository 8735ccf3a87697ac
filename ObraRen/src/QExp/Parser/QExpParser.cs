/*
 * Parses expression source into an Expression tree through one reused QExpPeg and can print a raw
 * parse tree as text. Parse points the parser at new source and a fresh error buffer, then runs
 * the start rule. On a match it hands the root to QExpAstBuilder. On an exception it returns the
 * buffered errors with token placeholders made readable.
 */
using System;
using Evvidor.Onion;
using Evvidor.Onion.Parsing;
using Evvidor.Onion.Validation;
using System.IO;
using System.Globalization;

namespace ObraRen.QExp.Parser
{
    public class QExpParser
    {

        /// <summary>
        /// Created once and shared by every Parse and PrintAst call on this instance.
        /// </summary>
        internal readonly QExpPeg PegParser;
        public QExpParser()
        {
            PegParser = new QExpPeg();
        }

        public ParsingResult<Expression> Parse(string stringSrc, string filename, IErrorReporter reporter)
        {
            StringWriter errorDestination = new StringWriter(CultureInfo.InvariantCulture);
            
            // Both setters run before ExpressionMain so the shared parser reads this call's source
            // and writes errors to this call's buffer.
            PegParser.SetSource(stringSrc);
            PegParser.SetErrorDestination(errorDestination);

            try
            {
                if (PegParser.ExpressionMain())
                {
                    var root = PegParser.GetRoot();
                    if (root != null)
                    {
                        QExpAstBuilder builder = new QExpAstBuilder(filename, stringSrc);
                        var ast = builder.BuildTree(root) as Expression;
                        return new ParsingResult<Expression>(true, ast, root, reporter);
                    }

                    // A match with no root still counts as success, with no AST and no tree.
                    return new ParsingResult<Expression>(true, null, null, reporter);
                }
                else
                {
                    // A plain mismatch returns failure with whatever root GetRoot gives, but
                    // passes none of the buffered error text.
                    return new ParsingResult<Expression>(false, null, PegParser.GetRoot(), reporter);
                }
            }
            catch (PegException ex)
            {
                return new ParsingResult<Expression>(ex, TranslateTokenRefences( errorDestination.ToString()), reporter);
            }
            catch (Exception ex)
            {
                return new ParsingResult<Expression>(ex, TranslateTokenRefences( errorDestination.ToString()), reporter);
            }
        }

        public string PrintAst(string stringSrc,PegNode ast, int colWidth = 80)
        {
            if (ast == null) return string.Empty;

            StringWriter output = new StringWriter();
            // Node names come from NodePrinter, which maps each node id to its rule name in this
            // same parser.
            TreePrint printer = new TreePrint(output, stringSrc, colWidth, new NodePrinter(PegParser).GetNodeName, false);
            printer.PrintTree(ast, 0, 0);
            return output.ToString();
        }

        private string TranslateTokenRefences(string errorMessages)
        {
            // Null or empty error text yields null, not an empty string.
            if (string.IsNullOrEmpty(errorMessages)) return null;

            // Each <<NAME>> placeholder becomes a quoted token or pattern, e.g. "expected <<GTE>>"
            // becomes "expected '>='". The closing brackets are part of each key, so <<GT>> never
            // matches inside <<GTE>> and the chain order does not change the result.
            return errorMessages
                .Replace("<<UnaryOperator>>", "''")
                .Replace("<<Operator>>", "''")
                .Replace("<<Number>>", @"'[0-9]+'")
                .Replace("<<ID>>", @"'[A-Za-z_][A-Za-z_0-9]*'")
                .Replace("<<GT>>", "'>'")
                .Replace("<<LT>>", "'<'")
                .Replace("<<GTE>>", "'>='")
                .Replace("<<LTE>>", "'<='")
                .Replace("<<EQ>>", "'=='")
                .Replace("<<NEQ>>", "'!='")
                .Replace("<<NOT>>", "'!'")
                .Replace("<<BOOL_KEYWORD>>", "''")
                .Replace("<<TRUE>>", "'true'")
                .Replace("<<FALSE>>", "'false'")
                .Replace("<<PLUS>>", "'+'")
                .Replace("<<MINUS>>", "'-'")
                .Replace("<<DIVIDE>>", "'/'")
                .Replace("<<MULTIPLY>>", "'*'")
                .Replace("<<LPAREN>>", "'('")
                .Replace("<<RPAREN>>", "')'")
                .Replace("<<QUOTE>>", @"'""'")
                .Replace("<<TERNARYOP>>", "'?'")
                .Replace("<<COLON>>", "':'")
                .Replace("<<SEMI>>", "';'")
                .Replace("<<STRING_CONTENT>>", @"'[#x20-#x21#x23-#xFFFF]*'")
                .Replace("<<STRING_LITERAL>>", @"' ~QUOTE'");
        }
    }
    
}
