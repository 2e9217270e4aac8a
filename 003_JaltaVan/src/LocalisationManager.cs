/*
 * Gives the game's text for localisation keys in the player's language. The language is the code
 * saved under GameLanguage (LanguagePopup writes it, and it takes effect on the next start), else
 * the device's language when the game has it, else English. Each language's table is a flat JSON
 * object of key to text in Resources/Localisation/<code>; a key the language lacks falls back to
 * the English table, and a key neither has shows as the key itself. The manager also owns the
 * label font policy: the shared reference font, the fonts never swapped for it, and a per-language
 * font size scale.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class LocalisationManager : SingletonMonoBehaviour<LocalisationManager>
{
    private const string kLanguagePref = "GameLanguage";
    private const string kTablePath = "Localisation/";
    private const string kDefaultLanguage = "en";
    private const string kPluralSuffix = "s";

    /// <summary>
    /// A size scale for labels in one language, for scripts whose glyphs need a different size.
    /// </summary>
    [Serializable]
    public class LanguageFontScale
    {
        public Localisation.LanguageEnum m_Language;
        public float m_Scale = 1f;
    }

    /// <summary>
    /// The bitmap font every localised label uses, so one font serves every language.
    /// </summary>
    public UIFont referenceFont;

    /// <summary>
    /// Fonts that keep their own look: labels using them are not moved to the reference font.
    /// </summary>
    public UIFont[] doNotOverride = new UIFont[0];

    [SerializeField]
    private LanguageFontScale[] m_FontScales = new LanguageFontScale[0];

    private string m_Language;
    private Dictionary<string, string> m_Table;
    private Dictionary<string, string> m_DefaultTable;
    private string m_Characters;

    public override void Awake()
    {
        base.Awake();
        LoadTables();
    }

    /// <summary>
    /// Labels may ask for text before this manager's Awake has run, so the first request loads
    /// the tables if Awake hasn't yet.
    /// </summary>
    private void LoadTables()
    {
        if (m_Table != null)
        {
            return;
        }
        m_Language = ChooseLanguage();
        m_DefaultTable = LoadTable(kDefaultLanguage) ?? new Dictionary<string, string>();
        m_Table = m_Language == kDefaultLanguage ? m_DefaultTable : (LoadTable(m_Language) ?? m_DefaultTable);
        Debug.Log(string.Format("[Localisation] Language {0}, {1} strings", m_Language, m_Table.Count));
    }

    /// <summary>
    /// The saved choice, else the device's language if it is one the game lists, else English.
    /// </summary>
    private static string ChooseLanguage()
    {
        string lLanguage = PlayerPrefs.GetString(kLanguagePref, string.Empty);
        if (string.IsNullOrEmpty(lLanguage))
        {
            lLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
        if (!Enum.IsDefined(typeof(Localisation.LanguageEnum), lLanguage))
        {
            lLanguage = kDefaultLanguage;
        }
        return lLanguage;
    }

    private static Dictionary<string, string> LoadTable(string lLanguage)
    {
        TextAsset lAsset = Resources.Load<TextAsset>(kTablePath + lLanguage);
        if (lAsset == null)
        {
            return null;
        }
        Dictionary<string, object> lData = MiniJSON.Json.Deserialize(lAsset.text) as Dictionary<string, object>;
        if (lData == null)
        {
            Debug.LogError("[Localisation] The table for " + lLanguage + " is not a JSON object");
            return null;
        }
        Dictionary<string, string> lTable = new Dictionary<string, string>(lData.Count);
        foreach (KeyValuePair<string, object> lEntry in lData)
        {
            if (lEntry.Value != null)
            {
                lTable[lEntry.Key] = lEntry.Value.ToString();
            }
        }
        return lTable;
    }

    public bool HasLocalisation(string lKey)
    {
        LoadTables();
        return lKey != null && (m_Table.ContainsKey(lKey) || m_DefaultTable.ContainsKey(lKey));
    }

    public string GetLocalisation(LocalisationEnum lKey)
    {
        return GetLocalisation(lKey.ToString());
    }

    public string GetLocalisation(string lKey)
    {
        if (string.IsNullOrEmpty(lKey))
        {
            return string.Empty;
        }
        LoadTables();
        string lText;
        if (m_Table.TryGetValue(lKey, out lText) || m_DefaultTable.TryGetValue(lKey, out lText))
        {
            return lText;
        }
        return lKey;
    }

    /// <summary>
    /// The text of the key for one item, or of its plural key (the key with an "s") for any other
    /// count; a plural the tables lack falls back to the singular.
    /// </summary>
    public string GetLocalisationPlural(string lKey, int lCount)
    {
        if (lCount != 1 && HasLocalisation(lKey + kPluralSuffix))
        {
            return GetLocalisation(lKey + kPluralSuffix);
        }
        return GetLocalisation(lKey);
    }

    /// <summary>
    /// The text a localised label shows for its id; a label without an id keeps the text it was
    /// authored with.
    /// </summary>
    public string GetLocalisationComponent(string lId, UILabel lLabel)
    {
        if (string.IsNullOrEmpty(lId))
        {
            return lLabel != null ? lLabel.text : string.Empty;
        }
        return GetLocalisation(lId);
    }

    /// <summary>
    /// The authored size scaled for the current language.
    /// </summary>
    public int GetScaledFontSize(int lSize)
    {
        LoadTables();
        for (int i = 0; i < m_FontScales.Length; ++i)
        {
            if (m_FontScales[i].m_Language.ToString() == m_Language)
            {
                return Mathf.RoundToInt(lSize * m_FontScales[i].m_Scale);
            }
        }
        return lSize;
    }

    /// <summary>
    /// Renders every character the current language's text uses into the dynamic font at the
    /// size, so labels don't stall building glyphs in the middle of a run.
    /// </summary>
    public void PrepareDynamicFont(Font lFont, int lSize)
    {
        if (lFont == null)
        {
            return;
        }
        if (m_Characters == null)
        {
            LoadTables();
            HashSet<char> lSeen = new HashSet<char>();
            StringBuilder lCharacters = new StringBuilder();
            foreach (string lText in m_Table.Values)
            {
                for (int i = 0; i < lText.Length; ++i)
                {
                    if (lSeen.Add(lText[i]))
                    {
                        lCharacters.Append(lText[i]);
                    }
                }
            }
            m_Characters = lCharacters.ToString();
        }
        lFont.RequestCharactersInTexture(m_Characters, lSize);
    }
}
