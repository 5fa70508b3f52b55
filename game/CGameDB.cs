/*
 * Loads XML prototype definitions for abilities, entities, maps and loot tables into four
 * name-keyed dictionaries and answers lookups by type and name. Init calls LoadAll, which opens
 * the file at Application.dataPath as a zip archive, picks entries under assets/Proto/<category>/,
 * and fetches each matching .xml through WWW from the streaming-assets Proto folder. Each file is
 * deserialized with a per-type cached XmlSerializer and registered by LoadFileInternal. A second
 * path, LoadFolder and LoadFile, reads XML from disk directories into the same dictionaries.
 * GetProtos maps a requested type to its dictionary, and GetProto and PreloadProtoData build on
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Pathfinding.Ionic.Zip;
using UnityEngine;

[Serializable]
public class CGameDB
{
    /// <summary>
    /// Keyed by each proto's Name; a later file with the same Name replaces the earlier entry.
    /// </summary>
    public Dictionary<string, CAbilityProto> AbilityProtos = new Dictionary<string, CAbilityProto>();
    public Dictionary<string, CEntityProto> EntityProtos = new Dictionary<string, CEntityProto>();
    public Dictionary<string, CMapProto> MapProtos = new Dictionary<string, CMapProto>();
    public Dictionary<string, CLootTableProto> LootTableProtos = new Dictionary<string, CLootTableProto>();

    /// <summary>
    /// Each type's serializer is built once and reused for every file of that type.
    /// </summary>
    private Dictionary<Type, XmlSerializer> mSerializerMap = new Dictionary<Type, XmlSerializer>();
    private string mDataPath;
    /// <summary>
    /// Accumulated seconds per profile name, added to by EndPerfTimer.
    /// </summary>
    private Dictionary<string, float> mPerfNumbers = new Dictionary<string, float>();
    private float mLastProfileSampleStartTime;
    private string mLastProfileSampleName;

    public CGameDB(string dataPath)
    {
        //Android 용
        mDataPath = Application.streamingAssetsPath + "/Proto";
    }

    private XmlSerializer GetOrCreateSerializer(Type type)
    {
        XmlSerializer serializer;
        if (!mSerializerMap.TryGetValue(type, out serializer))
        {
            serializer = new XmlSerializer(type);
            mSerializerMap[type] = serializer;
        }
        return serializer;
    }

    public bool Init()
    {
        //Android 용
        LoadAll();

        // Always true: load failures are logged, not reported here.
        return true;
    }

    public void WriteAbilitySample()
    {
        CAbilityProto ability = new CAbilityProto();
        CAbilitySoundInfo soundInfo = new CAbilitySoundInfo();
        soundInfo.AbilityState = eAbilityState.Executing;
        soundInfo.StatePhase = eAbilityStatePhase.Begin;
        ability.AbilitySounds.Add(soundInfo);

        CTargetFinderProto targetFinder = new CTargetFinderProto();
        targetFinder.ValidTargetMoveTypes.Add(eEntityMoveType.Air);
        ability.TargetFinders.Add(targetFinder);
        WriteSample(ability, "AbilityTemplate.xml");
    }

    /// <summary>
    /// Writes an indented XML file without a declaration, binding the prefix "EG" to the XML Schema
    /// instance namespace.
    /// </summary>
    public void WriteSample<T>(T sample, string filename)
    {
        XmlSerializer serializer = GetOrCreateSerializer(typeof(T));
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.OmitXmlDeclaration = true;
        settings.CloseOutput = true;
        settings.Indent = true;
        settings.IndentChars = "   ";

        string folder = mDataPath;
        // Cuts the path at "Assets", so ".../MyProj/Assets/StreamingAssets/Proto" becomes
        // ".../MyProj/" plus filename; if "Assets" is absent, IndexOf gives -1 and Remove throws.
        int index = folder.IndexOf("Assets");
        folder = folder.Remove(index, folder.Length - index);
        folder += filename;

        var writer = System.Xml.XmlWriter.Create(new StreamWriter(folder), settings);
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add("EG", "http://www.w3.org/2001/XMLSchema-instance");
        serializer.Serialize(writer, sample, ns);
        writer.Close();
    }

    void StartPerfTimer(string name)
    {
        if (!mPerfNumbers.ContainsKey(name))
        {
            Debug.Log(string.Format("adding profile key {0}", name));
            mPerfNumbers.Add(name, 0.0f);
        }
        mLastProfileSampleName = name;
        mLastProfileSampleStartTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Adds time since the last StartPerfTimer to that name's total; it assumes StartPerfTimer ran
    /// first, since it reads mLastProfileSampleName.
    /// </summary>
    void EndPerfTimer()
    {
        if (mPerfNumbers.ContainsKey(mLastProfileSampleName))
            mPerfNumbers[mLastProfileSampleName] += (Time.realtimeSinceStartup - mLastProfileSampleStartTime);
    }

    void OutputPerfTimers()
    {
        foreach (var kvp in mPerfNumbers)
        {
        }
    }

    private void LoadAll()
    {
        string filePath = Application.dataPath;
        try
        {
            using (ZipFile zip = ZipFile.Read(filePath))
            {
                // The four categories load in sequence from one open archive, which is disposed
                // after the last one.
                LoadFolderAndroid(zip, mDataPath, "/Abilities", ref AbilityProtos);
                LoadFolderAndroid(zip, mDataPath, "/Entities", ref EntityProtos);
                LoadFolderAndroid(zip, mDataPath, "/Maps", ref MapProtos);
                LoadFolderAndroid(zip, mDataPath, "/LootTables", ref LootTableProtos);
            }
        }
        catch (ZipException zipEx)
        {
            Debug.Log("Caught Exception when loading from zip: " + zipEx);
        }
    }

    /// <summary>
    /// Loads every file in path+folder, then recurses into each subdirectory by appending its last
    /// path segment to folder; a missing directory loads nothing.
    /// </summary>
    void LoadFolder<T>(string path, string folder, ref Dictionary<string, T> loadedProtos) where T : CProtoData
    {
        if (!Directory.Exists(path + folder))
            return;

        string[] files = Directory.GetFiles(path + folder);
        foreach (var file in files)
        {
            LoadFile(path, file, ref loadedProtos, typeof(T));
        }

        string[] dirs = Directory.GetDirectories(path + folder);
        foreach (var dir in dirs)
        {
            string[] split = dir.Split(new char[] { '\\', '/' });
            LoadFolder(path, folder + "/" + split[split.Length - 1], ref loadedProtos);
        }
    }

    void LoadFolderAndroid<T>(ZipFile zip, string dataPath, string folder, ref Dictionary<string, T> protos, params Type[] types) where T : CProtoData
    {
        if (zip == null)
            return;

        foreach (ZipEntry e in zip.Entries)
        {
            // The trailing "/" keeps "/Maps" from also matching a sibling such as "/MapsOld".
            if (e.FileName.StartsWith("assets/Proto" + folder + "/"))
            {
                // For "assets/Proto/Abilities/Fire/Bolt.xml" this gives
                // "/Abilities/Fire/Bolt.xml", which is appended to dataPath to form the WWW URL.
                string relativePath = e.FileName.Remove(0, "assets/Proto".Length);
                string relativeFilePath = relativePath;

                string[] split = relativePath.Split(new char[] { '\\', '/' });
                relativePath = relativePath.Remove(relativePath.Length - split[split.Length - 1].Length - 1);

                // With no extra types given, params yields an empty array and the file is read as
                // T.
                if (types != null && types.Length > 0)
                {
                    for (int i = 0; i < types.Length; i++)
                    {
                        LoadProtoFileAndroid(dataPath + relativeFilePath, ref protos, types[i]);
                    }
                }
                else
                {
                    LoadProtoFileAndroid(dataPath + relativeFilePath, ref protos, typeof(T));
                }
            }
        }
    }


    void LoadFile<T>(string folder, string path, ref Dictionary<string, T> loadedProtos, Type type) where T : CProtoData
    {
        // The match is on "xml" with no dot, unlike the Android loader.
        if (!path.EndsWith("xml"))
            return;

        // The requested type must be T or derive from it, so the cast after deserializing holds.
        if (type != typeof(T) && !type.IsSubclassOf(typeof(T)))
            return;

        MemoryStream stream = new MemoryStream(File.ReadAllBytes(path));
        XmlSerializer serializer = GetOrCreateSerializer(type);
        
        T data = null;
        try
        {
            data = (T)serializer.Deserialize(stream);
        }
        catch (Exception e)
        {
            CLog.Error("failed to load proto {0} ({1})", path, e);
        }

        if (data != null)
            LoadFileInternal(folder, path, ref loadedProtos, ref data);
    }

    void LoadProtoFileAndroid<T>(string fullyQualifiedJarFilePath, ref Dictionary<string, T> protos, Type type) where T : CProtoData
    {
        // Directory entries, which end in "/", are dropped here.
        if (!fullyQualifiedJarFilePath.EndsWith(".xml"))
            return;

        if (type != typeof(T) && !type.IsSubclassOf(typeof(T)))
            return;

        WWW fileWWW = new WWW(fullyQualifiedJarFilePath);
        // Blocks the calling thread until the request finishes or reports an error.
        while (!fileWWW.isDone && fileWWW.error == null)
        {
        }

        if (fileWWW.error != null)
        {
            CLog.Error("fileWWW.error: " + fileWWW.error);
        }
        else
        {
            StringReader reader = new StringReader(fileWWW.text);

            //첫 문자를 건너뛴다.
            reader.Read();

            XmlSerializer serializer = GetOrCreateSerializer(type);

            // No try/catch here, so malformed XML throws out of the loading loop and the remaining
            // files are not loaded.
            T data = (T)serializer.Deserialize(reader);

            // Android-loaded protos get an empty Folder.
            LoadFileInternal(string.Empty, fullyQualifiedJarFilePath, ref protos, ref data);

            reader.Close();
        }
        fileWWW.Dispose();
    }

    void LoadFileInternal<T>(string folder, string filePath, ref Dictionary<string, T> protos, ref T data) where T : CProtoData
    {
        data.Folder = folder;
        // ID is the count before insertion: the first proto gets 0 and the second 1; a duplicate
        // Name replaces an entry without growing Count, so the next new proto shares the
        // replacement's ID.
        data.ID = protos.Count;
        protos[data.Name] = data;
        string[] split = filePath.Split(new char[] { '\\', '/' });
        // FileName keeps only the last path segment, e.g. "Bolt.xml".
        data.FileName = split[split.Length - 1];
    }

    /// <summary>
    /// Matching is on the exact type, so a subclass of one of the four proto types gets null.
    /// </summary>
    public Dictionary<string, T> GetProtos<T>() where T : CProtoData
    {
        if (typeof(T) == typeof(CAbilityProto))
            return AbilityProtos as Dictionary<string, T>;
        if (typeof(T) == typeof(CEntityProto))
            return EntityProtos as Dictionary<string, T>;
        if (typeof(T) == typeof(CMapProto))
            return MapProtos as Dictionary<string, T>;
        if (typeof(T) == typeof(CLootTableProto))
            return LootTableProtos as Dictionary<string, T>;

        return null;
    }

    public T GetProto<T>(string protoName) where T : CProtoData
    {
        // Null or empty names return null without a warning; an unknown type or name logs a
        // warning and returns null.
        if (string.IsNullOrEmpty(protoName))
            return null;
        Dictionary<string, T> protos = GetProtos<T>();
        if (protos == null)
        {
            CLog.Warn("couldn't find any protos of type {0}", typeof(T));
            return null;
        }
        T ret;
        if (!protos.TryGetValue(protoName, out ret))
        {
            CLog.Warn("couldn't find a proto of type {0} for protoName {1}", typeof(T), protoName);
            return null;
        }
        return ret;
    }

    /// <summary>
    /// True only when the proto was found and its Preload ran.
    /// </summary>
    public bool PreloadProtoData<T>(string protoName) where T : CProtoData
    {
        if (string.IsNullOrEmpty(protoName))
            return false;
        CProtoData proto = GetProto<T>(protoName);
        if (proto == null)
            return false;
        proto.Preload();
        return true;
    }
}
