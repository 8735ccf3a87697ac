/*
 * Code-behind for the section style view; it only loads its XAML content.
 */
namespace ObraRen.Editors
{
    using System.Windows.Controls;

    public partial class SectionStyleView : UserControl
    {
        public SectionStyleView()
        {
            this.InitializeComponent();
        }
    }
}
