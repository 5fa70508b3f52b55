// Stand-in for the A* Pathfinding Project asset: Seeker and Path, and its bundled zip reader (handed on to DotNetZip).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    /// <summary>Finds paths with no obstacle graph: the straight way from start to end, with a
    /// waypoint every node (one world unit), as a grid graph of open ground would give it.</summary>
    public class Seeker : MonoBehaviour
    {
        const float NodeSize = 1f;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            var path = new Path();
            int steps = Math.Max(1, Mathf.CeilToInt(Vector3.Distance(start, end) / NodeSize));
            for (int i = 0; i <= steps; i++) path.vectorPath.Add(Vector3.Lerp(start, end, i / (float)steps));
            if (callback != null) callback(path);
            return path;
        }
    }
}

namespace Pathfinding.Serialization.JsonFx
{
    // The game only names this namespace in a using directive.
    internal static class JsonFxNamespace { }
}

namespace Pathfinding.Ionic.Zip
{
    public class ZipException : Exception
    {
        public ZipException(string message, Exception inner) : base(message, inner) { }
    }

    public class ZipEntry
    {
        readonly global::Ionic.Zip.ZipEntry entry;
        internal ZipEntry(global::Ionic.Zip.ZipEntry entry) { this.entry = entry; }
        public string FileName { get { return entry.FileName; } }
    }

    public class ZipFile : IDisposable
    {
        readonly global::Ionic.Zip.ZipFile zip;
        ZipFile(global::Ionic.Zip.ZipFile zip) { this.zip = zip; }

        public static ZipFile Read(string fileName)
        {
            try { return new ZipFile(global::Ionic.Zip.ZipFile.Read(fileName)); }
            catch (global::Ionic.Zip.ZipException e) { throw new ZipException(e.Message, e); }
        }

        public ICollection<ZipEntry> Entries
        {
            get
            {
                var list = new List<ZipEntry>();
                foreach (var e in zip.Entries) list.Add(new ZipEntry(e));
                return list;
            }
        }

        public void Dispose() { zip.Dispose(); }
    }
}
