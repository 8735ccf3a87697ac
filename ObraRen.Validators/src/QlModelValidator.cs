/*
 * Validates a parsed question form in stages and reports each problem to the supplied error
 * reporter. ValidateModel first walks every block, recursing into if-clauses, to catch duplicate
 * question names. It then checks that every referenced term names a question, builds a dependency
 * graph to look for cycles, and finally infers and checks expression types. The cycle and type
 * stages run only while the earlier stages pass, and the type stage fills the public SymbolTable,
 * which the style validator reads afterwards.
 */
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using ObraRen.QExp;
using ObraRen.QL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObraRen.Validators
{
    public class QlModelValidator : ModelValidatorBase
    {

        /// <summary>
        /// Holds the question names met so far; it is filled during the block walk and never
        /// cleared, so it keeps names across calls on the same instance.
        /// </summary>
        Dictionary<string, Question> _dicQuestionIds = new Dictionary<string, Question>();
        /// <summary>
        /// Holds if-clauses keyed by Id; Dictionary.Add throws if the same clause Id is met twice.
        /// </summary>
        Dictionary<Guid, ClauseBlock> _dicIfClauses = new Dictionary<Guid, ClauseBlock>();
        
        IErrorReporter _errorReporter;
        Form _currentModel;
        /// <summary>
        /// Filled only when the type stage runs, which needs every earlier stage to pass; otherwise
        /// it stays empty.
        /// </summary>
        public SymbolTable SymbolTable = new SymbolTable();

        public override bool ValidateModel(IModel model, IErrorReporter errorReporter)
        {
            _errorReporter = errorReporter;
            bool isValid = true;

            // A null model counts as valid, while any other model that is not a Form throws below.
            if (model==null) return true;
            _currentModel = model as Form;
            if (_currentModel == null && model!=null) throw new ArgumentException("Model should be of type Ql.Form");

            foreach (var block in _currentModel.Blocks)
            {
                if (block is Question)
                {
                    isValid &= ValidateQuestion(block as Question);
                }
                else if (block is ClauseBlock)
                {
                    isValid &= ValidateClauseBlock(block as ClauseBlock);
                }
                else throw new ApplicationException("Unsupported block.");
            }

            // This runs even after duplicate errors, so undefined names are reported in the same
            // pass.
            isValid &= CheckAllTermsDefined();
            
            
            // The cycle check must not run with undefined names: the graph has no node for them,
            // LocateNodeFor returns null, and linking that null would throw.
            if (isValid)
                isValid &= CheckForCyclidDependencies();

            // Type checking adds every question to SymbolTable with Dictionary.Add, so it relies
            // on the duplicate check having passed.
            if (isValid)
                isValid &= CheckTypes();

            return isValid;
        }


        private bool ValidateQuestion(Question question)
        {
            bool isValid = true;
            // The first definition is kept, and each later one with the same name is reported
            // against itself.
            if (_dicQuestionIds.ContainsKey(question.Name))
            {
                _errorReporter.ReportError(ErrorType.Error, string.Format("Question {0} is defined more than once.", question.Name), question, question.Name);
                isValid = false;
            }
            else
            {
                _dicQuestionIds.Add(question.Name, question);
            }

            return isValid;
        }

        private bool ValidateClauseBlock(ClauseBlock clause)
        {
            // Nested blocks go through the same walk, so questions inside clauses share one
            // duplicate-name scope with top-level ones.
            _dicIfClauses.Add(clause.Id, clause);


            bool isValid = true;

            foreach (var block in clause.Blocks)
            {
                if (block is Question)
                {
                    isValid &= ValidateQuestion(block as Question);
                }
                else if (block is ClauseBlock)
                {
                    isValid &= ValidateClauseBlock(block as ClauseBlock);

                }
                else throw new ApplicationException("Unsupported block.");
            }
            return isValid;
        }

        private bool CheckForCyclidDependencies()
        {
            // Holds every block keyed by name; a later block with the same name replaces an
            // earlier one.
            Dictionary<string, Block> dicBlocks = new Dictionary<string, Block>();
            Dictionary<string, Question> allQuestions = new Dictionary<string, Question>();


            _currentModel.Visit(mi =>
            {
                var block = mi as Block;
                if (block != null)
                {
                    dicBlocks[block.Name] = block;

                }

                var q = mi as Question;
                if (q != null)
                {
                    allQuestions[q.Name] = q;

                }

            });

            // Only questions become nodes; clause blocks add edges but no nodes of their own.
            var graph = new DependenceGraph<Block>();
            foreach (var question in allQuestions.Values)
            {
                graph.AddNode(new Node<Block>(question.Name, question));
            }

            foreach (var block in dicBlocks.Values)
            {
                Question question = block as Question;
               if (question != null)
               {
                   var nodeQuestion = graph.LocateNodeFor(question.Name);
                    // A computed question depends on each question its calculation references;
                    // these lookups succeed because undefined terms were already rejected.
                    if (question.Calculation != null)
                   {
                       var dependences = question.Calculation.Dependences;
                       foreach (var dep in dependences)
                       {
                           var nodeDep = graph.LocateNodeFor(dep.Identifier);
                           nodeQuestion.AddDependence(nodeDep);
                       }
                   }
               }

               ClauseBlock ifClause = block as ClauseBlock;
               if (ifClause != null)
               {
                   var dependences = ifClause.Condition.Dependences;
                   var nestedQuestions = ifClause.GetAllNestedQuestions();
                   List<Node<Block>> nodesDeps = dependences.Select(t=> graph.LocateNodeFor(t.Identifier)).ToList();
                   List<Node<Block>> nodesQuestions = nestedQuestions.Select(q => graph.LocateNodeFor(q.Name)).ToList();
                   foreach (var nd in nodesDeps)
                   {
                       foreach (var nq in nodesQuestions)
                       {
                           // Null nodes are skipped, so a condition term without a matching
                           // question adds no edge.
                           if (nd!=null && nq!=null) nq.AddDependence(nd);
                       }
                   }
                   
               }
            }

            var cycles = graph.LocateCycles();
            graph.PrintDependences();

            foreach (var cycle in cycles)
            {
                string questions = string.Join(", ", cycle.Select(it => it.Key));
                // Each cycle is reported once, attached to the first node in its list.
                if (cycle.Count > 0) _errorReporter.ReportError(ErrorType.Error, string.Format("Cyclid dependency found between questions {0}.",questions), cycle[0].Item,cycle[0].Item.Name);
            }

            return cycles.Count == 0;
        }


        bool CheckAllTermsDefined()
        {
            bool isValid = true;
            // Both collections span the whole form, so a question counts as defined wherever it
            // appears, whether before, after or inside a clause relative to its use.
            var allTerms = _currentModel.CollectChildren<TermExpression>();
            var allQuestions = _currentModel.CollectChildren<Question>();

            Dictionary<string, Question> dicQuestions = new Dictionary<string, Question>();
            Dictionary<string, TermExpression> dicTerms = new Dictionary<string, TermExpression>();

            foreach (var question in allQuestions)
            {
                dicQuestions[question.Name] = question;
            }

            foreach (var term in allTerms)
            {
                // Keying by identifier reports each undefined name once, and the error is tied to
                // the last term collected with that name.
                dicTerms[term.Identifier] = term;
            }

            foreach (var term in dicTerms.Values)
            {
                if (!dicQuestions.ContainsKey(term.Identifier))
                {
                    _errorReporter.ReportError(ErrorType.Error, string.Format("{0} is undefined.", term.Identifier), term, term.Identifier);
                    isValid = false;
                }

            }

            return isValid;
        }

        bool CheckTypes()
        {
            // The stage is judged by the reporter's error count, so any error raised while typing,
            // including inside BuildTypeFor and CheckValidQuestionType, fails it.
            int totalErrorsBeforeCheck = this._errorReporter.Errors.Count;

            var allQuestions = _currentModel.CollectChildren<Question>().ToList();
            var allClauses = _currentModel.CollectChildren<ClauseBlock>().ToList();

            // Questions go into the symbol table first because term types are read from it; typing
            // a condition before its question is added would report the term as undefined.
            foreach (var question in allQuestions)
            {
                BuildTypeFor(question, this.SymbolTable);
            }

            foreach (var clause in allClauses)
            {
                BuildTypeFor(clause.Condition, this.SymbolTable);
            }

            // Calculations are typed last, after every question is registered.
            foreach (var question in allQuestions)
            {
                if (question.Calculation != null)
                {
                    BuildTypeForQuestionCalculation(question, this.SymbolTable);
                }
            }

            return totalErrorsBeforeCheck == this._errorReporter.Errors.Count;
        }

        /// <summary>
        /// Infers an element's type bottom-up, stores it on the element's Type and returns it.
        /// Children are typed before their parent, so an operator sees its operands' types; an
        /// operand that failed carries "invalidType" upward.
        /// </summary>
        string BuildTypeFor(IModelElement modelElement, SymbolTable symTable)
        {
            if (modelElement == null) throw new ArgumentNullException("modelElement");
            var question = modelElement as Question;
            if (question != null)
            {
                // Registers the question and returns its enum name in lower case, e.g. Integer
                // becomes "integer".
                string questionType = question.QuestionType.ToString().ToLower();
                CheckValidQuestionType(question);
                symTable.AddQuestion(question);
                return questionType;
            }

            var termExpression = modelElement as TermExpression;
            if (termExpression != null)
            {
                var questionRef = symTable.LocateQuestion(termExpression.Identifier);
                if (questionRef == null)
                {
                    _errorReporter.ReportError(ErrorType.Error, string.Format("{0} is undefined.", termExpression.Identifier), termExpression, termExpression.Identifier);
                }
                else
                {
                    // A reference takes the type text of the question it names.
                    termExpression.Type = questionRef.Type;
                }
                // For an undefined name this returns whatever Type already held, which may be
                // null.
                return termExpression.Type;
            }

            var unaryExpression = modelElement as UnaryExpression;
            if (unaryExpression != null)
            {

                var innerType = BuildTypeFor(unaryExpression.InnerExpression, symTable);
                if (!TypeUtils.OperatorSupportTypes(unaryExpression.Operator, innerType))
                {
                    _errorReporter.ReportError(ErrorType.Error, string.Format("Expression '{0}' has a invalid type.", unaryExpression.ToString()), unaryExpression, unaryExpression.GetLocalId());
                    unaryExpression.Type = "invalidType";
                }
                else
                {
                    unaryExpression.Type = TypeUtils.CalculateTypeFor(unaryExpression.Operator, innerType);
                }
                return unaryExpression.Type;
            }

            var binaryExpression = modelElement as BinaryExpression;
            if (binaryExpression != null)
            {
                var leftType = BuildTypeFor(binaryExpression.Left, symTable);
                var rightType = BuildTypeFor(binaryExpression.Right, symTable);

                if (!TypeUtils.OperatorSupportTypes(binaryExpression.Operator, leftType, rightType))
                {
                    _errorReporter.ReportError(ErrorType.Error, string.Format("Expression '{0}' has a invalid type.", binaryExpression.ToString()), binaryExpression, binaryExpression.GetLocalId());
                    binaryExpression.Type = "invalidType";
                }
                else
                {
                    binaryExpression.Type = TypeUtils.CalculateTypeFor(binaryExpression.Operator, leftType, rightType);
                }
                return binaryExpression.Type;
            }

            var ternaryExpression = modelElement as TernaryExpression;
            if (ternaryExpression != null)
            {
                var conditionType = BuildTypeFor(ternaryExpression.Condition, symTable);
                // The positive branch decides the result type; the negative branch must be of a
                // type that can be compared with it.
                var positiveType = BuildTypeFor(ternaryExpression.PositiveExpression, symTable);
                var negativeType = BuildTypeFor(ternaryExpression.NegativeExpression, symTable);

                // The condition must be boolean; a mismatch is reported but typing continues.
                if (!TypeUtils.IsBoolean(conditionType))
                {
                    _errorReporter.ReportError(ErrorType.Error, string.Format("Condition '{0}' is expected to be boolean but has type: {1}."
                                    , ternaryExpression.Condition, ternaryExpression.Condition.Type)
                                , ternaryExpression.Condition, ternaryExpression.Condition.GetLocalId());
                }
                // The branches must be comparable with ==; this check is skipped when either
                // branch type is null, as with an undefined term.
                if (positiveType != null && negativeType != null && !TypeUtils.OperatorSupportTypes("==", positiveType, negativeType))
                {
                    _errorReporter.ReportError(ErrorType.Error, string.Format("Expression '{0}' has a invalid type.", ternaryExpression.ToString()), ternaryExpression, ternaryExpression.GetLocalId());
                }

                ternaryExpression.Type = ternaryExpression.PositiveExpression.Type;
                return ternaryExpression.Type;
            }

            var numericExpression = modelElement as NumericExpression;
            if (numericExpression != null)
            {
                numericExpression.Type = TypeUtils.CalculateTypeFor(numericExpression.Value);
                return numericExpression.Type;
            }

            var literalExpression = modelElement as LiteralExpression;
            if (literalExpression != null)
            {
                literalExpression.Type = "string";
                return literalExpression.Type;
            }

            var boolLiteralExpression = modelElement as BooleanLiteralExpression;
            if (boolLiteralExpression != null)
            {
                boolLiteralExpression.Type = "boolean";
                return boolLiteralExpression.Type;
            }

            var parentesisExpression = modelElement as ParentesisExpression;
            if (parentesisExpression != null)
            {
                parentesisExpression.Type = BuildTypeFor(parentesisExpression.InnerExpression, symTable);
                return parentesisExpression.Type;
            }
            // Any element type not handled above stops validation with an exception.
            throw new ApplicationException("Unimplemented case for:" + modelElement.GetType());
        }

        private void BuildTypeForQuestionCalculation(Question question, SymbolTable symTable)
        {
            var expressionType = BuildTypeFor(question.Calculation, symTable);
            // The match against the enum name ignores case, so "integer" satisfies
            // QuestionType.Integer; a "boolean" expression on an Integer question is reported with
            // both type names.
            if (!expressionType.Equals(question.QuestionType.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                _errorReporter.ReportError(ErrorType.Error, string.Format("Invalid type for {0}. Expected {1} but evaluated to: {2}."
                                , question.Name, question.QuestionType.ToString(), expressionType)
                                , question.Calculation, question.Calculation.GetLocalId());
            }
        }



        /// <summary>
        /// A question with no type text gets the "missing" error; type text that maps to None
        /// gets the "unsupported" error.
        /// </summary>
        private bool CheckValidQuestionType(Question question)
        {
            if (question.QuestionType==QuestionType.None && string.IsNullOrEmpty(question.Type))
            {
                _errorReporter.ReportError(ErrorType.Error, string.Format("Type is missing in question {0}.", question.Name), question, question.Name);
                return false;
            }
            switch (question.QuestionType)
            {
                case QuestionType.Boolean:
                case QuestionType.Date:
                case QuestionType.Decimal:
                case QuestionType.Integer:
                case QuestionType.Money:
                case QuestionType.String:
                    return true;
                case QuestionType.None:
                    _errorReporter.ReportError(ErrorType.Error, string.Format("{0} is an invalid/unsupported type in question {1}."
                                                        , question.Type, question.Name), question, question.Name);
                    return false;
                // Any other enum value fails without reporting an error of its own.
                default:
                   return false;
            }
        }


    }
}
