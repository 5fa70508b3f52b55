// Stand-in for the Easy Save 2 asset: ES2Writer and ES2Reader over a plain binary file.
using System;
using System.IO;

/// <summary>Collects values in order and writes them to its file on Save.</summary>
public class ES2Writer : IDisposable
{
    readonly string path;
    readonly MemoryStream buffer = new MemoryStream();
    readonly BinaryWriter writer;

    ES2Writer(string path) { this.path = path; writer = new BinaryWriter(buffer); }

    public static ES2Writer Create(string path) { return new ES2Writer(path); }

    public void Write<T>(T param)
    {
        switch ((object)param)
        {
            case int i: writer.Write(i); break;
            case bool b: writer.Write(b); break;
            case string s: writer.Write(s); break;
            default: throw new NotSupportedException("ES2Writer cannot write " + typeof(T).Name);
        }
    }

    public void Save()
    {
        writer.Flush();
        string dir = Path.GetDirectoryName(Path.GetFullPath(path));
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(path, buffer.ToArray());
    }

    public void Dispose() { writer.Dispose(); }
}

/// <summary>Reads back, in the order written, the values of a file that ES2Writer saved.</summary>
public class ES2Reader : IDisposable
{
    readonly BinaryReader reader;

    ES2Reader(string path) { reader = new BinaryReader(File.OpenRead(path)); }

    public static ES2Reader Create(string path) { return new ES2Reader(path); }

    public T Read<T>()
    {
        object v;
        if (typeof(T) == typeof(int)) v = reader.ReadInt32();
        else if (typeof(T) == typeof(bool)) v = reader.ReadBoolean();
        else if (typeof(T) == typeof(string)) v = reader.ReadString();
        else throw new NotSupportedException("ES2Reader cannot read " + typeof(T).Name);
        return (T)v;
    }

    public void Dispose() { reader.Dispose(); }
}
