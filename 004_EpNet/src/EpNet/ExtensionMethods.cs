using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EpNet
{
    /// <summary>
    /// Text, number and IDF helpers shared by EpNet, the core and the plug-in.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// The number as IDF text: invariant culture, '.' as decimal point.
        /// </summary>
        public static string ToText(this double number) => number.ToString(CultureInfo.InvariantCulture);

        public static string ToText(this double number, string format) => number.ToString(format, CultureInfo.InvariantCulture);

        public static string ToText(this int number) => number.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// The text as a number in invariant culture; 0 for "UNKNOWN", "" or text that is not a number.
        /// </summary>
        public static double ToNumber(this string text) =>
            double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var number) ? number : 0;

        public static int ToInt(this string text) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : (int)Math.Round(text.ToNumber());

        public static bool EqualsIgnoreCase(this string text, string other) => string.Equals(text, other, StringComparison.OrdinalIgnoreCase);

        public static bool ContainsIgnoreCase(this string text, string value) => text != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;

        public static bool StartsWithIgnoreCase(this string text, string value) => text != null && text.StartsWith(value, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Whether the text holds the word as a whole word (bounded by the text's ends or by
        /// characters that are not letters or digits), ignoring case.
        /// </summary>
        public static bool ContainsWord(this string text, string word) =>
            text != null && Regex.IsMatch(text, @"(?<![\p{L}\p{N}])" + Regex.Escape(word) + @"(?![\p{L}\p{N}])", RegexOptions.IgnoreCase);

        public static bool ContainsIgnoreCase(this IEnumerable<string> texts, string value) => texts.Any(t => t.EqualsIgnoreCase(value));

        public static bool IsApproximatelyEqual(this double number, double other, double tolerance) => Math.Abs(number - other) <= tolerance;

        /// <summary>
        /// The object whose name (field 0) equals the given one, ignoring case; null if none.
        /// </summary>
        public static IdfObject GetByName(this IEnumerable<IdfObject> idfObjects, string name) =>
            idfObjects.FirstOrDefault(o => o.Count > 0 && o.Name.EqualsIgnoreCase(name));

        public static IdfObject Find(this IEnumerable<IdfObject> idfObjects, string name) => idfObjects.GetByName(name);

        /// <summary>
        /// One entry per object: the value of one field keyed by the value of another.
        /// </summary>
        public static Dictionary<string, T> GetData<T>(this IEnumerable<IdfObject> idfObjects, int keyField, int valueField)
        {
            var data = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            foreach (var idfObject in idfObjects)
                data[idfObject[keyField].Value] = (T)Convert.ChangeType(idfObject[valueField].Value, typeof(T), CultureInfo.InvariantCulture);
            return data;
        }

        /// <summary>
        /// One number per object, keyed by a field (the name by default); the value field defaults
        /// to a zone's volume.
        /// </summary>
        public static Dictionary<string, double> GetData(this IEnumerable<IdfObject> idfObjects, int key = 0, int volume = 8)
        {
            var data = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (var idfObject in idfObjects)
                data[idfObject[key].Value] = idfObject[volume].Number;
            return data;
        }

        /// <summary>
        /// The value stored as "! key#value" in the object's pre-comments: the text between the
        /// first and second '#'; "" when absent.
        /// </summary>
        public static string ReadData(this IdfObject idfObject, string key)
        {
            var line = idfObject.PreComments.FirstOrDefault(o => o.StartsWith("! " + key + "#"));
            return line == null ? "" : line.Split('#')[1];
        }

        /// <summary>
        /// Stores "! key#value" in the object's pre-comments, replacing any earlier value.
        /// </summary>
        public static void WriteData(this IdfObject idfObject, string key, string value)
        {
            idfObject.PreComments.RemoveAll(o => o.StartsWith("! " + key + "#"));
            idfObject.PreComments.Add("! " + key + "#" + value);
        }
    }
}
