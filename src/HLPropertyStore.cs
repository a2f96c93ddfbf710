using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The device save: one file under persistentDataPath, named by Key, holding every property that
/// the OnPropertyStoreSave listeners add. Load raises OnPropertyStoreLoad with what the file holds
/// (nothing on a first start) and then writes the file back; saves asked for before the first
/// Load has finished are skipped, so a half-loaded game never overwrites the file.
/// </summary>
public static class HLPropertyStore
{
    private class SaveFile
    {
        public int ClientVersion;
        public Dictionary<string, string> Properties;
    }

    private static bool s_loaded;

    public static int ClientVersion { get; set; }

    public static string Key { get; set; }

    private static string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, Key); }
    }

    public static void Load()
    {
        s_loaded = false;
        SaveFile file = null;
        if (File.Exists(SavePath))
        {
            file = JsonConvert.DeserializeObject<SaveFile>(File.ReadAllText(SavePath));
        }
        Dictionary<string, string> properties = (file != null && file.Properties != null) ? file.Properties : new Dictionary<string, string>();
        HLEventDispatch.GenerateEvent("OnPropertyStoreLoad", new HLPropertyList(properties));
        s_loaded = true;
        Save();
    }

    public static void Save()
    {
        if (!s_loaded)
        {
            return;
        }
        SaveFile file = new SaveFile { ClientVersion = ClientVersion, Properties = new Dictionary<string, string>() };
        HLEventDispatch.GenerateEvent("OnPropertyStoreSave", new HLPropertyList(file.Properties));
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SavePath, JsonConvert.SerializeObject(file, Formatting.Indented));
    }

    public static string GetSaveFileAsWholeString()
    {
        return File.Exists(SavePath) ? File.ReadAllText(SavePath) : string.Empty;
    }
}
