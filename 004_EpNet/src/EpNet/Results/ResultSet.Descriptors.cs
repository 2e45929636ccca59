/*
 * Pairs the descriptor lists with the values keyed by ResultDescriptorId; code inside the assembly
 * supplies both together, and neither can be replaced afterwards.
 */
using System.Linq.Expressions;
using EpNet.Results.Enums;

namespace EpNet.Results
{
    public partial class ResultSet
    {
        public ResultDescriptorCollection Descriptors { get; }

        public ResultData Data { get; }

        internal ResultSet(ResultDescriptorCollection descriptors, ResultData data)
        {
            this.Descriptors = descriptors;
            this.Data = data;
        }
    }
}
