/*
 * Code-behind for the form view; it only loads the XAML-defined content.
 */
namespace ObraRen.Editors
{
    using System.Windows.Controls;

    public partial class FormView : UserControl
    {
        public FormView()
        {
            this.InitializeComponent();
        }
    }
}
