/*
 * Reads and writes text model files made of comma-separated objects, each ending in ';', and keeps
 * every parsed object in this list together with its comment lines. Load decides whether its
 * argument is a file path or raw text. Both routes end in ReadIdfContent, which passes lines to
 * ProcessObject and AddFields until a ';' closes an object, which is then added with this reader
 * as its owner. Save writes the objects back, optionally sorted, filtered and preceded by a
 * SHA-256 line. ReadData, WriteData and RemoveData keep "key#value" pairs in the pre-comments of
 * the first Version object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Security.Cryptography;

namespace EpNet
{
    public class IdfReader : List<IdfObject>
    {
        /// <summary>
        /// Falls back to in.idf in the data folder while no file path has been set; Load sets it
        /// only on the first file it reads.
        /// </summary>
        internal string IdfPath
        {
            get
            {
                if (idfPath == "")
                    return EnergyPlusPath + "in.idf";
                else
                    return idfPath;
            }
            set => idfPath = value;
        }

        /// <summary>
        /// Resolves relative paths against the directory of IdfPath, so with IdfPath
        /// ".../proj/in.idf" the name "b.idf" becomes ".../proj/b.idf"; rooted paths pass through
        /// unchanged.
        /// </summary>
        private string GetPath(string path)
        {
            if (!Path.IsPathRooted(path))
                return Path.Combine(Path.GetDirectoryName(IdfPath), path);
            else
                return path;
        }

        private string idfPath = "";

        /// <summary>
        /// Ends with a directory separator, so the file names below are appended with plain string
        /// concatenation.
        /// </summary>
        public string EnergyPlusPath { get; private set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SyraTix", "EnergyPlus") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Parsed once and cached here; Clone copies this field, so clones share the same Idd
        /// instance.
        /// </summary>
        private Idd _idd;

        /// <summary>
        /// The Energy+.idd of the EnergyPlus data folder, parsed on first lookup.
        /// </summary>
        public Idd Idd
        {
            get => _idd ??= new Idd(EnergyPlusPath + "Energy+.idd");
            private set => _idd = value;
        }

        private static readonly object _lock = new object();
        private static IdfReader _instanciaSingleton;
        /// <summary>
        /// Gets the idf.
        /// </summary>
        /// <value>
        /// The idf.
        /// </value>
        public static IdfReader Idf
        {
            get
            {
                // The outer null test skips the lock once the instance exists, and the inner one
                // stops two threads that both saw null from building two readers.
                if (_instanciaSingleton == null)
                {
                    lock (_lock)
                    {
                        if (_instanciaSingleton == null)
                        {
                            // Default construction loads in.idf only if it and the IDD file both
                            // exist; otherwise the shared reader starts empty.
                            _instanciaSingleton = new IdfReader(true);
                        }
                    }
                }
                return _instanciaSingleton;
            }
        }

        /// <summary>
        /// Used for reading and writing files; the hash line in Save always encodes the text as
        /// UTF-8, whatever this is set to.
        /// </summary>
        internal System.Text.Encoding IdfEncoding { get; set; } = Encoding.UTF8;

        public IdfReader(bool initializeDefaults = true)
        {
            if (initializeDefaults)
            {
                InitializeDefaultValues();
            }
        }

        private void InitializeDefaultValues()
        {
            var idfDefaultPath = EnergyPlusPath + "in.idf";
            var iddDefaultPath = EnergyPlusPath + "Energy+.idd";
            
            if (File.Exists(idfDefaultPath) && File.Exists(iddDefaultPath))
            {
                Load(idfDefaultPath);
            }
        }

        public IdfReader(string idfFile)
        {
            // Throws FileNotFoundException before reading anything when the IDD file is missing
            // from the data folder; the argument may still be text, as Load decides.
            if (!File.Exists(EnergyPlusPath + "Energy+.idd"))
                throw new FileNotFoundException();

            Load(idfFile);
        }

        /// <summary>
        /// Reads IDF text (or an .idf path) with the given IDD.
        /// </summary>
        public IdfReader(string idfText, Idd idd) : this(false)
        {
            // Chaining to this(false) keeps the default in.idf from being loaded first, and the
            // IDD is set before Load so it is in place while the text is parsed.
            Idd = idd;
            Load(idfText);
        }

        /// <summary>
        /// A deep copy: every object is cloned into the new reader, which keeps this one's path,
        /// encoding and IDD.
        /// </summary>
        public IdfReader Clone()
        {
            // Path, encoding and the cached Idd are copied field by field; the Idd itself is
            // shared, not cloned.
            var clone = new IdfReader(false) { idfPath = idfPath, IdfEncoding = IdfEncoding, _idd = _idd };
            foreach (var idfObject in this)
                clone.Add(idfObject.Clone(clone));
            return clone;
        }

        /// <summary>
        /// Adds the object and makes this reader its owner.
        /// </summary>
        public new void Add(IdfObject idfObject)
        {
            // This method hides List.Add rather than overriding it, so calls through a
            // List<IdfObject> or IList reference reach base.Add and leave the owner unset.
            idfObject.IdfReader = this;
            base.Add(idfObject);
        }

        public new void AddRange(IEnumerable<IdfObject> idfObjects)
        {
            // ToList takes a snapshot of the input first, so passing this reader itself, or a lazy
            // query over it, does not modify the list while it is being enumerated.
            foreach (var idfObject in idfObjects.ToList())
                Add(idfObject);
        }

        public void Load(string idf)
        {
            // Treated as a file only when it has no invalid path characters and ends in exactly
            // ".idf" (case-sensitive); anything else, including "model.IDF", is parsed as text.
            if (idf.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.HasExtension(idf) && Path.GetExtension(idf) == ".idf")
            {
                var path = GetPath(idf);
                // Only the first file read sets IdfPath, so later loads append objects without
                // changing where Save(bool) writes.
                if (idfPath == "")
                    IdfPath = path;

                ReadIdfFile(path);
            }
            else
            {
                // A lone object with no ';' is closed here, so "Version,9.4" still becomes a
                // complete object.
                if (!idf.Contains(";"))
                    idf += ";";

                // ProcessObject drops whatever follows a ';' on the same line, so each ';'
                // followed by another character gets a line break: "Version,9.4;Timestep,4;"
                // becomes two lines, and both objects are read.
                idf = Regex.Replace(idf, @";(.)", ";" + Environment.NewLine + "$1");
                TextReader tr = new StringReader(idf);
                ReadIdfContent(tr);
            }
        }

        private void ReadIdfFile(string idfFileName)
        {
            if (!File.Exists(idfFileName))
                throw new FileNotFoundException();

            TextReader tr = new StreamReader(idfFileName, IdfEncoding);
            ReadIdfContent(tr);
            tr.Close();
        }

        private void ReadIdfContent(TextReader tr)
        {
            using (tr)
            {
                // True between objects; each call to ProcessObject returns whether its line held
                // the closing ';'.
                bool objectClosed = true;

                var idf = new IdfObject();
                var comments = new List<string>();

                string line = string.Empty;
                while (tr.Peek() != -1)
                {
                    line = tr.ReadLine().Trim();

                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    // objectClosed is true between objects. Only there do '!' lines collect as
                    // pre-comments. Inside an object they go through ProcessObject.
                    if (objectClosed)
                    {
                        if (line.StartsWith("!"))
                        {
                            comments.Add(line);
                            continue;
                        }

                        // The first line of an object receives the comment lines gathered since
                        // the previous object, and a fresh list starts for the next one.
                        objectClosed = ProcessObject(line, idf);
                        idf.PreComments = comments;
                        comments = new List<string>();
                    }
                    else
                    {
                        objectClosed = ProcessObject(line, idf);
                    }

                    // A closed object is stored and a new empty one begins; an object whose ';'
                    // never arrives is not added, and comment lines after the last object are not
                    // kept.
                    if (objectClosed)
                    {
                        Add(idf);
                        idf = new IdfObject();
                    }
                }
            }
        }

        private bool ProcessObject(string line, IdfObject idfObject)
        {
            var comment = string.Empty;
            // The first '!' starts the trailing comment, so a '!' inside a value also ends the
            // data part of the line.
            var positionExclamationMark = line.IndexOf('!');
            var lineAux = line;
            var endLine = false;

            if (positionExclamationMark >= 0)
            {
                comment = line.Substring(positionExclamationMark);
                lineAux = line.Substring(0, positionExclamationMark);
            }

            var positionSemicolon = lineAux.IndexOf(';');
            if (positionSemicolon >= 0)
            {
                // The ';' becomes ',' so the split always leaves one empty trailing element, just
                // as an open line ending in ',' does; text after the ';' is dropped.
                lineAux = lineAux.Substring(0, positionSemicolon) + ",";
                endLine = true;
            }

            // Example: "Zone, Office, ! name" gives values "Zone", "Office", "" and comment "!
            // name"; "0;" gives "0", "" and closes the object.
            var values = lineAux.Split(',');
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Trim();
            }

            AddFields(values, idfObject, comment);

            return endLine;
        }

        private void AddFields(string[] values, IdfObject idfObject, string comment)
        {
            // The last element is skipped because it is whatever follows the final ',', which is
            // empty for lines ending in ',' or ';'; "a,b" would add only "a".
            for (int i = 0; i < values.Length - 1; i++)
            {
                var value = values[i];
                idfObject.AddField(value, "");
            }

            // The line's comment, or an empty string, overwrites the last entry of the object's
            // Comments, so it stays with the line's final field.
            idfObject.Comments[idfObject.Comments.Count - 1] = comment;
        }

        /// <param name="suppressZoneDiagram">Leaves out the Output:Surfaces:Drawing objects, so no zone diagram is drawn.</param>
        public void Save(string idfFilePath, bool comments = true, bool ordered = false, string dsbHash = "", bool suppressZoneDiagram = false)
        {
            // Relative targets resolve against the directory of IdfPath, as in GetPath.
            if (!Path.IsPathRooted(idfFilePath))
                idfFilePath = Path.Combine(Path.GetDirectoryName(IdfPath), idfFilePath);

            var wholeText = new StringBuilder();

            if (dsbHash != "")
            {
                // Stores the hash as "! dsbHash#<value>" at the front of the Version object's
                // pre-comments; this needs a Version object, because First throws when nothing
                // matches.
                this.WriteData("dsbHash", dsbHash, true);
            }

            // OrderBy is stable, so objects of the same class keep their relative order; class
            // names are compared with the default string comparer.
            foreach (var idfObject in (ordered) ? this.OrderBy(o => o.IdfClass).ToList() : this)
            {
                if (suppressZoneDiagram && idfObject.IdfClass.Equals("Output:Surfaces:Drawing", StringComparison.OrdinalIgnoreCase))
                    continue;
                wholeText.AppendLine(idfObject.ToString(comments, false));

            }

            using (TextWriter tw = new StreamWriter(idfFilePath, false, IdfEncoding))
            {
                if (dsbHash != "")
                {
                    // The hash covers exactly the text written after this line, encoded as UTF-8
                    // even when IdfEncoding differs.
                    var hash = ComputeFileHashFromString(wholeText.ToString());
                    tw.WriteLine("!hash: " + hash);
                }
                tw.Write(wholeText.ToString());
            }
        }

        private string ComputeFileHashFromString(string fileContent)
        {
            // Returns 64 lowercase hex characters.
            using (var sha = SHA256.Create())
            {
                // Convertir il contenuto del file in un array di byte
                var contentBytes = Encoding.UTF8.GetBytes(fileContent);

                // Calcola e restituisci l'hash
                return BitConverter.ToString(sha.ComputeHash(contentBytes)).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// Hashes the raw bytes of the file, so for a file saved with a hash line the result
        /// includes that line as well.
        /// </summary>
        public string ComputeFileHashFromBinaryFile(string filePath)
        {
            using (var sha = SHA256.Create())
            {
                // Apre il file in modalità read-only
                using (var stream = File.OpenRead(filePath))
                {
                    // Calcola e restituisci l'hash
                    return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
        }

        public void Save(bool comments = true)
        {
            // Overwrites the file at IdfPath, which is the default in.idf when no file was loaded.
            Save(IdfPath, comments);
        }

        internal void Clone(IdfObject idfObject)
        {
            // The object's text goes through the text branch of Load, so the parsed copy is
            // appended to this reader.
            Load(idfObject.ToString());
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            using (var writer = new StringWriter(sb))
            {
                foreach (var item in this)
                {
                    writer.WriteLine(item.ToString());
                }
            }
            return sb.ToString();
        }

        public List<IdfObject> this[string idfClass]
        {
            get
            {
                // Exact, case-sensitive match on the class name; the result is a new list, so
                // adding to it leaves the reader unchanged, though the objects themselves are
                // shared.
                return this.Where(o => o.IdfClass == idfClass).ToList();
            }
        }

        public List<IdfObject> this[params string[] idfClasses]
        {
            get
            {
                // Duplicate class names collapse in the set, and the result follows the reader's
                // order, not the order of the arguments.
                var idfClassesSet = new HashSet<string>(idfClasses);

                return this.Where(o => idfClassesSet.Contains(o.IdfClass)).ToList();
            }
        }

        public List<IdfObject> GetByIdfClasses(IEnumerable<string> idfClasses)
        {
            return this[idfClasses.ToArray()];
        }

        /// <summary>
        /// Given this.First() the SyraTix source folder of this IdfReader
        /// </summary>
        public string DsbFolder
        {
            get
            {
                var dsbFolder = "";
                // Scans the first object's pre-comments, and the last line containing "! Source
                // file: " wins; an empty reader throws from First.
                foreach (var preComment in this.First().PreComments)
                {
                    if (preComment.Contains("! Source file: "))
                    {
                        dsbFolder = Path.GetDirectoryName(preComment.Replace("! Source file: ", ""));
                    }
                }
                return dsbFolder;
            }
        }

        /// <summary>
        /// Given this.First() the full path (directory + filename) of .dsb file of this IdfReader
        /// </summary>
        public string DsbPath
        {
            get
            {
                var dsbPath = "";
                // Same scan as DsbFolder, returning the whole text after the marker.
                foreach (var preComment in this.First().PreComments)
                {
                    if (preComment.Contains("! Source file: "))
                    {
                        dsbPath = preComment.Replace("! Source file: ", "");
                    }
                }

                return dsbPath;
            }
        }

        /// <summary>
        /// Given this.First() the SyraTix file name of this IdfReader
        /// </summary>
        public string DsbFileName
        {
            get
            {
                var dsbFileName = "";
                // Same scan as DsbFolder, keeping only the file name after the marker.
                foreach (var preComment in this.First().PreComments)
                {
                    if (preComment.Contains("! Source file: "))
                    {
                        dsbFileName = Path.GetFileName(preComment.Replace("! Source file: ", ""));
                    }
                }
                return dsbFileName;
            }
        }

        public string ReadData(string key)
        {
            // Ovviamente, per la lettura dinamica è necessario, assicurarsi che la chiave inizi con '!' perchè questo è il formato delle chiavi salvate nell'IdfObject
            key = "! " + key;

            // Only the first Version object's pre-comments are read; WriteData stores entries as
            // "! key#value", so splitting on '#' yields "! key" and the value.
            var stringArray = this["Version"].First().PreComments;
            var dictionary = new Dictionary<string, string>();

            foreach (var item in stringArray)
            {
                var parts = item.Split('#');
                if (parts.Length > 1)
                {
                    // Add throws if two pre-comments carry the same key, and a value that contains
                    // '#' is cut at that character.
                    dictionary.Add(parts[0], parts[1]);
                }
            }

            if (dictionary.ContainsKey(key))
                return dictionary[key];
            return "";
        }

        public void WriteData(string key, string value, bool addToStart = false)
        {
            // Same Version object as ReadData; the returned list is changed in place, so no
            // write-back is needed.
            var stringList = this["Version"].First().PreComments;

            // Rimuovi eventuali elementi esistenti con la stessa chiave
            stringList.RemoveAll(o => o.StartsWith("! " + key + "#"));

            // Aggiungi il nuovo elemento
            var newItem = "! " + key + "#" + value;

            // Inserisce all'inzio o alla fine
            if (addToStart)
                stringList.Insert(0, newItem);
            else
                stringList.Add(newItem);

        }

        public void RemoveData(string key)
        {
            // Removes every "! key#..." entry from the Version object's pre-comments; other
            // comments remain.
            var stringList = this["Version"].First().PreComments;

            // Rimuovi eventuali elementi esistenti con la stessa chiave
            stringList.RemoveAll(o => o.StartsWith("! " + key + "#"));
        }

        /// <summary>
        /// Calcola e restituisce l'hash dell'oggetto IDF
        /// </summary>
        public int IdfObjectsHash()
        {
            unchecked
            {
                // The combination depends on order: items with hash codes 1 and 2 give 17*23+1 =
                // 392, then 392*23+2 = 9018. Unchecked lets the product wrap instead of throwing,
                // and null items add 0.
                int hash = 17;

                foreach (var item in this)
                {
                    hash = hash * 23 + (item != null ? item.GetHashCode() : 0);
                }

                return hash;
            }
        }

        /// <summary>
        /// Calcola e restituisce l'hash CTE degli oggetti
        /// </summary>
        public int IdfCteHash()
        {
            unchecked
            {
                int hash = 17;

                foreach (var item in this)
                {
                    // Same 17/23 scheme, applied to each object's GetCteHashCode result.
                    hash = hash * 23 + (item?.GetCteHashCode() ?? 0);
                }

                return hash;
            }
        }

        public string GenerateHmacSignature(string secretKey, bool comments = false, bool keepPrecomments = true)
        {
            // The key is the UTF-8 bytes of secretKey.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                foreach (var item in this)
                {
                    // Each object's text is fed in list order with no separator, so reordering the
                    // objects changes the signature.
                    var itemBytes = Encoding.UTF8.GetBytes(item.ToString(comments, keepPrecomments));
                    hmac.TransformBlock(itemBytes, 0, itemBytes.Length, null, 0);
                }
                hmac.TransformFinalBlock(Array.Empty<byte>(), 0, 0); // Finaliza il calcolo
                // Unlike the SHA-256 helpers, this returns uppercase hex.
                return BitConverter.ToString(hmac.Hash).Replace("-", ""); // restituisce il valore HMAC
            }
        }
    }
}
