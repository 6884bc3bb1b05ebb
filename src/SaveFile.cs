/*
 * Holds the serializable save-file model: a SaveData header describing one save (slot, timestamps,
 * versions, campaign, play time, location) paired with GameData. The header derives a name from
 * the slot, the timestamp and, for newer save-system versions, the campaign. It also defines value
 * equality over its version, timestamp and slot fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using MysteryOf1986;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Lanmevia;

[Serializable]
public class SaveFile
{
    public SaveData SaveData = new SaveData();
    public GameData GameData = new GameData();
}

[Serializable]
public class SaveData
{
    public int SaveSlot;

    public string Timestamp;

    public string RealWorldTimestamp;

    public string GameVersion;

    //dateTime for fallback. We terug praten over een niet bestaande save als de game fucked is
    public GameTime Time;

    /// <summary>
    /// SaveSystemVersion is parsed with commas turned into dots, so "0,1" and "0.1" read alike.
    /// Version 0.1 or lower gives slot-timestamp, for example "3-T". Newer versions append the
    /// campaign's integer value, for example "3-T-1".
    /// </summary>
    public string Name
    {
        get
        {
            if (double.Parse(SaveSystemVersion.Replace(',', '.'), CultureInfo.InvariantCulture) <= 0.1)
            {
                return SaveSlot + "-" + Timestamp;
            }

            return SaveSlot + "-" + Timestamp + "-" + (int)Campaign;
        }
    }


    public Campaign Campaign;
    public bool IsAutosave;
    public string SaveLocation;

    public long PlayTime = -1;
    
    public string SaveSystemVersion = DataManager.currentVersion.ToString(CultureInfo.InvariantCulture);

    public SaveData()
    {}

    public SaveData(string name, int slot, string realWorldTime)
    {
        Timestamp = name;
        SaveSlot = slot;
        RealWorldTimestamp = realWorldTime;
    }

    public override bool Equals(object obj)
    {
        var save = obj as SaveData;
        return save != null &&
               GameVersion == save.GameVersion &&
               SaveSystemVersion == save.SaveSystemVersion &&
               RealWorldTimestamp == save.RealWorldTimestamp &&
               Timestamp == save.Timestamp &&
               SaveSlot == save.SaveSlot;
    }

    /// <summary>
    /// SaveSlot takes part in Equals but not in the hash. This stays consistent because equal saves
    /// still share the four hashed strings.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = -2046008650;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(GameVersion);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SaveSystemVersion);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Timestamp);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RealWorldTimestamp);
        return hashCode;
    }

    public long UnixTimeNow()
    {
        // Returns whole seconds since the Unix epoch in UTC; the cast truncates any fraction.
        var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
        return (long) timeSpan.TotalSeconds;
    }

    public void SetData(GameTime data)
    {
        Time = data;
    }

    public void SetLocation(string loc)
    {
        SaveLocation = loc;
    }
}
