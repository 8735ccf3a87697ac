/*
 * Renders a form model to HTML5 with a StringTemplate group read from an embedded resource. The
 * group is loaded lazily and kept in a static field shared by all instances, and load errors throw
 * through ExceptionOnErrorListener. Render fills genForm or falls back to genInvalidModel, and
 * ResolveExpression flattens an expression tree into text.
 */
using System.IO;
using System.Reflection;

using Antlr4.StringTemplate;

using ObraRen.QExp;
using ObraRen.QLS;

namespace ObraRen.Generator
{
    public class HtmlRenderer
    {
        /// <summary>
        /// Shared by every instance; it stays null until a load succeeds, and later calls reuse it.
        /// </summary>
        static TemplateGroup _group;

        public static string AppPath
        {
            get
            {
                // Directory of the assembly that called this getter, which need not be this
                // library's assembly.
                return new FileInfo(Assembly.GetCallingAssembly().Location).Directory.FullName;
            }
        }

        public string Render(FormStyle model, bool debugMode)
        {
            LoadTemplates();
            if (model != null)
            {
                var t = _group.GetInstanceOf("genForm");
                t.Add("model", model);
                t.Add("form", model.Form);
                t.Add("style", model.Style);
                t.Add("debugMode", debugMode);
                return t.Render();
            }
            // A null model renders the genInvalidModel template rather than failing.
            return _group.GetInstanceOf("genInvalidModel").Render();
        }
        private void LoadTemplates()
        {
            var listener = new ExceptionOnErrorListener();
            // Once a group is cached, the resource is not read again.
            if (_group != null) return;
            using (var readerIn = new StreamReader
                (
                    Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream("ObraRen.Generator.HtmlTemplates.Templates.html5.stg")))
            {
                var content = readerIn.ReadToEnd();
                // Errors while loading the group throw through the exception listener, before the
                // group is kept.
                var g = new TemplateGroupString("html5", content) { Listener = listener };
                g.Load();
                _group = g;
                _group.TrackCreationEvents = true;
            }
        }
        public Template GetInstanceOf(string name)
        {
            if (_group == null)
            {
                LoadTemplates();
                if (_group == null)
                {
                    return null;
                }
            }
            return _group.GetInstanceOf(name);
        }
        public string ResolveExpression(Expression ex)
        {
            if (ex is TermExpression)
            {
                return (ex as TermExpression).Identifier;
            }
            if (ex is UnaryExpression)
            {
                var u = ex as UnaryExpression;
                // A space follows only the operator: operator "!" over term x gives "! x", and
                // operator "&&" over x and y gives "x&& y".
                return u.Operator + " " + ResolveExpression(u.InnerExpression);
            }
            if (ex is BinaryExpression)
            {
                var b = ex as BinaryExpression;
                return ResolveExpression(b.Left) + b.Operator + " " + ResolveExpression(b.Right);
            }
            // Any other expression type resolves to an empty string.
            return string.Empty;
        }

    }
}
