using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EpNet
{
    public class Idd
    {
        static readonly Regex ClassNameRegex = new Regex(@"^([\w:\- ]+)([,|;])$", RegexOptions.Compiled);
        static readonly Regex FieldRegex = new Regex(@"([AN])\d+\s*([,|;])\s*\\field\s*(.+)", RegexOptions.Compiled);
        static readonly Regex ExtraFieldsRegex = new Regex(@"(.*)([,|;])\s*\\note fields as indicated", RegexOptions.Compiled);

        Dictionary<string, List<IddField>> index;
        Dictionary<string, List<IddField>> Index { get { return index; } set { index = value; } }

        #region Private Members

        private bool isLoaded;

        private string iddPath;

        private string IddPath { get { return iddPath; } set { iddPath = value; } }

        #endregion

        /// <summary>
        /// Function that will be called to parse an Idd file
        /// and access the Index for all Idd item objects
        /// </summary>
        /// <param name="fileName">Idd file path and name to parse</param>
        public Idd(string fileName)
        {
            // A new instance starts with isLoaded false, so this early return never fires and
            // every instance loads the file again on first use.
            if (fileName.Equals(IddPath, StringComparison.OrdinalIgnoreCase) && isLoaded)
                return;

            IddPath = fileName;
            isLoaded = false;
        }

        /// <summary>
        /// Function loads the Idd and generates and index of keys
        /// </summary>
        private void LoadIdd()
        {
            if (!File.Exists(IddPath))
                throw new FileNotFoundException("Idd file not found. Please check the path for Energy+.idd file.",
                    IddPath);

            // Object names are matched case-insensitively in every lookup below.
            Index = new Dictionary<string, List<IddField>>(StringComparer.OrdinalIgnoreCase);

            using (TextReader reader = new StreamReader(IddPath, Encoding.UTF8))
            {
                List<IddField> classFields = null;
                string className = string.Empty;
                while (reader.Peek() != -1)
                {
                    // Trimmed first so that comment and property lines indented in the file are
                    // recognised by their leading character.
                    string line = reader.ReadLine()?.Trim();
                    if (line.StartsWith("!", StringComparison.OrdinalIgnoreCase) || line.StartsWith("\\", StringComparison.OrdinalIgnoreCase) || line.Length < 1)
                        continue;
                    // Drops a trailing comment so the anchored class-name pattern can match, e.g.
                    // "Version, ! note" becomes "Version,".
                    if (line.Contains('!'))
                        line = line.Split('!')[0].Trim();
                    Match match = ClassNameRegex.Match(line);
                    if (match.Success)
                    {
                        // Every field line that follows is added to this list until the next
                        // object name line.
                        className = match.Groups[1].Value;
                        classFields = new List<IddField>();
                        // An object is indexed only when its terminating ";" is seen; Add throws
                        // on a second object with the same name.
                        if (string.Equals(match.Groups[2].Value, ";", StringComparison.OrdinalIgnoreCase))
                            Index.Add(className, classFields);
                        continue;
                    }

                    match = FieldRegex.Match(line);
                    if (!match.Success)
                    {
                        // Rewrites this note so the extra-fields pattern below also picks up lines
                        // carrying it.
                        line = line.Replace("note For Week", "note fields as indicated");

                        match = ExtraFieldsRegex.Match(line);
                        if (!match.Success)
                            continue;
                        // Each trimmed entry keeps its leading letter; Substring(1) drops it, so "A5"
                        // yields "ExtraFields 5" and a leading "A" marks it alphanumeric.
                        var fields = match.Groups[1].Value.Split(',', StringSplitOptions.TrimEntries);
                        foreach (var field in fields)
                            classFields?.Add(new IddField("ExtraFields " + field.Substring(1),
                                field.StartsWith("A",
                                    StringComparison.OrdinalIgnoreCase)));
                        if (string.Equals(match.Groups[2].Value, ";", StringComparison.OrdinalIgnoreCase))
                            Index.Add(className, classFields);
                        continue;
                    }
                    // The second argument is true for alphanumeric ("A") fields and false for
                    // numeric ("N") ones.
                    classFields?.Add(new IddField(match.Groups[3].Value,
                        string.Equals(match.Groups[1].Value, "A", StringComparison.OrdinalIgnoreCase)));

                    if (string.Equals(match.Groups[2].Value, ";", StringComparison.OrdinalIgnoreCase))
                        Index.Add(className, classFields);
                }
            }
            isLoaded = true;
        }

        /// <summary>
        /// This function is used internally to generate a new row
        /// based on the last row of a class/value
        /// </summary>
        /// <param name="calledClass"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        internal string GetFieldValue(string calledClass, int row)
        {
            // The file is parsed lazily on first lookup; a missing file throws
            // FileNotFoundException here.
            if (!isLoaded)
                LoadIdd();

            List<IddField> thisList;

            if (!Index.TryGetValue(calledClass, out thisList) || row < 0)
                return "";

            // Rows past the defined fields get a name from the last field by adding one to its
            // trailing number, e.g. "Field 12" gives "Field 13" for any larger row.
            if (row < thisList.Count)
                return thisList[row].Text;

            var last = thisList.LastOrDefault();

            if (last != null)
            {
                var match = Regex.Match(last.Text, @"(\d+)$");

                if (match.Success)
                {
                    var num = (int.Parse(match.Value) + 1);
                    // An empty string comes back when the object is unknown, row is negative, or
                    // the last name has no trailing digits.
                    return Regex.Replace(last.Text, @"\d+$", num.ToString());
                }
            }

            return "";
        }

        /// <summary>
        /// Index of a field in a class by its IDD name; -1 when the class or field is unknown.
        /// </summary>
        public int GetIndex(string idfClass, string fieldName) => IndexOfField(idfClass, fieldName);

        /// <summary>
        /// IDD name of the i-th field of a class.
        /// </summary>
        public string GetFieldName(string idfClass, int index) => GetFieldValue(idfClass, index);

        /// <summary>
        /// The IDD text of the i-th field of a class (its \field text).
        /// </summary>
        public string GetFieldComment(string idfClass, int index) => GetFieldValue(idfClass, index);

        /// <summary>
        /// This function is used internally to find the Field for 
        /// a required class/property
        /// </summary>
        /// <param name="calledClass"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        internal int IndexOfField(string calledClass, string property)
        {
            if (!isLoaded)
                LoadIdd();

            List<IddField> thisList;

            if (!Index.TryGetValue(calledClass, out thisList))
                return -1;

            // The first field whose name matches case-insensitively wins; -1 means the object or
            // field is unknown.
            for (int i = 0; i < thisList.Count; i++)
                if (thisList[i].Text.Equals(property, StringComparison.OrdinalIgnoreCase))
                    return i;

            return -1;
        }

        /// <summary>
        /// Writes the list of EnergyPlus classes to a text file.
        /// </summary>
        /// <param name="pathName">Path name.</param>
        internal void WriteObjectNames(string pathName)
        {
            if (!isLoaded)
                LoadIdd();

            using (TextWriter tw = new StreamWriter(pathName))
            {
                foreach (KeyValuePair<string, List<IddField>> kvp in Index)
                    tw.WriteLine(kvp.Key);
            }
        }

        /// <summary>
        /// Writes the list of EnergyPlus items for each class to a text file.
        /// </summary>
        /// <param name="pathName">Path name.</param>
        internal void WriteFieldNames(string pathName)
        {
            if (!isLoaded)
                LoadIdd();

            using (TextWriter tw = new StreamWriter(pathName))
            {
                foreach (KeyValuePair<string, List<IddField>> kvp in Index)
                {
                    foreach (var v in kvp.Value)
                        tw.WriteLine(v.Text);
                }
            }
        }

        internal string GetSectionFieldNames(string className)
        {
            if (!isLoaded)
                LoadIdd();

            // Unlike the other lookups, this indexer throws KeyNotFoundException for an unknown
            // class name.
            return string.Join("," + Environment.NewLine, Index[className].Select(x => x.Text));
        }
    }
}
