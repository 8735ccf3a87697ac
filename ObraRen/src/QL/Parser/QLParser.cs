/*
 * Runs the QLPeg parser over a source string and wraps the outcome in a ParsingResult<Form>,
 * building the model with QLAstBuilder when the Form rule matches. Parser messages are written to
 * a string writer, and when parsing throws, placeholders such as <<SEMI>> in them are replaced by
 * the symbol they stand for. PrintAst renders a raw parse tree as text.
 */
using System;
using System.Globalization;
using System.IO;
using Evvidor.Onion;
using Evvidor.Onion.Parsing;
using Evvidor.Onion.Validation;
using ObraRen.QExp;
using ObraRen.QExp.Parser;

namespace ObraRen.QL.Parser
{
    public  class QLParser
    {
        /// <summary>
        /// One QLPeg instance serves every call, so each Parse call replaces its source and error
        /// destination.
        /// </summary>
        internal readonly QLPeg PegParser;

        public QLParser()
        {
            PegParser = new QLPeg();
        }

        public ParsingResult<Form> Parse(string stringSrc, string filename, IErrorReporter reporter)
        {
            var twe = new StringWriter(CultureInfo.InvariantCulture);
            PegParser.SetSource(stringSrc);
            PegParser.SetErrorDestination(twe);
            try
            {
                // Form() is the grammar's entry rule; a true result means the whole form matched.
                if(PegParser.Form())
                {
                    var pegRoot = PegParser.GetRoot();
                    if (pegRoot != null)
                    {
                        var builder = new QLAstBuilder(filename, stringSrc);
                        var ast = builder.BuildTree(pegRoot) as Form;
                        return new ParsingResult<Form>(true, ast, pegRoot, reporter);
                    }
                    // A match that leaves no root still reports success, with neither a model nor
                    // a tree.
                    return new ParsingResult<Form>(true, null, null, reporter);
                }
                // On a plain mismatch the partial root is returned, but the collected messages are
                // not read; they are only translated in the exception branches below.
                return new ParsingResult<Form>(false, null, PegParser.GetRoot(), reporter);
            }
            catch(PegException pex)
            {
                // PegException is caught before the general case; both pass the translated message
                // text, which is null when nothing was written.
                return new ParsingResult<Form>(pex, TranslateTokenRefences(twe.ToString()), reporter);
            }
            catch(Exception ex)
            {
                return new ParsingResult<Form>(ex, TranslateTokenRefences(twe.ToString()), reporter);
            }
        }

        public string PrintAst(string stringSrc, PegNode ast, int colWidth=80)
        {
            if (ast == null) return string.Empty;
            StringWriter tw = new StringWriter();
            // Node names come from NodePrinter over the same QLPeg instance; colWidth, 80 by
            // default, sets the line width.
            var tp = new TreePrint(tw, stringSrc, colWidth, new TreePrint.GetNodeName(new NodePrinter(PegParser).GetNodeName), false);
            tp.PrintTree(ast, 0, 0);
            return tw.ToString();
        }

        /// <summary>
        /// Null or empty text yields null. Otherwise a message containing &lt;&lt;SEMI&gt;&gt; gets
        /// ';' in its place; LPARAM and LPAREN both show as '(', and UnaryOperator, Operator and
        /// BOOL_KEYWORD show as ''.
        /// </summary>
        private string TranslateTokenRefences(string errorMessages)
        {
            if (string.IsNullOrEmpty(errorMessages)) return null;
            errorMessages = errorMessages.Replace("<<FORM>>",                  "'form'");
            errorMessages = errorMessages.Replace("<<LPARAM>>",                  "'('");
            errorMessages = errorMessages.Replace("<<RPARAM>>",                  "')'");
            errorMessages = errorMessages.Replace("<<LBRACKET>>",                  "'{'");
            errorMessages = errorMessages.Replace("<<RBRACKET>>",                  "'}'");
            errorMessages = errorMessages.Replace("<<IF>>",                  "'if'");
errorMessages = errorMessages.Replace("<<UnaryOperator>>",  "''");
errorMessages = errorMessages.Replace("<<Operator>>",  "''");
errorMessages = errorMessages.Replace("<<Number>>",  "'[0-9]+'");
errorMessages = errorMessages.Replace("<<ID>>",  "'[A-Za-z_][A-Za-z_0-9]*'");
errorMessages = errorMessages.Replace("<<GT>>",  "'>'");
errorMessages = errorMessages.Replace("<<LT>>",  "'<'");
errorMessages = errorMessages.Replace("<<GTE>>",  "'>='");
errorMessages = errorMessages.Replace("<<LTE>>",  "'<='");
errorMessages = errorMessages.Replace("<<EQ>>",  "'=='");
errorMessages = errorMessages.Replace("<<NEQ>>",  "'!='");
errorMessages = errorMessages.Replace("<<NOT>>",  "'!'");
errorMessages = errorMessages.Replace("<<BOOL_KEYWORD>>",  "''");
errorMessages = errorMessages.Replace("<<TRUE>>",  "'true'");
errorMessages = errorMessages.Replace("<<FALSE>>",  "'false'");
errorMessages = errorMessages.Replace("<<PLUS>>",  "'+'");
errorMessages = errorMessages.Replace("<<MINUS>>",  "'-'");
errorMessages = errorMessages.Replace("<<DIVIDE>>",  "'/'");
errorMessages = errorMessages.Replace("<<MULTIPLY>>",  "'*'");
errorMessages = errorMessages.Replace("<<LPAREN>>",  "'('");
errorMessages = errorMessages.Replace("<<RPAREN>>",  "')'");
errorMessages = errorMessages.Replace("<<QUOTE>>",  "'\"'");
errorMessages = errorMessages.Replace("<<TERNARYOP>>",  "'?'");
errorMessages = errorMessages.Replace("<<COLON>>",  "':'");
errorMessages = errorMessages.Replace("<<SEMI>>",  "';'");
errorMessages = errorMessages.Replace("<<STRING_CONTENT>>",  "'[#x20-#x21#x23-#xFFFF]*'");
errorMessages = errorMessages.Replace("<<STRING_LITERAL>>",  "' ~QUOTE'");
            return errorMessages;
        }
    }
}
