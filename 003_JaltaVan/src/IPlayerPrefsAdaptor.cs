/*
 * The key-value storage the user's settings are kept in, so the settings can live in plain or
 * obscured player prefs.
 */
public interface IPlayerPrefsAdaptor
{
    bool HasKey(string key);
    void DeleteKey(string key);
    void DeleteAll();
    void Save();

    void SetString(string key, string value);
    string GetString(string key);
    string GetString(string key, string defaultValue);

    void SetInt(string key, int value);
    int GetInt(string key);

    void SetFloat(string key, float value);
    float GetFloat(string key);

    void SetBool(string key, bool value);
    bool GetBool(string key);

    void SetLong(string key, long value);
    long GetLong(string key);
}
