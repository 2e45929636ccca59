using System;

namespace DB.Extensibility.Plugins
{
    /// <summary>
    /// One CTE parameter that the tag window edits and that is stored in an object's "ObjectTag"
    /// attribute as "TagName=Value".
    /// It is built from one line of the Tags resource:
    ///     TagName;o;s;z;k;b;t
    /// the name, then the default value for each level (opening, surface, zone, block, building,
    /// site) in that order. Missing or empty columns give "". For example "EsqEnt;;;0" defaults
    /// to "0" on a zone and to "" elsewhere.
    /// </summary>
    public class Tag
    {
        // Level codes as Tagger.GetTag sets them, in the column order of a resource line.
        private static readonly string[] Niveles = { "o", "s", "z", "k", "b", "t" };

        private readonly string[] _porDefecto = new string[Niveles.Length];

        public Tag(string line)
        {
            var partes = line.Split(';');
            TagName = partes[0].Trim();
            for (int i = 0; i < Niveles.Length; i++)
            {
                _porDefecto[i] = i + 1 < partes.Length ? partes[i + 1].Trim() : "";
            }
            Value = "";
        }

        public string TagName { get; }

        public string Value { get; set; }

        /// <summary>
        /// Sets the value to this tag's default for the level ("o", "s", "z", "k", "b" or "t");
        /// any other level gives "".
        /// </summary>
        public void Reset(string level)
        {
            int i = Array.IndexOf(Niveles, level);
            Value = i >= 0 ? _porDefecto[i] : "";
        }

        public override string ToString()
        {
            return TagName + "=" + Value;
        }
    }
}
