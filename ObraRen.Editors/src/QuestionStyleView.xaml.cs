/*
 * Code-behind for the question style view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace ObraRen.Editors
{
    public partial class QuestionStyleView : UserControl
    {
        public QuestionStyleView()
        {
            InitializeComponent();
        }
    }
}
