/*
 * Maps question names to questions so that type checking and style validation can look them up.
 */
using ObraRen.QL;
using System.Collections.Generic;

namespace ObraRen.Validators
{
    public class SymbolTable
    {
        public SymbolTable()
        {
            this.Questions = new Dictionary<string, Question>();
        }
        public Dictionary<string, Question> Questions { get; private set; }

        public void AddQuestion(Question q)
        {
            // Dictionary.Add throws on a repeated name, so each question can be added only once.
            Questions.Add(q.Name, q);
           
        }

        public Question LocateQuestion(string name)
        {
            // Unknown names yield null.
            if (Questions.ContainsKey(name)) return Questions[name];
            return null;
        }
    }
}
