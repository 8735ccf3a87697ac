/*
 * Validates a form together with its style sheet. It names the form's blocks and runs the
 * question-form validator on them. When a style is present, it checks the style against that
 * validator's symbol table: which terms are constants, whether property names and values are
 * known, whether styled questions exist, and whether chosen controls fit each question's type. The
 * style checks run whatever the form validation returned, and all results are combined.
 */
using Evvidor.Onion;
using Evvidor.Onion.Validation;
using ObraRen.QExp;
using ObraRen.QL;
using ObraRen.QLS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObraRen.Validators
{
    public class QlsModelValidator : ModelValidatorBase
    {
        IErrorReporter _errorReporter;
        FormStyle _formStyle;


        public override bool ValidateModel(IModel model, IErrorReporter errorReporter)
        {
            _errorReporter = errorReporter;
            bool isValid = true;
            QlModelValidator qlValidator = new QlModelValidator();
            // The cast throws for any model that is not a FormStyle.
            _formStyle = (FormStyle)model;
            var form = _formStyle.Form;
            // Blocks are named before form validation because its cycle check keys blocks by name.
            if (form != null) form.NameBlocks();
            isValid &= qlValidator.ValidateModel(form, errorReporter);
            if (_formStyle.Style != null)
            {
                // If form validation stopped before type checking, the symbol table is empty, so
                // every term becomes a constant and every styled question counts as missing.
                // Reclassification must come first because the checks below only look at constant
                // terms.
                ReclasifyConstantTerminals(_formStyle, qlValidator.SymbolTable);
                List<StyleProperty> styleProps = _formStyle.CollectChildren<StyleProperty>().ToList();
                isValid &= ValidateStyleProperties(qlValidator.SymbolTable, styleProps);
                isValid &= CheckReferencesToQuestionsExists(qlValidator.SymbolTable);
                isValid &= CheckControlsOverride(qlValidator.SymbolTable,styleProps);
            }
            return isValid;
        }

        private bool CheckReferencesToQuestionsExists(SymbolTable symTable)
        {
            bool isValid = true;
            Dictionary<string, QuestionStyle> dicQuestionStyle = new Dictionary<string, QuestionStyle>();
            var questionReferences = _formStyle.CollectChildren<QuestionStyle>().ToList();
            foreach (var questionRef in questionReferences)
            {
                // A redefined style is only a warning and does not make the result invalid; the
                // last definition wins in the map.
                if (dicQuestionStyle.ContainsKey(questionRef.Name))
                {
                    _errorReporter.ReportError(ErrorType.Warning, string.Format("Question style for {0} has been redefined.", questionRef.Name), questionRef, questionRef.Name);
                }
                dicQuestionStyle[questionRef.Name] = questionRef;
            }

            Question question;
            foreach (var questionRef in questionReferences)
            {
                question = symTable.LocateQuestion(questionRef.Name);
                if (question == null)
                {
                    _errorReporter.ReportError(ErrorType.Error, string.Format("Question style {0} references an unexisting question.", questionRef.Name), questionRef, questionRef.Name);
                    isValid = false;
                }
            }
            return isValid;
        }

        private void ReclasifyConstantTerminals(FormStyle formStyle, SymbolTable symTable)
        {
            var termExpressions =  formStyle.CollectChildren<TermExpression>();
            Question question;
            foreach (var termExpression in termExpressions)
            {
                question = symTable.LocateQuestion(termExpression.Identifier);
                // A term that names no question is marked constant, meaning it is taken as a style
                // value rather than a question reference.
                if (question == null) termExpression.IsConstant = true;
            }
        }

        private bool ValidateStyleProperties(SymbolTable symTable, IList<StyleProperty> styleProps)
        {
            int totalErrorsBeforeCheck = this._errorReporter.Errors.Count;
            foreach (var styleProp in styleProps)
            {
                // An unknown property key is reported once, and its values are not checked.
                if (PredefinedStyleProperties.IsDefinedProperty(styleProp.Key)==false)
                {
                    _errorReporter.ReportError(ErrorType.Error, string.Format("Style property {0} is not supported. Please use one of the followings: {1}."
                                                , styleProp.Key, string.Join(", ",PredefinedStyleProperties.Properties.Keys)), styleProp, styleProp.Key);
                    continue;
                }
                var constantsList = styleProp.Value.CollectChildren<TermExpression>().Where(t => t.IsConstant);
                foreach (TermExpression constant in constantsList)
                {
                    if (!PredefinedStyleProperties.IsKnownValueForProperty(styleProp.Key, constant.Identifier))
                    {

                        var owner = PredefinedStyleProperties.Properties[styleProp.Key];
                        // Each property decides whether an unknown value is an error, a warning or
                        // silently accepted; an error takes precedence when both flags are set.
                        if (owner.ProvideErrorIfNotFound)
                        {
                            _errorReporter.ReportError(ErrorType.Error, string.Format("Style value {0} is not valid for {1}. Please use one of the followings supported: {2}."
                                         , constant.Identifier, styleProp.Key, string.Join(", ", PredefinedStyleProperties.Properties[styleProp.Key].Values)), constant, constant.Identifier);
                        }
                        else if (owner.ProvideWarningIfNotFound)
                        {
                            _errorReporter.ReportError(ErrorType.Warning, string.Format("Style value {0} is not a well known value for {1}. However, it could be ok."
                                         , constant.Identifier, styleProp.Key), constant, constant.Identifier);
                        }
                    }
                }
            }
            // The properties are valid only if the reporter's Errors count did not grow during the
            // loop.
            return totalErrorsBeforeCheck == this._errorReporter.Errors.Count;
        }

        private bool CheckControlsOverride(SymbolTable symbolTable, IList<StyleProperty> styleProps)
        {
            int totalErrorsBeforeCheck = this._errorReporter.Errors.Count;
            foreach (var styleProp in styleProps.Where(sp => sp.IsControl))
            {
                var questionStyle = styleProp.QuestionStyle;
                // Control properties on a style whose question is missing are skipped here, since
                // CheckReferencesToQuestionsExists reports that case.
                var question = symbolTable.LocateQuestion(questionStyle.Name);
                if (question != null)
                {
                    var constantsList = styleProp.CollectChildren<TermExpression>().Where(t => t.IsConstant);
                    foreach (TermExpression constant in constantsList)
                    {
                        if (PredefinedStyleProperties.IsControlValidForType(question.QuestionType, constant.Identifier) == false)
                        {
                            _errorReporter.ReportError(ErrorType.Warning
                                , string.Format("Control {0} is not valid for type {1} in question {2}.", constant.Identifier
                                , question.QuestionType.ToString().ToLower(), question.Name)
                                , constant, constant.Identifier);
                            // The mismatched control is replaced in place with the default control
                            // for the question type, so the style keeps a usable control after the
                            // warning.
                            constant.Identifier = PredefinedStyleProperties.GetDefaultControlForType(question.QuestionType);
                        }
                    }
                }

            }
            return totalErrorsBeforeCheck == this._errorReporter.Errors.Count;
        }

      

    }
}
