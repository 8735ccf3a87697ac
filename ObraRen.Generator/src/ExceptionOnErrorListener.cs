/*
 * Turns each StringTemplate error report into an ApplicationException carrying the message text.
 * The first compile-time, IO, internal or runtime error then aborts the operation that raised it
 * instead of being logged.
 */
using System;
using Antlr4.StringTemplate;
using Antlr4.StringTemplate.Misc;

namespace ObraRen.Generator
{
    class ExceptionOnErrorListener : ITemplateErrorListener
    {

        #region ITemplateErrorListener Members

        public void CompiletimeError(TemplateMessage msg)
        {
            throw new ApplicationException(msg.ToString());
        }

        public void IOError(TemplateMessage msg)
        {
            throw new ApplicationException(msg.ToString());
        }

        public void InternalError(TemplateMessage msg)
        {
            throw new ApplicationException(msg.ToString());
        }

        public void RuntimeError(TemplateMessage msg)
        {
            throw new ApplicationException(msg.ToString());
        }
        #endregion
    }
}
