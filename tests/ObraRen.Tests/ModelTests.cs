/*
 * Exercises behaviour that the parsed styled sample shares across its elements: the back-links set
 * by BuildModelIndexes, equality between elements, and change notices that bubble up to the root.
 */
using System.Collections.Generic;
using System.Linq;
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using ObraRen.QL;
using ObraRen.QL.Parser;
using ObraRen.QLS;
using Xunit;

namespace ObraRen.Tests
{
    public class ModelTests
    {
        [Fact]
        public void BuildModelIndexesLinksEachElementToItsModelAndContainer()
        {
            var model = ParsingTests.ParseSample("Sample with style");
            model.BuildModelIndexes();

            // The root itself is skipped, since only the elements below it should point back to it
            // as their Model.
            Assert.All(model.CollectChildren<IModelElement>().Where(e => e != model), e => Assert.Same(model, e.Model));
            var residue = model.Form.GetQuestion("valueResidue");
            // The links reach every level: a question inside the single clause has that clause as
            // its container, and its calculation has the question.
            Assert.Same(model.Form.AllClauses.Single(), residue.ContainerModelElement);
            Assert.Same(residue, residue.Calculation.ContainerModelElement);
            var color = model.CollectChildren<StyleProperty>().First(p => p.Key == "Color" && p.QuestionStyle.Name == "hasSoldHouse");
            // This question style sits inside a section, so its container is the SectionStyle and
            // not the root style.
            Assert.IsType<SectionStyle>(color.QuestionStyle.ContainerModelElement);
        }

        [Fact]
        public void ElementsAreEqualByTypeAndContent()
        {
            var model = ParsingTests.ParseSample("Sample with style");
            // Comparing an element with its own hash code, an int, must give false, so Equals
            // never matches a value that is not an element.
            Assert.All(model.CollectChildren<IModelElement>(), e => Assert.False(e.Equals(e.GetHashCode())));

            var clauses = new QLParser().Parse("form F { if (a) { q: \"Q?\" boolean  q: \"Q?\" boolean } if (a) { } if (a) { x: \"X?\" boolean  y: \"Y?\" boolean } if (a) { y: \"Y?\" boolean  x: \"X?\" boolean } }", "", new SimpleErrorReporter()).Model.AllClauses.ToList();
            // Clauses 0 and 1 share a condition but differ in body. Clauses 2 and 3 hold the same
            // questions in reverse order, so block order counts toward equality.
            Assert.NotEqual(clauses[0], clauses[1]);
            Assert.NotEqual(clauses[2], clauses[3]);
            Assert.Equal(clauses[0], clauses[0].Copy());
        }

        [Fact]
        public void EditsInsideTheModelRaisePropertyChangedOnTheRoot()
        {
            var model = ParsingTests.ParseSample("Sample with style");
            var changes = new List<string>();
            model.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            model.Form.GetQuestion("comments").Label = "Comments:";
            // A label edit deep in the form is reported once, under the root's Form property name.
            Assert.Equal(new[] { "Form" }, changes);

            model.Form.AllClauses.Single().Blocks.Add(new Question { Name = "extra", Label = "Extra?", Type = "boolean" });
            model.CollectChildren<StyleProperty>().First().Key = "Color";
            // Adding a block also reports Form, while a style property edit reports Style, so the
            // name tells which branch of the root changed.
            Assert.Equal(new[] { "Form", "Form", "Style" }, changes);
        }
    }
}
