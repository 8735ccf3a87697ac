/*
 * Checks ModelCollection as a view over an observable list. The view shows only the list's model
 * elements, skipping nulls and other objects, and follows later changes to the list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Evvidor.Editors;
using ObraRen.QL;
using Xunit;

namespace ObraRen.Tests
{
    public class StructuredEditorTests
    {
        [Fact]
        public void EditorListAndModelListStayInStep()
        {
            var a = new Question { Name = "a" };
            var b = new Question { Name = "b" };
            var blocks = new ObservableCollection<Block> { null, a, b };
            var collection = new ModelCollection(blocks);

            ClipboardHelper.Clear();
            ClipboardHelper.Mode = ClipboardMode.Copy;
            ClipboardHelper.Take(b);
            // The copied b is added to the underlying list, which then holds two b's, and the view
            // still equals the list without its null.
            ClipboardHelper.Paste(collection, 0);
            Assert.Equal(new[] { null, "a", "b", "b" }, blocks.Select(q => q == null ? null : q.Name));
            Assert.Equal(blocks.Where(q => q != null), collection);

            var mixed = new ObservableCollection<object> { "text", a };
            var view = new ModelCollection(mixed);
            // Items added after the view was made appear in it only when they are model elements.
            mixed.Add("more");
            mixed.Add(b);
            Assert.Equal(new[] { a, b }, view);
        }
    }
}
