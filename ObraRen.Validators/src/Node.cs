/*
 * A graph vertex that holds a key, a payload and its outgoing edges, with each edge keyed by its
 * target's key.
 */
using System.Collections.Generic;

namespace ObraRen.Validators
{
    public class Node<T>
    {
        public Node(string key, T item)
        {
            this.Key = key;
            this.Dependences = new Dictionary<string, Node<T>>();
            this.Item = item;

        }
        public string Key { get; set; }
        public IDictionary<string, Node<T>> Dependences { get; set; }

        public T Item { get; set; }

        public void AddDependence(Node<T> node)
        {
            // Because this assigns through the indexer, adding the same key again replaces the
            // edge instead of throwing.
            Dependences[node.Key] = node;
        }
    }
}
