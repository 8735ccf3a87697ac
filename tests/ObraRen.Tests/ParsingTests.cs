/*
 * Covers the three parsers (form with style, form only, and expression only) through the trees
 * they build. ParseSample finds a built-in sample by its title and parses it with the style
 * parser; the other test classes use it as their source of models. The tests check question order,
 * labels, types and node kinds, an error message with its position, two-character operators, names
 * that begin with a keyword, and the tree printed from the factory's parse result.
 */
using System.IO;
using System.Linq;
using Evvidor.Onion.Validation;
using ObraRen.QExp;
using ObraRen.QExp.Parser;
using ObraRen.QL;
using ObraRen.QL.Parser;
using ObraRen.QLS;
using ObraRen.QLS.Parser;
using Xunit;

namespace ObraRen.Tests
{
    public class ParsingTests
    {
        internal static FormStyle ParseSample(string title)
        {
            // Single throws when no sample, or more than one, has the title, so sample titles must
            // stay unique.
            var spec = obraRen.SampleProvider.GetSamples().Single(s => s.Title == title).Spec;
            var result = new QLSParser().Parse(spec, "", new SimpleErrorReporter());
            // ErrorMessages becomes the assertion message, so a failed parse shows the parser's
            // own report.
            Assert.True(result.Success, result.ErrorMessages);
            return result.Model;
        }

        [Fact]
        public void StyledSampleParsesIntoTheModel()
        {
            var model = ParseSample("Sample with style");

            var questions = model.Form.AllQuestions;
            // The expected order puts the clause's questions, such as sellYear and valueResidue,
            // after hasMaintLoan.
            Assert.Equal(new[] { "hasSoldHouse", "hasBoughtHouse", "hasMaintLoan", "sellYear", "sellingPrice", "privateDebt", "comments", "valueResidue" },
                questions.Select(q => q.Name));
            var residue = model.Form.GetQuestion("valueResidue");
            Assert.Equal("Value residue:", residue.Label);
            Assert.Equal("money", residue.Type);
            // Assert.IsType returns the cast node, so its fields can be checked right after its
            // kind.
            var calculation = Assert.IsType<BinaryExpression>(residue.Calculation);
            Assert.Equal("-", calculation.Operator);
            var clause = Assert.Single(model.Form.AllClauses);
            Assert.Equal("hasSoldHouse", Assert.IsType<TermExpression>(clause.Condition).Identifier);

            Assert.Equal("Tax Form. Welcome back, one more time! }:-D", model.Style.Label);
            var section = Assert.Single(model.CollectChildren<SectionStyle>());
            Assert.Equal("Section 1", section.Label);
            // A section lists only the styles written inside it, in source order.
            Assert.Equal(new[] { "hasSoldHouse", "hasMaintLoan" }, section.StyleDefinitions.Select(d => d.Name));
            // The style of sellingPrice has exactly one property, Color, whose value is a
            // conditional expression.
            var color = model.CollectChildren<QuestionStyle>().Single(s => s.Name == "sellingPrice").StyleProperties.Single();
            Assert.Equal("Color", color.Key);
            Assert.IsType<TernaryExpression>(color.Value);
        }

        [Fact]
        public void SyntaxErrorIsReportedWithLineAndColumn()
        {
            var result = new QLSParser().Parse("form F {\n  q: \"Q?\" boolean\n  r \"R?\" integer\n}", "", new SimpleErrorReporter());

            Assert.False(result.Success);
            // Trim drops surrounding whitespace, such as a trailing line break, so only the
            // message itself is compared.
            Assert.Equal("<3,3>FATAL:'}' expected.", result.ErrorMessages.Trim());
        }

        [Fact]
        public void QlAndExpressionParsersReadGreaterOrEqual()
        {
            // Both >= and <= must be read as single operators, not as > or < followed by =.
            var form = new QLParser().Parse("form F { a: \"A?\" integer  if (a >= 3) { b: \"B?\" boolean } }", "", new SimpleErrorReporter());
            Assert.True(form.Success, form.ErrorMessages);
            Assert.Equal(">=", Assert.IsType<BinaryExpression>(form.Model.AllClauses.Single().Condition).Operator);

            var expression = new QExpParser().Parse("a <= (b - 2) * 3", "", new SimpleErrorReporter());
            Assert.True(expression.Success, expression.ErrorMessages);
            Assert.Equal("<=", Assert.IsType<BinaryExpression>(expression.Model).Operator);
        }
    
        [Fact]
        public void NamesMayBeginWithAKeyword()
        {
            // Each name begins with a keyword (if, true, false) but is longer, so the whole
            // identifier must be read rather than cut at the keyword. boolean(true) must still
            // give a literal.
            var spec = "form F { iffy: \"I?\" boolean  trueish: \"T?\" boolean(falsey)  falsey: \"F?\" boolean  if (iffy) { q: \"Q?\" boolean(true) } }";
            var styled = new QLSParser().Parse(spec + " style F \"F\" { sections: { Color: (trueish) ? Black : Red; } }", "", new SimpleErrorReporter());
            Assert.True(styled.Success, styled.ErrorMessages);
            Assert.Equal(new[] { "iffy", "trueish", "falsey", "q" }, styled.Model.Form.AllQuestions.Select(q => q.Name));
            Assert.Equal("falsey", Assert.IsType<TermExpression>(styled.Model.Form.GetQuestion("trueish").Calculation).Identifier);
            // Inside a style block, sections is likewise read as a question style name.
            Assert.Equal("sections", Assert.IsType<QuestionStyle>(styled.Model.Style.StyleDefinitions.Single()).Name);
            Assert.IsType<BooleanLiteralExpression>(styled.Model.Form.GetQuestion("q").Calculation);

            // The form-only parser and the expression parser are checked on the same names.
            var form = new QLParser().Parse(spec, "", new SimpleErrorReporter());
            Assert.True(form.Success, form.ErrorMessages);
            Assert.Equal("falsey", Assert.IsType<TermExpression>(form.Model.GetQuestion("trueish").Calculation).Identifier);

            var expression = new QExpParser().Parse("trueish == falsey", "", new SimpleErrorReporter());
            Assert.True(expression.Success, expression.ErrorMessages);
            Assert.Equal("trueish", Assert.IsType<TermExpression>(Assert.IsType<BinaryExpression>(expression.Model).Left).Identifier);
        }

        [Fact]
        public void ParserFactoryGivesTheTreeThatPrintAstPrints()
        {
            var spec = "form F { q: \"Q?\" boolean }";
            // The factory is handed a throwaway StringWriter as its writer.
            var result = ObraRen.Parsers.ParserFactory.ParserQls(spec, new StringWriter());
            Assert.True(result.Success);

            // PrintAst takes the spec and the factory's Root. Its first line names the root
            // element, and the question appears on a line of its own, which may be indented.
            var lines = new QLSParser().PrintAst(spec, result.Root).Split('\n');
            Assert.StartsWith("FormStyle: form F", lines[0]);
            Assert.Contains(lines, l => l.TrimStart().StartsWith("Question: q: \"Q?\" boolean"));
        }
    }
}
