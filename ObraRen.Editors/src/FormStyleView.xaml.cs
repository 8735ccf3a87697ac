/*
 * Selects the editors that show a given model element in the document panel. It clears the current
 * selection, focuses the first matching editor, and once the dispatcher is idle focuses and
 * selects every editor from the first match to the last, including any in between. When no editor
 * shows the element, it retries with the element's container, walking upward until a match is
 * found or a null container ends the search.
 */
namespace ObraRen.Editors
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Evvidor.Editors.Text;
    using Evvidor.Onion;

    public partial class FormStyleView : UserControl
    {
        public FormStyleView()
        {
            this.InitializeComponent();
        }

        public void SelectElement(IModelElement modelElement)
        {
            if (modelElement == null)
                return;

            this.documentPanel.ClearSelection();

            var allEditors = this.documentPanel.Editors;
            var matchedEditors = allEditors.Where(E => E.DataContext == modelElement);
         
            if (matchedEditors.Count() > 0)
            {
                var firstIndex = allEditors.IndexOf(matchedEditors.First());
                allEditors[firstIndex].Focus();

                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    for (int i = firstIndex; i <= allEditors.IndexOf(matchedEditors.Last()); i++)
                    {
                        allEditors[i].Focus();
                        allEditors[i].SelectAll();
                    }
                }));

                return;
            }

            this.SelectElement(modelElement.ContainerModelElement);
        }
    }
}
