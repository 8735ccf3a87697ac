/*
 * Checks the HTML page that the renderer builds from the styled sample. Each test parses a sample,
 * builds its indexes, validates it, infers the missing styles and renders it, then looks for fixed
 * fragments of markup and script in the page. The fragments pin down exact spacing and quoting, so
 * a change in the output format breaks these checks even when the page still works. A null model
 * is expected to give the invalid-specification page instead.
 */
using Evvidor.Onion.Validation;
using ObraRen.Generator;
using ObraRen.Models;
using ObraRen.Validators;
using Xunit;

namespace ObraRen.Tests
{
    public class GeneratorTests
    {
        /// <summary>
        /// The steps run in a fixed order: indexes are built before validation, and inference runs
        /// only once the model has passed validation, so the renderer gets a validated model with
        /// inferred styles.
        /// </summary>
        private static string RenderSample(string title, bool debugMode)
        {
            var model = ParsingTests.ParseSample(title);
            model.BuildModelIndexes();
            Assert.True(new QlsModelValidator().ValidateModel(model, new SimpleErrorReporter()));
            QLSInference.Infer(model);
            return new HtmlRenderer().Render(model, debugMode);
        }

        [Fact]
        public void StyledSampleRendersAWorkingPage()
        {
            var page = RenderSample("Sample with style", true);

            Assert.Contains("<h1>Tax Form. Welcome back, one more time! }:-D</h1>", page);
            Assert.Contains("<fieldset class=\"section\"><legend>Section 1</legend>\n<div class=\"slot\" data-name=\"hasSoldHouse\"></div>\n<div class=\"slot\" data-name=\"hasMaintLoan\"></div>\n</fieldset>", page);
            // A conditional block renders as a blk call that takes a condition function and a body
            // function. Each expression is wrapped in with (v), so its identifiers resolve against
            // the answer values.
            Assert.Contains("blk(function (v) { with (v) { return (/*x*/ hasSoldHouse /*x*/); } }, function () {\n    q(\"sellYear\", \"Year when the house was sold:\", \"integer\", null);", page);
            Assert.Contains("q(\"valueResidue\", \"Value residue:\", \"money\", function (v) { with (v) { return (/*x*/ sellingPrice - privateDebt /*x*/); } });", page);
            Assert.Contains("st(\"hasBoughtHouse\", { \"Font\": function (v) { with (v) { return (/*x*/ Calibri /*x*/); } }, \"FontStyle\": function (v) { with (v) { return (/*x*/ Italic /*x*/); } }, \"Color\": function (v) { with (v) { return (/*x*/ Red /*x*/); } }, \"Control\": function (v) { with (v) { return (/*x*/ combobox /*x*/); } } });", page);
            Assert.Contains("\"Color\": function (v) { with (v) { return (/*x*/ ( sellingPrice > 1000 ) ? Black : Red /*x*/); } }", page);
            // A question style with no properties still gets an st call, with an empty object.
            Assert.Contains("st(\"comments\", {  });", page);
            Assert.Contains("var formName = \"Box1HouseOwning\";", page);
            Assert.Contains("window.external.SaveForm(formName, \"{\" + parts.join(\",\") + \"}\");", page);
            Assert.Contains("var debugMode = true;", page);
            // The two renders here differ only in the debugMode flag.
            Assert.Contains("var debugMode = false;", RenderSample("Sample with style", false));
        }

        [Fact]
        public void NoModelRendersTheInvalidModelPage()
        {
            Assert.Contains("<h1>The specification is not valid</h1>", new HtmlRenderer().Render(null, true));
        }
    }
}
