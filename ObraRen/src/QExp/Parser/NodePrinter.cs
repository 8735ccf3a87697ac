/*
 * Turns a parse-tree node into its grammar rule name by looking up the node's id in the wrapped
 * parser.
 */
using Evvidor.Onion.Parsing;

namespace ObraRen.QExp.Parser
{
    class NodePrinter
    {
        private readonly PegBaseParser _parser;
        internal NodePrinter(PegBaseParser parser)
        {
            _parser = parser;
        }

        internal string GetNodeName(PegNode n)
        {
            return _parser.GetRuleNameFromId(n.id_);
        }
    }
}
