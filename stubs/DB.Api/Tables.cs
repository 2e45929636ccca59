// Stand-in for DesignBuilder's plug-in API, written from the plug-in's calls (003_DB/src);
// it holds what the caller (a test or the example) puts in it.
//
// Data tables (Site.GetTable): records found by handle or by name, fields read by name.
// Fill one with e.g.
//   site.Tables["Materials"] = new Table();
//   site.Tables["Materials"].Records.Add(1, "XPS")["VapourFactor"] = "100";

namespace DB.Api
{
    public class Table
    {
        public Records Records { get; } = new Records();
    }

    public class Records
    {
        private readonly List<Record> _records = new List<Record>();

        /// <summary>Adds a record with this handle and with its "Name" field set to name; returns it so its other fields can be set.</summary>
        public Record Add(int handle, string name)
        {
            if (_records.Any(r => r.Handle == handle))
            {
                throw new ArgumentException("A record with handle " + handle + " already exists.", nameof(handle));
            }
            var record = new Record(handle);
            record["Name"] = name;
            _records.Add(record);
            return record;
        }

        /// <summary>The record with this handle, or null when there is none.</summary>
        public Record GetRecordFromHandle(int handle)
        {
            return _records.FirstOrDefault(r => r.Handle == handle);
        }

        /// <summary>The first record whose "Name" field equals name (exact), or null when there is none.</summary>
        public Record this[string name]
        {
            get { return _records.FirstOrDefault(r => r["Name"] == name); }
        }
    }

    public class Record
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>(StringComparer.Ordinal);

        public Record(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }

        /// <summary>The field's value; null when the field was never set.</summary>
        public string this[string field]
        {
            get { return _fields.TryGetValue(field, out var value) ? value : null; }
            set { _fields[field] = value; }
        }
    }
}
