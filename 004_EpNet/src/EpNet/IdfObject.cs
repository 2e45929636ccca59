/*
 * Holds one IDF object as a flat list of strings: entry 0 is the class name and entries 1 onward
 * are the field values, so public field index i always maps to list position i + 1. A parallel
 * Comments list, kept the same length by this class's add, insert and remove methods, holds one
 * trailing comment per entry, and PreComments holds lines printed before the object. Name-based
 * access resolves names through IdfReader.Idd, so IdfReader must be set before any string-keyed
 * getter or setter is used. ToString turns the lists back into IDF text, and equality compares
 * class and values case-insensitively while ignoring all comments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EpNet
{
    /// <remarks>
    /// The class is not thread safe.
    /// </remarks>
    public class IdfObject : IEnumerable<Field>, IEquatable<IdfObject>, ICloneable
    {
        /// <summary>
        /// Position 0 is the class name, so a list holding only that entry has Count 0.
        /// </summary>
        private List<string> _allFields;

        public List<Field> Fields
        {
            get
            {
                // A new list of Field wrappers is built on every read, so adding to or removing
                // from the returned list leaves the object unchanged; every index here is below
                // Count, so the indexer never pads.
                var list = new List<Field>();
                for (var i = 0; i < Count; i++)
                {
                    list.Add(this[i]);
                }
                return list;
            }
        }

        /// <summary>
        /// Only GetIndex fills this, so GetValue, GetNumber and the string indexer use it, while
        /// SetValue and SetNumber by name query the IDD every time; Clone starts the copy with an
        /// empty cache.
        /// </summary>
        private readonly Dictionary<string, int> _indexByNameCache = new Dictionary<string, int>();

        public IdfObject()
        {
            Comments = new List<string>();
            PreComments = new List<string>();
            _allFields = new List<string>();
        }

        public IdfObject(params string[] fields) : this()
        {
            // The first argument becomes IdfClass and the rest become values with empty comments;
            // ("Zone", "Office") gives Count 1 and Name "Office".
            AppendValues(fields);
        }
        public IdfObject(IEnumerable<string> fields) : this()
        {
            AppendValues(fields.ToArray());
        }

        private IdfReader _idfReader;

        public IdfReader IdfReader
        {
            get
            {
                return _idfReader;
            }
            set
            {
                _idfReader = value;
            }
        }

        public string IdfClass
        {
            get
            {
                return _allFields[0];
            }
            set
            {
                _allFields[0] = value;
            }
        }

        public string GetValue(int index)
        {
            // Unlike the int indexer this does not pad, so an index at or past Count throws
            // ArgumentOutOfRangeException.
            return _allFields[index + 1];
        }

        public string GetValue(string name)
        {
            var index = GetIndex(name);
            return GetValue(index);
        }

        private int GetIndex(string name)
        {
            int index;
            // A name missing from the cache is resolved once against the IDD for the current
            // IdfClass and then remembered by name alone.
            if (!_indexByNameCache.TryGetValue(name, out index))
            {
                index = IdfReader.Idd.GetIndex(IdfClass, name);
                _indexByNameCache[name] = index;
            }
            return index;
        }

        public IdfObject SetValue(int index, string value)
        {
            _allFields[index + 1] = value;
            return this;
        }

        public IdfObject SetValue(string name, string value)
        {
            // Looks the name up in the IDD directly rather than through GetIndex, so the cache is
            // neither read nor filled.
            var index = IdfReader.Idd.GetIndex(IdfClass, name);
            return SetValue(index, value);
        }

        public double GetNumber(int index)
        {
            double number;
            // NumberStyles.Any with the invariant culture accepts signs, exponents and '.' as the
            // decimal point; empty, null or non-numeric text returns 0 instead of throwing, so a
            // stored 0 and an unparseable value read the same.
            if(!double.TryParse(_allFields[index + 1], NumberStyles.Any, CultureInfo.InvariantCulture, out number))
            {
                return 0;
            }
            return number;
        }

        public double GetNumber(string name)
        {
            var index = GetIndex(name);
            return GetNumber(index);
        }

        public IdfObject SetNumber(int index, double number)
        {
            // The invariant culture writes 2.5 as "2.5" on any machine locale, matching the parse
            // in GetNumber.
            _allFields[index + 1] = number.ToString(CultureInfo.InvariantCulture);
            return this;
        }

        public IdfObject SetNumber(string name, double number)
        {
            var index = IdfReader.Idd.GetIndex(IdfClass, name);
            return SetNumber(index, number);
        }

        public string GetComment(int index)
        {
            // Uses the same +1 offset as the values, so Comments[0], the class-name comment, is
            // not reachable here.
            return Comments[index + 1];
        }

        public IdfObject SetComment(int index, string comment)
        {
            Comments[index + 1] = comment;
            return this;
        }

        /// <summary>
        /// Gets the Name of the i-th field as defined on the IDD
        /// </summary>
        public string GetName(int index)
        {
            // Requires IdfReader to be set; the field index is handed to the IDD unchanged.
            return IdfReader.Idd.GetFieldName(IdfClass, index);
        }

        /// <summary>
        /// Use names from the IDD as comments
        /// </summary>
        public IdfObject DefaultComments()
        {
            for (var i = 0; i < Count; i++)
            {
                // Overwrites any existing field comments; Comments[0] for the class line is left
                // as it was.
                Comments[i + 1] = GetName(i);
            }
            return this;
        }

        /// <summary>
        /// Check if any field matches the given value, ignoring case.
        /// </summary>
        public bool ContainsValue(string value)
        {
            // Position 0 is included, so passing the class name itself also returns true.
            return _allFields.Any(x => string.Equals(x, value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Name of the zone. It equals to Fields[0]
        /// </summary>
        public string Name
        {
            get
            {
                // Position 1 is the same slot as field index 0; reading it on an object with no
                // fields throws.
                return _allFields[1];
            }
            set
            {
                _allFields[1] = value;
            }
        }

        /// <remarks>
        /// The first comment belongs to <see cref="IdfClass"/>; the rest correspond to <see cref="Fields"/>.
        /// </remarks>
        public List<string> Comments { get; set; }

        public List<string> PreComments { get; set; }

        public int Count
        {
            get
            {
                return this._allFields.Count - 1;
            }
        }

        public Field this[string name]
        {
            get
            {
                // Resolves the name through the cache, then goes through the int indexer, so a
                // name whose IDD index lies past the last stored field pads the object.
                var index = GetIndex(name);
                return this[index];
            }
        }

        /// <summary>
        /// Get the field at the given index.
        /// If the field is unavailable, an empty field is created.
        /// </summary>
        public Field this[int index]
        {
            get
            {
                var count = this._allFields.Count;
                // Field index needs list position index + 1, so the list must hold index + 2
                // entries; with 3 entries (class plus 2 fields), this[4] adds 4 + 2 - 3 = 3 empty
                // fields, leaving 6 entries with field 4 at position 5.
                if (index > count - 2)
                {
                    for (var i = 0; i < index + 2 - count; i++)
                    {
                        AddField("");
                    }
                }
                // Each call returns a new Field over this object and index, so it does not copy
                // the value.
                return new Field(this, index);
            }
        }

        /// <summary>
        /// Enumerating over an <see cref="IdfObject"/> uses each field <see cref="GetValue(int)"/> as the value and uses <see cref="GetName(int)"/> as name. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerator<Field> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        internal void AppendValues(string[] fields)
        {
            // Adds an empty comment for every value so Comments stays index-aligned with the value
            // list, which ToString relies on.
            foreach (var currentString in fields)
            {
                _allFields.Add(currentString);
                Comments.Add(string.Empty);
            }
        }

        public IdfObject AddField(string field, string comment = "")
        {
            // The comment is added first, then the value; both lists grow by exactly one.
            Comments.Add(comment);
            _allFields.Add(field);
            return this;
        }

        public IdfObject AddFields(params string[] fields)
        {
            foreach (var field in fields)
            {
                _allFields.Add(field);
                Comments.Add(string.Empty);
            }
            return this;
        }

        /// <summary>
        /// Removes a single field at index
        /// </summary>
        /// <param name="index"> The index of the field to remove</param>
        public IdfObject RemoveField(int index)
        {
            // An index outside 0..Count-1 is ignored and the object is returned unchanged.
            if (index >= 0 && index < _allFields.Count - 1)
            {
                _allFields.RemoveAt(index + 1);
                Comments.RemoveAt(index + 1);
            }
            return this;
        }

        /// <summary>
        /// Removes a count fields, starting at index
        /// </summary>
        /// <param name="index">The index of the first field to remove</param>
        /// <param name="count">The count of fields to remove, starting at index</param>
        public IdfObject RemoveFields(int index, int count)
        {
            if (index >= 0 && index < _allFields.Count - 1)
            {
                // Only the start index is checked; index + count must stay within Count or
                // List.RemoveRange throws, and both lists lose the same range.
                _allFields.RemoveRange(index + 1, count);
                Comments.RemoveRange(index + 1, count);
            }
            return this;
        }

        /// <summary>
        /// Inserts a field at index 
        /// </summary>
        /// <param name="index">The index of the field to insert</param>
        /// <param name="field">The field</param>
        /// <param name="comment">The comment</param>
        public void InsertField(int index, string field, string comment = "")
        {
            // Pads with empty fields first so position index + 1 is a valid insert point,
            // appending when it equals the list length.
            CreateIfNeeded(index);
            Comments.Insert(index + 1, comment);
            _allFields.Insert(index + 1, field);
        }
        public IdfObject InsertFields(int index, params string[] fields)
        {
            CreateIfNeeded(index);
            // Starting at 1 puts the first new value at field index, with the rest following in
            // argument order, each with an empty comment.
            var i = 1;
            foreach (var field in fields)
            {
                Comments.Insert(index + i, "");
                _allFields.Insert(index + i, field);
                i++;
            }
            return this;
        }

        private void CreateIfNeeded(int index)
        {
            var count = this._allFields.Count;
            // Pads the list to index + 1 entries; with 3 entries, index 5 adds 5 + 1 - 3 = 3 empty
            // fields, so the insert at position 6 appends and becomes field 5.
            if (index > count - 2)
            {
                for (var i = 0; i < index + 1 - count; i++)
                {
                    AddField("");
                }
            }
        }

        ///<remarks>
        /// Takes <see cref="Comments"/> into account.
        /// </remarks>
        public override string ToString()
        {
            return ToString(true);
        }

        public string ToString(bool comments, bool keepPrecomments = false)
        {
            // Without comments every entry goes on its own indented line; ("Zone", "Office") gives
            // "Zone," then "   Office;" and a trailing newline.
            if (!comments)
            {
                var sb = new StringBuilder();
                // keepPrecomments only matters in this branch; the commented branch below always
                // starts with the PreComments.
                if (keepPrecomments)
                {
                    foreach (var precomment in PreComments)
                    {
                        sb.AppendLine(precomment);
                    }
                }
                sb.Append(string.Join("," + Environment.NewLine + "   ", _allFields));
                sb.AppendLine(";");
                return sb.ToString();
            }

            var lines = new List<string>(PreComments);
            var currentLine = new StringBuilder();
            const string indentation = "   ";
            var foundLineComment = false;
            // Uncommented entries share one line; a commented entry ends its line. For Zone,
            // Office with comment "Name", then 0 with comment "North": "Zone, Office, " is 14
            // characters, padded with 42 spaces to column 56 before "Name", and the next line is "
            // 0;" padded to column 56 before "North".
            for (var i = 0; i < _allFields.Count; i++)
            {
                // Lines after the first commented one are indented by three spaces, so the class
                // line stays flush left.
                if (foundLineComment && currentLine.Length == 0)
                {
                    currentLine.Append(indentation);
                }
                currentLine.Append(_allFields[i]);
                if (i == _allFields.Count - 1)
                {
                    currentLine.Append(";");
                }
                else
                {
                    currentLine.Append(", ");
                }
                // Comments must hold at least as many entries as the value list, or this index
                // throws.
                if (!string.IsNullOrEmpty(Comments[i]))
                {
                    const int spacingColumn = 56;
                    var spacing = spacingColumn - currentLine.Length;
                    if (spacing > 0)
                    {
                        currentLine.Append(' ', spacing);
                    }
                    currentLine.Append(Comments[i]);
                    lines.Add(currentLine.ToString());
                    currentLine.Clear();
                    foundLineComment = true;
                }
                else if (i == _allFields.Count - 1)
                {
                    lines.Add(currentLine.ToString());
                }
                else if (currentLine.Length > 180)
                {
                    currentLine.Append(Environment.NewLine + indentation);
                }
            }
            // Unlike the uncommented branch, no newline follows the final line.
            return string.Join(Environment.NewLine, lines);
        }

        public string ToASCII(bool comments)
        {
            // Comments follow the flag, and PreComments are included whenever comments are on.
            return ToASCII(ToString(comments, false));
        }

        private string ToASCII(string text)
        {
            // https://meta.stackexchange.com/a/51065/213379
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();

            foreach (var c in normalizedString)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString()
                .Normalize(NormalizationForm.FormC)
                .Replace("ñ", "n")
                .Replace("Ñ", "N");
        }



        public IdfObject Clone()
        {
            // https://stackoverflow.com/q/14171996/1701414 
            return Clone(IdfReader);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public IdfObject Clone(IdfReader idfReader)
        {
            // https://stackoverflow.com/q/14171996/1701414 
            return new IdfObject(new List<string>(_allFields))
            {
                IdfReader = idfReader,
                Comments = new List<string>(this.Comments),
                PreComments = new List<string>(this.PreComments)
            };
        }

        public IEnumerable<string> Values(int start = 1, int skip = 1, int end = 1000)
        {
            // start is a field index (offset +1) while end bounds raw list positions; with Zone,
            // A, B, C, D and start 1, skip 2 the loop visits positions 2 and 4 and returns B and
            // D. skip must be positive or the loop never ends.
            end = Math.Min(end, _allFields.Count);
            var values = new List<string>();
            for (var i = start + 1; i < end; i += skip)
            {
                values.Add(_allFields[i]);
            }
            return values;
        }

        /// <remarks>
        /// The comparison is case insensitive.
        /// </remarks>
        public bool EqualsParameters(IdfObject other)
        {
            var otherFields = other._allFields;
            // IdfClass is not compared, so objects of different classes with matching values count
            // as equal here.
            if (Count != other.Count)
            {
                return false;
            }

            // Starting at position 2 skips the class name and Name, so two objects differing only
            // in name compare equal.
            for (var i = 2; i < _allFields.Count; i++)
            {
                if (!_allFields[i].Equals(otherFields[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }


        /// <remarks>
        /// The comparison is case insensitive. 
        /// </remarks>
        public bool Equals(IdfObject other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Comments and PreComments take no part, so objects that differ only in comments are
            // equal.
            if (!IdfClass.Equals(other.IdfClass, StringComparison.OrdinalIgnoreCase)) return false;

            if (Count != other.Count)
            {
                return false;
            }

            // Notice that we start at 1, not at 0.
            for (var i = 1; i < this._allFields.Count; i++)
            {
                if (!this._allFields[i].Equals(other._allFields[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing.
            unchecked
            {
                var hash = 17;
                // Hashes only the class (twice, since position 0 is IdfClass) and Name,
                // case-insensitively, so objects that Equals treats as equal always get the same
                // hash; objects differing only in later fields collide and are told apart by
                // Equals.
                hash = hash * 23 + (IdfClass != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(IdfClass) : 0);
                if (_allFields != null)
                {
                    if (_allFields.Count > 0)
                    {
                        hash = hash * 23 + (StringComparer.OrdinalIgnoreCase.GetHashCode(_allFields[0]));
                    }
                    if (_allFields.Count > 1)
                    {
                        hash = hash * 23 + (StringComparer.OrdinalIgnoreCase.GetHashCode(_allFields[1]));
                    }
                }
                return hash;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetCteHashCode()
        {
            unchecked
            {
                var hash = 17;
                // Unlike GetHashCode this is case-sensitive and covers PreComments and every
                // value, but not Comments, so any change to those values or pre-comments changes
                // the result.
                hash = hash * 23 + (IdfClass != null ? IdfClass.GetHashCode() : 0);
                if(PreComments != null)
                {
                    foreach (var value in PreComments)
                    {
                        hash = hash * 23 + (value != null ? value.GetHashCode() : 0);
                    }
                }
                if (_allFields != null)
                {
                    foreach (var value in _allFields)
                    {
                        hash = hash * 23 + (value != null ? value.GetHashCode() : 0);
                    }
                }
                return hash;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static bool operator ==(IdfObject left, IdfObject right)
        {
            // Two null references count as equal; a single null is handled before Equals is
            // called.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(IdfObject left, IdfObject right) => !(left == right);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (!(o is IdfObject))
            {
                 return false;
            }

            // Reaches the case-insensitive Equals(IdfObject), so object-based and typed equality
            // agree.
            var other = (IdfObject)o;
            return this.Equals(other);
        }
    }
}
