/*
 * Writes models to files in each serialization format, reads them back, and compares the two with
 * Diff, which sends every difference to an error reporter. Each test instance creates its own
 * temporary folder in the constructor and deletes it with its contents in Dispose, so tests don't
 * share files and leave none behind. Other tests check elements below the root, ids under clone
 * and copy, the messages from Diff and DiffUtil, and merging one form into another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using ObraRen.QExp;
using ObraRen.QL;
using ObraRen.QL.Parser;
using ObraRen.QLS;
using Xunit;

namespace ObraRen.Tests
{
    public class PersistenceTests : IDisposable
    {
        /// <summary>
        /// A Guid in "N" form (32 hex digits, no dashes) makes the folder name unique to each test
        /// instance.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "obraRen-tests-" + Guid.NewGuid().ToString("N"));

        public PersistenceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Passing true deletes the folder together with every file in it.
            Directory.Delete(_folder, true);
        }

        private static void AssertSame(IModelElement expected, IModelElement actual)
        {
            var reporter = new SimpleErrorReporter();
            Assert.NotNull(actual);
            // Diff returns false when anything differs. The collected messages form the assertion
            // message, so a failure lists each difference.
            Assert.True(expected.Diff(actual, reporter), string.Join("\n", reporter.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void StyledModelReadsBackInEveryFormat()
        {
            var model = ParsingTests.ParseSample("Sample with style");
            // The label gets quotes and braces, which several of the formats use as syntax, so
            // each format must escape them and read them back.
            model.Form.GetQuestion("comments").Label = "Say \"why\" {here}";
            var formats = new[]
            {
                ESerializationFormat.Essential, ESerializationFormat.EssentialGzip, ESerializationFormat.EssentialGzipBase64,
                ESerializationFormat.Xml, ESerializationFormat.XmlGzip, ESerializationFormat.Json, ESerializationFormat.Yaml, ESerializationFormat.Binary,
            };
            // Each round trip uses a new reporter and requires it to stay empty, so a format that
            // reads back an equal model but still logs an error fails.
            Action<string, ESerializationFormat> roundTrip = (file, format) =>
            {
                var reporter = new SimpleErrorReporter();
                model.SerializeFile(file, format, reporter);
                AssertSame(model, FormStyle.DeserializeFile(file, format, reporter));
                Assert.Empty(reporter.Errors);
            };
            foreach (var format in formats)
            {
                // The extension here is the enum name, for example model.Json, so this pass relies
                // on the format being given explicitly.
                roundTrip(Path.Combine(_folder, "model." + format), format);
            }
            // The gzip XML is written over a larger file that is there already.
            File.WriteAllText(Path.Combine(_folder, "model.xml.gz"), new string('x', 100000));
            // The extensions follow the order of the formats above, so Auto must pick each format
            // from the file name alone.
            foreach (var extension in new[] { ".txt", ".gz", ".b64", ".xml", ".xml.gz", ".json", ".yaml", ".bin" })
            {
                roundTrip(Path.Combine(_folder, "model" + extension), ESerializationFormat.Auto);
            }
            // The file must now be smaller than the 100000 bytes written before, so saving
            // replaced the old content and left none of its tail.
            Assert.True(new FileInfo(Path.Combine(_folder, "model.xml.gz")).Length < 100000);
            // The Xml and Json files start with their usual markers, which shows that Auto chose
            // those formats from the extension.
            Assert.StartsWith("<?xml", File.ReadAllText(Path.Combine(_folder, "model.xml")));
            Assert.StartsWith("{", File.ReadAllText(Path.Combine(_folder, "model.json")));
        }

        [Fact]
        public void ElementsHoldingTheirOwnTypeReadBackFromTheirRoot()
        {
            // The nesting puts a clause inside a clause and a subtraction inside a subtraction, so
            // each element holds a child of its own type.
            var form = new QLParser().Parse("form F { if (a) { if (b) { q: \"Q?\" money((x - y) - z) } } }", "", new SimpleErrorReporter()).Model;
            var outer = form.AllClauses.First();
            var file = Path.Combine(_folder, "clause.txt");
            // The reporter is null, so these calls run with nowhere to report errors.
            outer.SerializeFile(file, ESerializationFormat.Essential, null);
            // The static DeserializeFile on the element's own class reads the file back as that
            // type.
            AssertSame(outer, ClauseBlock.DeserializeFile(file, ESerializationFormat.Essential, null));

            var calculation = (BinaryExpression)form.GetQuestion("q").Calculation;
            calculation.SerializeFile(file, ESerializationFormat.Essential, null);
            AssertSame(calculation, BinaryExpression.DeserializeFile(file, ESerializationFormat.Essential, null));

            var style = new ObraRen.QLS.Parser.QLSParser().Parse("form F { q: \"Q?\" boolean } style F \"F\" { section a \"A\" { section b \"B\" { q: { Color: Red; } } } }", "", new SimpleErrorReporter()).Model;
            var section = style.CollectChildren<SectionStyle>().First();
            section.SerializeFile(file, ESerializationFormat.Essential, null);
            AssertSame(section, SectionStyle.DeserializeFile(file, ESerializationFormat.Essential, null));
        }

        [Fact]
        public void CloneIsEqualAndCopyHasNewIds()
        {
            var model = ParsingTests.ParseSample("Sample with style");

            // Clone keeps ids: the clone has no differences from the model and carries the same
            // Id.
            var clone = model.Clone();
            AssertSame(model, clone);
            Assert.Equal(model.Id, clone.Id);

            // Copy gives its elements new ids, none shared with the model. Diff still finds no
            // difference, so Diff does not compare ids.
            var copy = (FormStyle)model.Copy();
            AssertSame(model, copy);
            Assert.Empty(copy.CollectChildren<IModelElement>().Select(e => e.Id).Intersect(model.CollectChildren<IModelElement>().Select(e => e.Id)));

            var question = model.Form.GetQuestion("valueResidue");
            // Copying a single question gives back a Question, with a new Id.
            var pasted = Assert.IsType<Question>(question.Copy());
            AssertSame(question, pasted);
            Assert.NotEqual(question.Id, pasted.Id);
        }

        [Fact]
        public void DiffReportsTheDifference()
        {
            var left = new QLParser().Parse("form F { a: \"A?\" boolean  b: \"B?\" integer }", "", new SimpleErrorReporter()).Model;
            var right = new QLParser().Parse("form F { a: \"A?\" boolean  b: \"B!\" integer }", "", new SimpleErrorReporter()).Model;
            var reporter = new SimpleErrorReporter();

            // Only b's label differs, so Diff returns false with one error that names the property
            // and points at b in the left model.
            Assert.False(left.Diff(right, reporter));
            var error = Assert.Single(reporter.Errors);
            Assert.Contains("property Label has a different value", error.Message);
            Assert.Same(left.GetQuestion("b"), error.ModelElement);

            var element = left.GetQuestion("a");
            var primitives = new SimpleErrorReporter();
            // The same values in a different order compare equal, and null counts as an ordinary
            // value.
            Assert.True(DiffUtil.DiffPrimitiveList(element, "Tags", new List<string> { null, "a" }, new List<string> { "a", null }, primitives));
            // In this call x is only on the left and y only on the right. In the next, 0 is only
            // on the left and 2 only on the right.
            Assert.False(DiffUtil.DiffPrimitiveList(element, "Tags", new List<string> { "x", "a", "b" }, new List<string> { "a", "b", "y" }, primitives));
            Assert.False(DiffUtil.DiffPrimitiveList(element, "Counts", new List<int> { 0, 1 }, new List<int> { 1, 2 }, primitives));
            // Word 9 of each message is the value. Only x and 0 appear, so the right-only y and 2
            // add no entry, yet both calls return false.
            Assert.Equal(new[] { "x", "0" }, primitives.Errors.Select(e => e.Message.Split(' ')[9]));
            Assert.All(primitives.Errors, e => Assert.EndsWith("is only on the left side.", e.Message));
        }

        [Fact]
        public void MergeJoinsTheQuestionsOfTwoForms()
        {
            var left = new QLParser().Parse("form F { a: \"A?\" boolean  if (a) { b: \"B?\" integer } }", "", new SimpleErrorReporter()).Model;
            var right = new QLParser().Parse("form F { a: \"A, new?\" boolean  c: \"C?\" string }", "", new SimpleErrorReporter()).Model;

            // The merge keeps the left form's order and adds c after the nested b. A question
            // found in both forms takes the right form's label.
            Assert.True(left.MergeModel(right, new SimpleErrorReporter()));
            Assert.Equal(new[] { "a", "b", "c" }, left.AllQuestions.Select(q => q.Name));
            Assert.Equal("A, new?", left.GetQuestion("a").Label);
        }
    }
}
