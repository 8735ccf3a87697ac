/*
 * Collects StringTemplate error reports instead of stopping on them. Each of the four listener
 * callbacks prefixes the message with its error kind, writes it to the console and appends it to a
 * shared list. Callers can then check HasErrors after rendering and read the accumulated Errors.
 */
using System;
using System.Collections.Generic;

using Antlr4.StringTemplate;
using Antlr4.StringTemplate.Misc;

namespace ObraRen.Generator
{
    class ConsoleErrorListener : ITemplateErrorListener
    {
        /// <summary>
        /// Becomes true after the first callback and stays true, because nothing in this class ever
        /// clears the list.
        /// </summary>
        public bool HasErrors { get { return _errorMessages.Count > 0; } }

        readonly List<String> _errorMessages = new List<string>();

        public IEnumerable<String> Errors
        {
            get { return _errorMessages; }
        }

        public void CompiletimeError(TemplateMessage msg)
        {
            var message = "Compile time error: " + msg;
            Console.WriteLine(message);
            _errorMessages.Add(message);
        }

        public void IOError(TemplateMessage msg)
        {
            var message = "IO error: " + msg;
            Console.WriteLine(message);
            _errorMessages.Add(message);
        }

        public void InternalError(TemplateMessage msg)
        {
            var message = "Internal error: " + msg;
            Console.WriteLine(message);
            _errorMessages.Add(message);
        }

        public void RuntimeError(TemplateMessage msg)
        {
            var message = "Runtime error: " + msg;
            Console.WriteLine(message);
            _errorMessages.Add(message);
        }
    }
}
