/*
 * Gives typed access to one field of an IdfObject by position. Every read and write goes through
 * the owner's GetValue, SetValue, GetNumber and SetNumber at the stored index, so two instances
 * made for the same owner and index always see the same value. Equality and hashing between fields
 * compare their text ignoring case, while comparisons with a plain string are case-sensitive.
 * Implementing IConvertible lets Convert methods take a Field directly, each converting its
 * current text.
 */
using System;
using System.Globalization;
using System.Linq;

namespace EpNet
{
    /// <summary>
    /// One field of an <see cref="IdfObject"/>, read and written through its owner: a new instance
    /// is made on every access, so it holds no value of its own.
    /// </summary>
    public class Field : IEquatable<Field>, IConvertible
    {
        private readonly IdfObject _owner;
        private readonly int _index;

        public Field(IdfObject owner, int index)
        {
            _owner = owner;
            _index = index;
        }

        public string Value
        {
            get => _owner.GetValue(_index);
            set => _owner.SetValue(_index, value);
        }

        /// <summary>
        /// An empty or unparsable value reads as 0, as <see cref="IdfObject.GetNumber(int)"/>.
        /// </summary>
        public double Number
        {
            get => _owner.GetNumber(_index);
            set => _owner.SetNumber(_index, value);
        }

        /// <summary>
        /// Case-sensitive and culture-sensitive, unlike the IgnoreCase helpers beside it.
        /// </summary>
        public bool StartsWith(string value) => Value.StartsWith(value);

        public bool ContainsIgnoreCase(string value) => Value.ContainsIgnoreCase(value);

        /// <summary>
        /// The object of the given class whose name is this field's value, in the owner's reader.
        /// </summary>
        public IdfObject Match(string idfClass) => _owner.IdfReader[idfClass].GetByName(Value);

        /// <summary>
        /// A null Field converts to a null string instead of throwing, so the Field-to-string
        /// operator below can compare a null field as null.
        /// </summary>
        public static implicit operator string(Field field) => field?.Value;

        /// <summary>
        /// ReferenceEquals makes two nulls equal and avoids calling Equals on null; otherwise both
        /// must be non-null and match ignoring case, e.g. "Wall" == "WALL" is true.
        /// </summary>
        public static bool operator ==(Field left, Field right) =>
            ReferenceEquals(left, right) || (left is not null && right is not null && left.Equals(right));

        public static bool operator !=(Field left, Field right) => !(left == right);

        /// <summary>
        /// Ordinal and case-sensitive: a field holding "Wall" is not == "WALL", although two Fields
        /// with those values are equal.
        /// </summary>
        public static bool operator ==(Field left, string right) => (string)left == right;

        public static bool operator !=(Field left, string right) => !(left == right);

        /// <summary>
        /// Compares through Number, so a field whose text is empty or not a number equals 0; a null
        /// field equals no number.
        /// </summary>
        public static bool operator ==(Field left, double right) => left is not null && left.Number == right;

        public static bool operator !=(Field left, double right) => !(left == right);

        public bool Equals(Field other) => other is not null && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A string argument is compared case-sensitively, while a Field argument ignores case.
        /// </summary>
        public override bool Equals(object obj) => obj is Field field ? Equals(field) : obj is string text && Value == text;

        /// <summary>
        /// Hashes ignoring case to agree with Equals(Field); a null Value hashes as the empty
        /// string.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value ?? "");

        public override string ToString() => Value;

        /// <summary>
        /// Reports String because every conversion below starts from the field's current text and
        /// the provider passed in.
        /// </summary>
        TypeCode IConvertible.GetTypeCode() => TypeCode.String;
        bool IConvertible.ToBoolean(IFormatProvider provider) => Convert.ToBoolean(Value, provider);
        byte IConvertible.ToByte(IFormatProvider provider) => Convert.ToByte(Value, provider);
        char IConvertible.ToChar(IFormatProvider provider) => Convert.ToChar(Value, provider);
        DateTime IConvertible.ToDateTime(IFormatProvider provider) => Convert.ToDateTime(Value, provider);
        decimal IConvertible.ToDecimal(IFormatProvider provider) => Convert.ToDecimal(Value, provider);
        double IConvertible.ToDouble(IFormatProvider provider) => Convert.ToDouble(Value, provider);
        short IConvertible.ToInt16(IFormatProvider provider) => Convert.ToInt16(Value, provider);
        int IConvertible.ToInt32(IFormatProvider provider) => Convert.ToInt32(Value, provider);
        long IConvertible.ToInt64(IFormatProvider provider) => Convert.ToInt64(Value, provider);
        sbyte IConvertible.ToSByte(IFormatProvider provider) => Convert.ToSByte(Value, provider);
        float IConvertible.ToSingle(IFormatProvider provider) => Convert.ToSingle(Value, provider);
        string IConvertible.ToString(IFormatProvider provider) => Value;
        object IConvertible.ToType(Type conversionType, IFormatProvider provider) => Convert.ChangeType(Value, conversionType, provider);
        ushort IConvertible.ToUInt16(IFormatProvider provider) => Convert.ToUInt16(Value, provider);
        uint IConvertible.ToUInt32(IFormatProvider provider) => Convert.ToUInt32(Value, provider);
        ulong IConvertible.ToUInt64(IFormatProvider provider) => Convert.ToUInt64(Value, provider);
    }
}
