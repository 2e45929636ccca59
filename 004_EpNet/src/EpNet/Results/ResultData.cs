/*
 * Holds float result values keyed by ResultDescriptorId behind a read-only view; only code inside
 * the assembly can construct it.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using EpNet.Results.Enums;

namespace EpNet.Results
{
    public class ResultData
    {
        public IReadOnlyDictionary<ResultDescriptorId, float> Data { get; }

        internal ResultData(Dictionary<ResultDescriptorId, float> data)
        {
            this.Data = data;
        }
    }
}
