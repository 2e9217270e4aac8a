/*
 * Shows a language picker that rebuilds its list every time the popup is shown. Each language code
 * gets one row, labelled from the Language_<code> localisation key, with a button bound to
 * SwitchLanguage and that code. Choosing a language hides the popup, shows a reset message and
 * saves the code to PlayerPrefs under GameLanguage.
 */
using UnityEngine;
using SSTools;

public class LanguagePopup : UISingletonScreen<UIScreen>
{
    public UITable m_table;
    public GameObject m_languageRowPrefab;

    protected override string m_ScreenName
    {
        get { return "Language"; }
    }

    private readonly string[] _allLanguages = new[] { "en", "us", "fr", "it", "de", "es", "no", "sv", "fi", "da", "pt", "pt_br", "ru", "tr", "th", "pl", "vi", "zh_cn"};

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();
        CreateLanguageList();
    }

    private void CreateLanguageList()
    {
        Generic.DestroyChildren(m_table.transform);

        int i = _allLanguages.Length;
        // The loop runs from the last code down to the first, so rows are made and attached in
        // reverse array order, starting with zh_cn.
        while (--i >= 0)
        {
            GameObject item = (GameObject)Instantiate(m_languageRowPrefab);
            UILabel lLabel = item.transform.GetComponentInChildren<UILabel>();
            lLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Language_{0}", _allLanguages[i]));
            
            UIButton lButton = item.transform.GetComponentInChildren<UIButton>();
            EventDelegate lCb = new EventDelegate(this, "SwitchLanguage");
            // The first parameter is replaced with a fixed string value, so each button passes its
            // own language code.
            lCb.parameters[0] = new EventDelegate.Parameter(_allLanguages[i]);
            lButton.onClick.Add(lCb);

            Generic.ObjectAttach(item.transform, m_table.transform);
        }

        m_table.Reposition();
        // The FFGrid is expected to sit on the same object as the table.
        m_table.GetComponent<FFGrid>().ResetPosition();
    }

    void SwitchLanguage(string lang)
    {
        HideMenu();
        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Language.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Language_Reset.ToString()), null);
        
        // The code is only saved here; nothing in this class changes the language in use.
        PlayerPrefs.SetString("GameLanguage", lang);
    }
}
