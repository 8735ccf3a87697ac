/*
 * Contract for validators: check a model, report problems, and return whether it passed.
 */
using Evvidor.Onion;
using Evvidor.Onion.Validation;

namespace ObraRen.Validators
{
    public abstract class ModelValidatorBase
    {
        public abstract bool ValidateModel(IModel model, IErrorReporter errorReporter);
    }
}
