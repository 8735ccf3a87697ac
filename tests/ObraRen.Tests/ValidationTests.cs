using System.Collections.Generic;
using System.Linq;
using Evvidor.Onion.Validation;
using ObraRen.Models;
using ObraRen.QExp;
using ObraRen.QLS;
using ObraRen.QLS.Parser;
using ObraRen.Validators;
using Xunit;

namespace ObraRen.Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// The parse must succeed first. The out parameter hands back the indexed, validated model
        /// for further checks.
        /// </summary>
        private static IList<IErrorInfo> Validate(string spec, out FormStyle model)
        {
            var reporter = new SimpleErrorReporter();
            var result = new QLSParser().Parse(spec, "", reporter);
            Assert.True(result.Success, result.ErrorMessages);
            model = result.Model;
            model.BuildModelIndexes();
            new QlsModelValidator().ValidateModel(model, reporter);
            return reporter.Errors;
        }

        private static IList<IErrorInfo> Validate(string spec)
        {
            FormStyle model;
            return Validate(spec, out model);
        }

        private static string Form(string body)
        {
            return "form F {\n" + body + "\n}";
        }

        [Fact]
        public void ValidSamplesGiveNoEntries()
        {
            foreach (var title in new[] { "Base sample", "All data types sample", "Block sample", "Sample with style", "All controls" })
            {
                var spec = obraRen.SampleProvider.GetSamples().Single(s => s.Title == title).Spec;
                // Empty means no warnings as well as no errors.
                Assert.Empty(Validate(spec));
            }
        }

        [Fact]
        public void QuestionDefinedTwiceIsReportedAtTheSecondDefinition()
        {
            var spec = obraRen.SampleProvider.GetSamples().Single(s => s.Title.StartsWith("Determinim")).Spec;
            var error = Assert.Single(Validate(spec));
            Assert.Equal(ErrorType.Error, error.ErrorType);
            Assert.Equal("Question a is defined more than once.", error.Message);
            Assert.Equal(5, error.ModelElement.SourceBlock.Start.Line);
            Assert.Equal(15, error.ModelElement.SourceBlock.Start.Column);
        }

        [Fact]
        public void CyclicDependenciesAreReported()
        {
            var samples = obraRen.SampleProvider.GetSamples();
            var one = Validate(samples.Single(s => s.Title == "Cyclic dependencies (1)").Spec);
            // The first sample gives exactly one entry, listing the questions as y, x.
            Assert.Equal(new[] { "Cyclid dependency found between questions y, x." }, one.Select(e => e.Message));
            var two = Validate(samples.Single(s => s.Title == "Cyclic dependencies (2)").Spec);
            // The second sample must give two dependency entries, and other entries may appear
            // beside them.
            Assert.Equal(2, two.Count(e => e.Message.StartsWith("Cyclid dependency")));
        }

        [Fact]
        public void ExpressionRulesAreReportedOnTheirElement()
        {
            var undefined = Assert.Single(Validate(Form("a: \"A?\" integer(b + 1)")));
            Assert.Equal("b is undefined.", undefined.Message);
            Assert.Equal(2, undefined.Line);

            var operands = Validate(Form("a: \"A?\" boolean\n b: \"B?\" integer(a + 1)"));
            // Contains, unlike Single, allows other entries beside this one.
            Assert.Contains(operands, e => e.Message == "Expression 'a + 1' has a invalid type.");

            var ternary = Validate(Form("a: \"A?\" integer\n b: \"B?\" integer(a ? 1 : 2)"));
            Assert.Contains(ternary, e => e.Message.StartsWith("Condition 'a' is expected to be boolean"));

            var branches = Validate(Form("a: \"A?\" boolean\n b: \"B?\" integer(a ? 1 : true)"));
            // Only the start and end of the message are fixed, which leaves open how the literal
            // true is printed.
            Assert.Contains(branches, e => e.Message.StartsWith("Expression 'a ? 1 : ") && e.Message.EndsWith("' has a invalid type."));

            var calculation = Assert.Single(Validate(Form("a: \"A?\" integer\n b: \"B?\" boolean(a - 1)")));
            // Here the type check on the calculation gives the only entry: a - 1 is an integer
            // while b is boolean.
            Assert.Equal("Invalid type for b. Expected Boolean but evaluated to: integer.", calculation.Message);

            var unsupported = Assert.Single(Validate(Form("a: \"A?\" colour")));
            Assert.Equal("colour is an invalid/unsupported type in question a.", unsupported.Message);
        }

        [Fact]
        public void ParenthesisedCalculationHasTheTypeOfItsContent()
        {
            FormStyle model;
            // Both the calculation and the condition are wrapped in doubled parentheses. No
            // entries means parentheses pass their inner type through, so c's calculation is
            // money.
            Assert.Empty(Validate(Form("a: \"A?\" money\n b: \"B?\" money\n c: \"C?\" money((a - b) * 2)\n if ((a > b)) { d: \"D?\" boolean }"), out model));
            Assert.Equal("money", model.Form.GetQuestion("c").Calculation.Type);
        }

        [Fact]
        public void ComparisonsAreBooleanAndRefuseMixedOperands()
        {
            // a >= b is accepted as a boolean calculation, and a ternary with a comparison
            // condition and integer branches as an integer one.
            Assert.Empty(Validate("form Calc {\n a: \"A:\" integer\n b: \"B:\" integer\n ge: \"Is A at least B?\" boolean(a >= b)\n mx: \"The larger:\" integer((a > b) ? a : b)\n}"));

            var mixed = Validate(Form("a: \"A?\" integer\n b: \"B?\" boolean\n c: \"C?\" boolean(a == b)"));
            // Comparing an integer with a boolean is refused.
            Assert.Contains(mixed, e => e.Message == "Expression 'a == b' has a invalid type.");
        }

        [Fact]
        public void StyleRulesAreReported()
        {
            // The style gives a a control and a size, gives b an unknown font style and then a
            // second definition, and styles c, which the form does not define.
            var spec = Form("a: \"A?\" integer\n b: \"B?\" boolean") +
                "\nstyle F \"F\" {\n a: { Control: radio; Size: 3; }\n b: { FontStyle: Wavy; }\n b: { Color: Red; }\n c: { Color: Red; }\n}";
            FormStyle model;
            var errors = Validate(spec, out model);

            Assert.Contains(errors, e => e.ErrorType == ErrorType.Error && e.Message.StartsWith("Style property Size is not supported."));
            Assert.Contains(errors, e => e.ErrorType == ErrorType.Warning && e.Message.StartsWith("Style value Wavy is not a well known value for FontStyle."));
            // A redefined style is a warning, not an error.
            Assert.Contains(errors, e => e.ErrorType == ErrorType.Warning && e.Message == "Question style for b has been redefined.");
            var unknown = Assert.Single(errors, e => e.Message == "Question style c references an unexisting question.");
            Assert.Equal(ErrorType.Error, unknown.ErrorType);
            Assert.Equal(9, unknown.Line);
            var control = Assert.Single(errors, e => e.Message == "Control radio is not valid for type integer in question a.");
            Assert.Equal(ErrorType.Warning, control.ErrorType);
            var aStyle = model.CollectChildren<QuestionStyle>().Single(s => s.Name == "a");
            // The first property of a is its Control, and after validation it reads text instead
            // of the rejected radio.
            Assert.Equal("text", Assert.IsType<TermExpression>(aStyle.StyleProperties.First().Value).Identifier);
        }

        [Fact]
        public void InferenceAddsOnlyTheMissingQuestionStyles()
        {
            FormStyle bare;
            Validate(Form("a: \"A?\" integer\n if (true) { b: \"B?\" boolean }"), out bare);
            // With no style block, inference creates one named after the form and adds a question
            // style for each question, including b inside the clause.
            QLSInference.Infer(bare);
            Assert.Equal("F", bare.Style.Name);
            Assert.Equal(new[] { "a", "b" }, bare.Style.StyleDefinitions.Select(d => d.Name));
            Assert.All(bare.Style.StyleDefinitions, d => Assert.IsType<QuestionStyle>(d));

            FormStyle styled;
            Validate(Form("a: \"A?\" integer\n b: \"B?\" boolean") + "\nstyle F \"Caption\" { section s \"S\" { b: { Color: Red; } } }", out styled);
            QLSInference.Infer(styled);
            Assert.Equal("Caption", styled.Style.Label);
            // An existing style keeps its label and its section s. Only a, which has no style, is
            // added after s; b, already styled inside s, is not added again.
            Assert.Equal(new[] { "s", "a" }, styled.Style.StyleDefinitions.Select(d => d.Name));
        }
    }
}
