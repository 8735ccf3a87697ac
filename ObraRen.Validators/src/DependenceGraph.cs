/*
 * Builds a directed graph of keyed nodes and searches it for dependency cycles. Callers add every
 * node with AddNode, link nodes through each Node's AddDependence, and then call LocateCycles.
 * LocateCycles walks each node's outgoing edges depth-first and returns the node lists it finds
 * looping back. The cycle search keeps its own bookkeeping and changes no node.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObraRen.Validators
{
    public class DependenceGraph<T>
    {
        public IDictionary<string, Node<T>> Nodes = new Dictionary<string, Node<T>>();

        public DependenceGraph()
        {
            Nodes = new Dictionary<string, Node<T>>();
        }

        public void AddNode(Node<T> node)
        {
            // Dictionary.Add throws ArgumentException when a node with the same key is already
            // present, so keys must be unique.
            Nodes.Add(node.Key, node);
        }
        public Node<T> LocateNodeFor(string key)
        {
            if (Nodes.ContainsKey(key))
            {
                return Nodes[key];
            }
            // Unknown keys yield null rather than throwing, so callers must check the result
            // before linking it.
            return null;
        }

        public IList<IList<Node<T>>> LocateCycles()
        {
            // Holds the keys of every node already reported in some cycle, so a loop found again
            // from a different start node is reported once.
            Dictionary<string, string> dicAnalizedNodes = new Dictionary<string, string>();

            IList<IList<Node<T>>> cycles = new List<IList<Node<T>>>();
            foreach (var node in Nodes.Values)
            {
                Dictionary<string, Node<T>> potencialCycle = new Dictionary<string, Node<T>>();
                var outputItems = GetCycleForNode(node, ref potencialCycle);
                if (outputItems != null)
                {
                    var cyclidNodes = new List<Node<T>>();
                    foreach (var item in outputItems)
                    {
                        cyclidNodes.Add(item);
                    }

                    // A result is kept only if it brings at least one key not seen in earlier
                    // results; e.g. after A, B is reported, starting from B finds B, A again and
                    // it is dropped.
                    if (CycleNodeHasNewItems(dicAnalizedNodes, cyclidNodes)) cycles.Add(cyclidNodes);
                    CycleNodeAddItems(dicAnalizedNodes, cyclidNodes);
                }
            }

            return cycles;
        }

        private void CycleNodeAddItems(Dictionary<string, string> dic, IEnumerable<Node<T>> list)
        {
            foreach (var node in list)
            {
                if (!dic.ContainsKey(node.Key))
                {
                    dic.Add(node.Key, node.Key);

                }
            }
        }

        private bool CycleNodeHasNewItems(Dictionary<string, string> dic, IEnumerable<Node<T>> list)
        {
            foreach (var node in list)
            {
                if (!dic.ContainsKey(node.Key)) return true;
            }
            return false;
        }

        private IList<Node<T>> GetCycleForNode(Node<T> node, ref Dictionary<string, Node<T>> potencialCycle)
        {
            if (potencialCycle.ContainsKey(node.Key))
            {
                // The returned list holds the whole path from the start node, not only the looping
                // part: for A -> B -> C -> B it holds A, B and C.
                return potencialCycle.Values.ToList();

            }

            potencialCycle.Add(node.Key, node);
            if (node.Dependences.Count == 0) return null;

            foreach (var dependence in node.Dependences.Values)
            {
                // Each branch gets its own copy of the path, so siblings do not see each other's
                // nodes; with one shared map, A -> B -> D and A -> C -> D would report D as
                // revisited.
                var potencialCycleTmp = CloneDictonary(potencialCycle);
                var result = GetCycleForNode(dependence, ref potencialCycleTmp);
                // The first cycle found below this node ends the search.
                if (result != null) return result;
            }

            return null;
        }

        private Dictionary<string, Node<T>> CloneDictonary(Dictionary<string, Node<T>> dic)
        {
            Dictionary<string, Node<T>> outputDictionary = new Dictionary<string, Node<T>>();
            foreach (var item in dic)
            {
                outputDictionary.Add(item.Key, item.Value);
            }
            return outputDictionary;
        }

        public string PrintDependences()
        {
            var builder = new StringBuilder();
            foreach (var node in Nodes.Values)
            {
                foreach (var dependence in node.Dependences)
                {
                    builder.AppendFormat("{0} -> {1}\r\n", node.Key, dependence.Key);
                }
            }
            return builder.ToString();
        }
    }
}
