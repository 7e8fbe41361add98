/*
 * Sends fight report nodes to handler delegates keyed by node type id. Several handlers for one
 * type are combined into one multicast delegate. ExecuteNode reports false for types with no
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace FenvaLia
{
    public delegate bool NodeExecutor(FightNode n);
    public class FightNodeExecutor
    {
        private Dictionary<int, NodeExecutor> nodeHandlers = new Dictionary<int, NodeExecutor>();

        public void RegisterHandler(int nodeType, NodeExecutor nodeHandler)
        {
            if (nodeHandlers.ContainsKey(nodeType))
            {
                // Handlers are chained, so registering the same delegate twice makes it run twice.
                nodeHandlers[nodeType] += nodeHandler;
            }
            else
            {
                nodeHandlers[nodeType] = nodeHandler;
            }
        }

        public void UnregisterHandler(int nodeType, NodeExecutor nodeHandler)
        {
            if (nodeHandlers.ContainsKey(nodeType))
            {
                // Removing the last handler drops the entry, so ExecuteNode treats the type as
                // unregistered.
                nodeHandlers[nodeType] -= nodeHandler;
                if (nodeHandlers[nodeType] == null)
                {
                    nodeHandlers.Remove(nodeType);
                }
            }
        }

        public bool ExecuteNode(FightNode node)
        {
            if (nodeHandlers.ContainsKey(node.nodeId))
            {
                // For a multicast delegate, Invoke returns the result of the last handler in the
                // chain, so that result alone decides the return value.
                if (nodeHandlers[node.nodeId].Invoke(node))
                {
                    return true;
                }

                return false;
            }
            else
            {
                // A node type with no handler is logged to the console and reported as not
                // handled.
                Console.WriteLine("ExecuteNodeUnregister {0},{1},{2}", node.nodeId, node.execTime, DateTime.Now);
                return false;
            }
        }
    }
}
