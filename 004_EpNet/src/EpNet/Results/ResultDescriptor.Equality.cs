/*
 * Gives result descriptors equality based only on Id, so Value, Type and VariableType are ignored:
 * two descriptors with the same Id but different text compare equal and hash alike. The typed
 * Equals and GetHashCode both delegate to the nested comparer, and the object overload funnels
 * into the typed one. The operators go through static object.Equals, which handles null and
 * same-reference cases before calling the override.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EpNet.Results.Enums;

namespace EpNet.Results
{
    public partial class ResultDescriptor : IEquatable<ResultDescriptor>
    {
        private class ResultDescriptorIdEqualityComparer : IEqualityComparer<ResultDescriptor>
        {
            public bool Equals(ResultDescriptor x, ResultDescriptor y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(ResultDescriptor x)
            {
                // The Id itself serves as the hash, so descriptors that Equals treats as equal
                // always produce the same hash.
                return x.Id;
            }
        }

        public string Value { get; }

        public string Type { get; }

        public VariableType? VariableType { get; }

        public ResultDescriptor(int id, string value, string type, VariableType? variableType)
        {
            this.Id = id;
            this.Value = value;
            this.Type = type;
            this.VariableType = variableType;
        }

        #region Equality

        public bool Equals(ResultDescriptor other)
        {
            return new ResultDescriptorIdEqualityComparer().Equals(this, other);
        }

        public override bool Equals(object obj)
        {
            return obj is ResultDescriptor other && Equals(other);
        }

        public override int GetHashCode()
        {
            return new ResultDescriptorIdEqualityComparer().GetHashCode(this);
        }

        public static bool operator ==(ResultDescriptor left, ResultDescriptor right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ResultDescriptor left, ResultDescriptor right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
