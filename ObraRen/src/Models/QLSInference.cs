/*
 * Fills gaps in a form style: it makes sure a style exists with a name and label taken from the
 * form, adds a bare question style for each question that has no style definition of the same
 * name, and then rebuilds the model indexes.
 */
using System.Linq;
using ObraRen.QL;
using ObraRen.QLS;

namespace ObraRen.Models
{
    public class QLSInference
    {
        public static void Infer(ObraRen.QLS.FormStyle formStyle)
        {
            // A new style gets a prefixed label (form "Tax" gives "FormTax"), while an existing
            // style with an empty label gets just "Tax".
            if (formStyle.Style == null)
                formStyle.Style = new Style
                {
                    Name = formStyle.Form.Name,
                    Label = "Form" + formStyle.Form.Name
                };
            else
            {
                if (string.IsNullOrEmpty(formStyle.Style.Label)) formStyle.Style.Label = formStyle.Form.Name;
                if (string.IsNullOrEmpty(formStyle.Style.Name)) formStyle.Style.Name = formStyle.Form.Name;
            }
            foreach (Question question in formStyle.Form.AllQuestions)
            {
                // Matches against every StyleDef found by CollectChildren, not only the direct
                // StyleDefinitions list.
                var styleDefinitions = formStyle.Style.CollectChildren<QLS.StyleDef>().ToList();
                var exists = styleDefinitions.Exists(sd => sd.Name == question.Name);
                if (!exists)
                    formStyle.Style.StyleDefinitions.Add(new QuestionStyle
                    {
                        Name = question.Name,
                    });
            }
            // Runs after all additions, so the rebuild sees the inferred styles.
            formStyle.BuildModelIndexes();
        }
    }
}
