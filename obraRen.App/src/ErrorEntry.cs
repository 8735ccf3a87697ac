/*
 * Holds one reported problem: its number, line, column, size, description text, level string and
 * related model element.
 */
using Evvidor.Onion;

namespace obraRen
{
    class ErrorEntry
    {
        public int Number { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public int Size { get; set; }
        public string Description { get; set; }
        public string Level { get; set; }
        public IModelElement ModelElement { get; set; }
    }

}
