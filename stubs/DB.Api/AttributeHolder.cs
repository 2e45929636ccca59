// Stand-in for DesignBuilder's plug-in API, written from the plug-in's calls (003_DB/src);
// it holds what the caller (a test or the example) puts in it.
//
// Attributes: every model level (site, building, block, zone, surface, opening) carries named
// string attributes. Names are compared exactly (ordinal).

namespace DB.Api
{
    /// <summary>Named string attributes shared by every level of the model tree.</summary>
    public abstract class AttributeHolder
    {
        /// <summary>The value returned by <see cref="GetAttribute"/> for an attribute that does not exist.</summary>
        public const string Unknown = "UNKNOWN";

        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>The attribute's value, or "UNKNOWN" when it does not exist.</summary>
        public string GetAttribute(string name)
        {
            return _attributes.TryGetValue(name, out var value) ? value : Unknown;
        }

        /// <summary>
        /// Changes an existing attribute and returns true. Returns false and stores nothing when the
        /// attribute does not exist yet (use <see cref="AddAttribute"/> for that).
        /// </summary>
        public bool SetAttribute(string name, string value)
        {
            if (!_attributes.ContainsKey(name))
            {
                return false;
            }
            _attributes[name] = value;
            return true;
        }

        /// <summary>Creates the attribute with this value (an existing one takes the new value).</summary>
        public void AddAttribute(string name, string value)
        {
            _attributes[name] = value;
        }

        /// <summary>
        /// The attribute read as an integer (invariant culture). 0 when it does not exist or is not
        /// an integer: the stand-in's choice, not taken from the host.
        /// </summary>
        public int GetAttributeAsInt(string name)
        {
            return int.TryParse(GetAttribute(name), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : 0;
        }
    }
}
