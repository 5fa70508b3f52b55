// Stand-in for the Random Distribution System (RDS) loot-table library.
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace rds
{
    /// <summary>Anything a table can drop.</summary>
    public interface IRDSObject
    {
        double Probability { get; set; }
        bool Unique { get; set; }
        bool Always { get; set; }
        bool Enabled { get; set; }
    }

    /// <summary>A table entry: its weight among the entries of its table, and whether it is dropped
    /// at most once per draw (Unique), on every draw (Always) or not at all (Enabled false).
    /// The game's drop types derive from it; XmlSerializer fills the properties.</summary>
    public class RDSObject : IRDSObject
    {
        public double Probability { get; set; } = 1;
        public bool Unique { get; set; }
        public bool Always { get; set; }
        public bool Enabled { get; set; } = true;
    }

    /// <summary>A table that drops Count entries from its contents. A table inside a table drops its
    /// own result in its place. Where the contents come from is the deriving table's.</summary>
    public class RDSTable : RDSObject
    {
        public int Count { get; set; } = 1;

        [XmlIgnore]
        public virtual IEnumerable<IRDSObject> rdsContents { get { return new IRDSObject[0]; } }

        /// <summary>A new draw on every read: first each enabled Always entry, then weighted random
        /// picks among the enabled entries until Count entries are dropped.</summary>
        [XmlIgnore]
        public List<IRDSObject> Result
        {
            get
            {
                var result = new List<IRDSObject>();
                var dropped = new HashSet<IRDSObject>();
                int count = 0;
                foreach (var e in rdsContents)
                {
                    if (!e.Enabled || !e.Always) continue;
                    Drop(e, result, dropped);
                    count++;
                }
                for (; count < Count; count++)
                {
                    double total = 0;
                    foreach (var e in rdsContents) if (CanPick(e, dropped)) total += e.Probability;
                    if (total <= 0) break;
                    double r = Random.value * total;
                    IRDSObject hit = null;
                    foreach (var e in rdsContents)
                    {
                        if (!CanPick(e, dropped)) continue;
                        hit = e;
                        r -= e.Probability;
                        if (r < 0) break;
                    }
                    Drop(hit, result, dropped);
                }
                return result;
            }
        }

        static bool CanPick(IRDSObject e, HashSet<IRDSObject> dropped) { return e.Enabled && e.Probability > 0 && !dropped.Contains(e); }

        static void Drop(IRDSObject e, List<IRDSObject> result, HashSet<IRDSObject> dropped)
        {
            if (e.Unique) dropped.Add(e);
            if (e is RDSTable table) result.AddRange(table.Result);
            else result.Add(e);
        }
    }
}
