/*
 * Implements IPlayerPrefsAdaptor by forwarding every call unchanged to Anti-Cheat Toolkit's
 * ObscuredPrefs, so preferences go through its obscured storage instead of plain PlayerPrefs. Each
 * member maps one-to-one onto the ObscuredPrefs call of the same name and type, so keys and values
 * pass through untouched. Code written against IPlayerPrefsAdaptor can switch to this storage
 * without changing its calls.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

// Implementation of IPlayerPrefsAdaptor that forwards calls to the ObscuredPrefs api.
public class ObscuredPrefsAdaptor : IPlayerPrefsAdaptor
{
    public ObscuredPrefsAdaptor(bool lUnobscuredMode)
    {
        unobscuredMode = lUnobscuredMode;
    }

    public bool unobscuredMode { get { return true;} set {;} }

    public bool HasKey(string key){ return ObscuredPrefs.HasKey(key); }
    public void DeleteKey(string key){ ObscuredPrefs.DeleteKey(key); }
    /// <summary>
    /// This clears every key held through ObscuredPrefs, not just those written by this adaptor.
    /// </summary>
    public void DeleteAll(){ObscuredPrefs.DeleteAll();}
    /// <summary>
    /// Writes are only guaranteed to persist once this forwards to ObscuredPrefs.Save.
    /// </summary>
    public void Save(){ ObscuredPrefs.Save();}
    public void SetInt(string key, int value){ ObscuredPrefs.SetInt(key,value);  }
    public int GetInt(string key){ return ObscuredPrefs.GetInt(key); }
    /// <summary>
    /// Overloads with a default pass it straight on, and overloads without one leave the fallback
    /// to ObscuredPrefs.
    /// </summary>
    public int GetInt(string key, int defaultValue){ return ObscuredPrefs.GetInt(key, defaultValue); }
    public void SetUInt(string key, UInt32 value){ ObscuredPrefs.SetUInt(key, value); }
    public UInt32 GetUInt(string key){ return ObscuredPrefs.GetUInt(key); }
    public UInt32 GetUInt(string key, UInt32 defaultValue){ return ObscuredPrefs.GetUInt(key, defaultValue); }
    public void SetString(string key, string value){ ObscuredPrefs.SetString(key, value);  }
    public string GetString(string key){ return ObscuredPrefs.GetString(key); }
    public string GetString(string key, string defaultValue){ return ObscuredPrefs.GetString(key,defaultValue);  }
    public void SetFloat(string key, float value){ ObscuredPrefs.SetFloat(key, value);  }
    public float GetFloat(string key){ return ObscuredPrefs.GetFloat(key); }
    public float GetFloat(string key, float defaultValue){ return ObscuredPrefs.GetFloat(key,defaultValue); }
    public void SetDouble(string key, double value){ObscuredPrefs.SetDouble(key, value);}
    public double GetDouble(string key){ return ObscuredPrefs.GetDouble(key); }
    public double GetDouble(string key, double defaultValue){ return ObscuredPrefs.GetDouble(key, defaultValue); }
    public void SetBool(string key, bool value){ ObscuredPrefs.SetBool(key, value);  }
    public bool GetBool(string key){ return ObscuredPrefs.GetBool(key); }
    public bool GetBool(string key, bool defaultValue){ return ObscuredPrefs.GetBool(key, defaultValue); }
    public void SetLong(string key, long value){ ObscuredPrefs.SetLong(key,value); }
    public long GetLong(string key){ return ObscuredPrefs.GetLong(key); }
    public long GetLong(string key, long defaultValue){ return ObscuredPrefs.GetLong(key, defaultValue); }
    public void SetColor(string key, UnityEngine.Color32 value){ ObscuredPrefs.SetColor(key,value);  }
    public UnityEngine.Color32 GetColor(string key){ return ObscuredPrefs.GetColor(key); }
    public UnityEngine.Color32 GetColor(string key, UnityEngine.Color32 defaultValue){ return ObscuredPrefs.GetColor(key, defaultValue); }
    public void SetByteArray(string key, byte[] value){ ObscuredPrefs.SetByteArray(key, value); }
    public byte[] GetByteArray(string key){ return ObscuredPrefs.GetByteArray(key); }
    /// <summary>
    /// Unlike the other getters, the default here is given as a fill byte and a length rather than
    /// a ready-made array.
    /// </summary>
    public byte[] GetByteArray(string key, byte defaultValue, int defaultLength){ return ObscuredPrefs.GetByteArray(key, defaultValue, defaultLength ); }
}
