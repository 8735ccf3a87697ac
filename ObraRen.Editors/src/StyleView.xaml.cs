/*
 * Code-behind for the style view; it only loads the XAML-defined content.
 */
namespace ObraRen.Editors
{
    using System.Windows.Controls;

    public partial class StyleView : UserControl
    {
        public StyleView()
        {
            this.InitializeComponent();
        }
    }
}
