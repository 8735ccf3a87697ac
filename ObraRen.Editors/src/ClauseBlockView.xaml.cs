/*
 * Code-behind for the clause block view: when its data context becomes a clause block whose
 * condition is null, it gives that block an empty term expression as its condition.
 */
namespace ObraRen.Editors
{
    using System.Windows.Controls;
    using System.Windows;

    public partial class ClauseBlockView : UserControl
    {
        public ClauseBlockView()
        {
            this.InitializeComponent();
            
            // The handler is attached after InitializeComponent, so it runs on each later data
            // context change, including the first assignment.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ClauseBlockView_DataContextChanged);            
        }

        private void ClauseBlockView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            QL.ClauseBlock clauseBlock = this.DataContext as QL.ClauseBlock;
            
            // A removed item's view is left with a placeholder data context, not a clause block.
            if (clauseBlock != null && clauseBlock.Condition == null)
                clauseBlock.Condition = new QExp.TermExpression();
        }
    }
}
