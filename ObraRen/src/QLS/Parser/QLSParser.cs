/*
 * Turns style source text into a FormStyle tree in two stages. First, the PEG parser held in
 * PegParser matches the text from its FormStyle start rule and yields a raw PegNode tree. Then
 * QLSAstBuilder converts that tree into the typed result. Errors the PEG parser writes go to a
 * fresh StringWriter on each call; when parsing throws, that text has its <<NAME>> markers
 * rewritten into readable literals before it is wrapped with the exception. PrintAst renders a raw
 * PegNode tree as text, using the same parser instance to name nodes.
 */
using System.Linq;
using Evvidor.Onion.Parsing;
using Evvidor.Onion.Validation;
using System.IO;
using System.Globalization;
using ObraRen.QExp.Parser;

namespace ObraRen.QLS.Parser
{
    /// <summary>
    /// Style-grammar parser interface
    /// </summary>
    public class QLSParser
    {
        /// <summary>
        /// One parser instance is kept for the object's lifetime and reused by every Parse and
        /// PrintAst call; Parse resets its source and error writer each time.
        /// </summary>
        internal readonly QLSPeg PegParser;

        #region Constructor

        /// <summary>
        /// Initialize the parser
        /// </summary>
        public QLSParser()
        {
            PegParser = new QLSPeg();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parse source style into a style tree
        /// </summary>
        /// <param name="stringSrc"></param>
        /// <param name="filename"></param>
        /// <param name="reporter"></param>
        /// <returns></returns>
        public ParsingResult<FormStyle> Parse(string stringSrc, string filename, IErrorReporter reporter)
        {
            StringWriter output = new StringWriter(CultureInfo.InvariantCulture);
            // Source and error writer must both be set before the start rule runs, since the rule
            // reads that source and reports fatal errors to that writer.
            PegParser.SetSource(stringSrc);
            PegParser.SetErrorDestination(output);
            try
            {
                // FormStyle is the grammar's start rule; false means the text did not match, and
                // the partial tree from GetRoot is still returned in the failed result.
                if (PegParser.FormStyle())
                {
                    PegNode rootNode = PegParser.GetRoot();
                    // A successful match with no root yields a successful result that carries no
                    // tree.
                    if (rootNode != null)
                    {
                        QLSAstBuilder builder = new QLSAstBuilder(filename, stringSrc);
                        // The as-cast gives null rather than throwing if the builder returns a
                        // node of another type.
                        FormStyle ast = builder.BuildTree(rootNode) as FormStyle;
                        return new ParsingResult<FormStyle>(true, ast, rootNode, reporter);
                    }
                    else return new ParsingResult<FormStyle>(true, null, null, reporter);
                }
                else
                {
                    return new ParsingResult<FormStyle>(false, null, PegParser.GetRoot(), reporter);
                }
            }
            catch (PegException e)
            {
                // Both catch blocks wrap the exception with whatever error text the parser wrote
                // before failing, passed through TranslateTokenRefences.
                return new ParsingResult<FormStyle>(e, TranslateTokenRefences(output.ToString()), reporter);
            }
            catch (System.Exception e)
            {
                return new ParsingResult<FormStyle>(e, TranslateTokenRefences(output.ToString()), reporter);
            }
        }

        public string PrintAst(string stringSrc, PegNode ast, int colWidth = 80)
        {
            // A null tree prints as an empty string instead of reaching TreePrint.
            if (ast == null) return string.Empty;
            StringWriter output = new StringWriter();
            // Node names come from a NodePrinter over the shared parser, so node ids are named by
            // that parser's rules.
            TreePrint p = new TreePrint(output, stringSrc, colWidth, new TreePrint.GetNodeName(new NodePrinter(PegParser).GetNodeName), false);
            p.PrintTree(ast, 0, 0);
            return output.ToString();
        }

        /// <summary>
        /// Convert the output from the ErrorOut into something presentable 
        /// </summary>
        /// <param name="errorMessages"></param>
        /// <returns></returns>
        private string TranslateTokenRefences(string errorMessages)
        {
            // Null or empty input returns null rather than an empty string.
            if (string.IsNullOrEmpty(errorMessages)) return null;
            // Each <<NAME>> marker is replaced with the literal text or pattern it stands for; for
            // example, "<<SEMI>> expected." becomes "';' expected.". Since the closing angle pair
            // is part of each marker, <<GT>> never matches inside <<GTE>>.
            return errorMessages
                .Replace("<<STYLE>>", "'style'")
                .Replace("<<SECTION>>", "'section'")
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
                .Replace("<<QUOTE>>", "'\"'")
                .Replace("<<TERNARYOP>>", "'?'")
                .Replace("<<COLON>>", "':'")
                .Replace("<<SEMI>>", "';'")
                .Replace("<<STRING_CONTENT>>", @"'[#x20-#x21#x23-#xFFFF]*'")
                .Replace("<<STRING_LITERAL>>", @"' ~QUOTE'")
                .Replace("<<FORM>>", "'form'")
                .Replace("<<LPARAM>>", "'('")
                .Replace("<<RPARAM>>", "')'")
                .Replace("<<LBRACKET>>", "'{'")
                .Replace("<<RBRACKET>>", "'}'")
                .Replace("<<IF>>", "'if'")
                .Replace("<<Expression>>", "expression")
            ;
        }
    }

        #endregion
}
