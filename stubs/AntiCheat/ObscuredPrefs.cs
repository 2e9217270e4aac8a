// Stand-in for the Anti-Cheat Toolkit's ObscuredPrefs: typed values kept under the same keys in
// the engine's PlayerPrefs, written as plain invariant text (byte arrays as Base64).
using System;
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Each value is written to PlayerPrefs as plain text under the key exactly as given, unlike
    /// the Anti-Cheat Toolkit, which encrypts both the key and the value before storing them.
    /// </summary>
    public static class ObscuredPrefs
    {
        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public static void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            SetText(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            int lValue;
            return int.TryParse(GetText(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : defaultValue;
        }

        public static void SetUInt(string key, uint value)
        {
            SetText(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static uint GetUInt(string key)
        {
            return GetUInt(key, 0);
        }

        public static uint GetUInt(string key, uint defaultValue)
        {
            uint lValue;
            return uint.TryParse(GetText(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : defaultValue;
        }

        public static void SetLong(string key, long value)
        {
            SetText(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static long GetLong(string key)
        {
            return GetLong(key, 0);
        }

        public static long GetLong(string key, long defaultValue)
        {
            long lValue;
            return long.TryParse(GetText(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            SetText(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float lValue;
            return float.TryParse(GetText(key), NumberStyles.Float, CultureInfo.InvariantCulture, out lValue) ? lValue : defaultValue;
        }

        public static void SetDouble(string key, double value)
        {
            SetText(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static double GetDouble(string key)
        {
            return GetDouble(key, 0.0);
        }

        public static double GetDouble(string key, double defaultValue)
        {
            double lValue;
            return double.TryParse(GetText(key), NumberStyles.Float, CultureInfo.InvariantCulture, out lValue) ? lValue : defaultValue;
        }

        public static void SetBool(string key, bool value)
        {
            SetText(key, value ? "1" : "0");
        }

        public static bool GetBool(string key)
        {
            return GetBool(key, false);
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            string lText = GetText(key);
            return lText == "1" ? true : lText == "0" ? false : defaultValue;
        }

        public static void SetColor(string key, Color32 value)
        {
            SetText(key, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", value.r, value.g, value.b, value.a));
        }

        public static Color32 GetColor(string key)
        {
            return GetColor(key, default(Color32));
        }

        public static Color32 GetColor(string key, Color32 defaultValue)
        {
            string lText = GetText(key);
            if (lText == null)
            {
                return defaultValue;
            }
            string[] lParts = lText.Split(',');
            byte[] lBytes = new byte[4];
            if (lParts.Length != 4)
            {
                return defaultValue;
            }
            for (int i = 0; i < 4; ++i)
            {
                if (!byte.TryParse(lParts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out lBytes[i]))
                {
                    return defaultValue;
                }
            }
            return new Color32(lBytes[0], lBytes[1], lBytes[2], lBytes[3]);
        }

        public static void SetByteArray(string key, byte[] value)
        {
            SetText(key, Convert.ToBase64String(value ?? new byte[0]));
        }

        public static byte[] GetByteArray(string key)
        {
            return GetByteArray(key, 0, 0);
        }

        /// <summary>The stored bytes, or an array of defaultLength bytes set to defaultValue.</summary>
        public static byte[] GetByteArray(string key, byte defaultValue, int defaultLength)
        {
            string lText = GetText(key);
            if (lText != null)
            {
                try
                {
                    return Convert.FromBase64String(lText);
                }
                catch (FormatException)
                {
                }
            }
            byte[] lDefault = new byte[defaultLength];
            for (int i = 0; i < defaultLength; ++i)
            {
                lDefault[i] = defaultValue;
            }
            return lDefault;
        }

        static void SetText(string key, string text)
        {
            PlayerPrefs.SetString(key, text);
        }

        /// <summary>The text kept under the key, or null when there is none.</summary>
        static string GetText(string key)
        {
            return PlayerPrefs.GetString(key, null);
        }
    }
}
