/*
 * Checks the calculation editor's text as it changes. Non-empty text is parsed as an expression;
 * if parsing gives nothing or only a bare term, the editor shows "Invalid Expression". Otherwise,
 * including for empty text, the error is cleared.
 */
namespace ObraRen.Editors
{
    using System.Windows.Controls;
    using Evvidor.Editors;

    public partial class QuestionView : UserControl
    {
        public QuestionView()
        {
            this.InitializeComponent();
        }

        private void Calculation_TextChanged(object sender, TextChangedArgs e)
        {
            var textEditor = (Evvidor.Editors.Text.TextEditor)sender;

            if (!string.IsNullOrEmpty(textEditor.Text))
            {
                var parser = new QExp.Parser.QExpParser();
                var expression = parser.Parse(textEditor.Text, string.Empty, new Evvidor.Onion.Validation.SimpleErrorReporter()).Model;

                if (expression == null || expression is QExp.TermExpression)
                {
                    textEditor.Error = "Invalid Expression"; return;
                }
            }
            
            textEditor.Error = string.Empty;
        }
    }
}
