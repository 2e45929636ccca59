/*
 * Groups result descriptors into four separate lists (edges, nodes, system results and result
 * times), supplied by code inside the assembly. The lists are stored by reference and exposed as
 * mutable List instances, so changes made through these properties alter the lists the constructor
 * received.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using EpNet.Results.Enums;

namespace EpNet.Results
{
    public class ResultDescriptorCollection
    {
        public List<ResultDescriptor> Edges { get; }

        public List<ResultDescriptor> Nodes { get; }

        public List<ResultDescriptor> SystemResults { get; }

        public List<ResultDescriptor> ResultTimes { get; }

        internal ResultDescriptorCollection(
            List<ResultDescriptor> edges,
            List<ResultDescriptor> nodes,
            List<ResultDescriptor> systemResults,
            List<ResultDescriptor> resultTimes)
        {
            this.Edges = edges;
            this.Nodes = nodes;
            this.SystemResults = systemResults;
            this.ResultTimes = resultTimes;
        }
    }
}
