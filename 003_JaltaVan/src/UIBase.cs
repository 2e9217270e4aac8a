/*
 * Generic singleton base for an NGUI root. When Awake runs, it registers every UIPanel and every
 * component whose name starts with Managed under its parent, keyed by object name. Registered
 * panels start inactive. DisplayPanel shows or hides them by name, keeps the list of active panel
 * names and raises OnPanelEnabled and OnPanelDisabled. Other lookups return the cached sprites,
 * textures, labels and buttons, or the highest-depth active panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBase<T> : SingletonMonoBehaviour<T> where T : UIBase<T>
{
    public delegate void PanelChanged(UIPanel pPanel);
    
    public event PanelChanged OnPanelEnabled = null;    
    public event PanelChanged OnPanelDisabled = null;    
    
    /// <summary>
    /// Maps panel name to panel; the first panel found wins for a repeated name.
    /// </summary>
    protected Dictionary<string, UIPanel> m_PanelList = null;
    
    private Dictionary<string, UISprite> m_SpriteList = null;
    private Dictionary<string, UITexture> m_TextureList = null;
    private Dictionary<string, UILabel> m_LabelList = null;
    private Dictionary<string, UIButton> m_ButtonList = null;

    /// <summary>
    /// Names of panels shown through DisplayPanel, each listed once.
    /// </summary>
    private List<string> m_ActivePanelList = null;
    
    public override void Awake()
    {
        base.Awake();
        Init();
        
        //Disable all input
        GUI.enabled = false;
    }
    
    private void Init()
    {
        m_PanelList = new Dictionary<string, UIPanel>();
        m_ActivePanelList = new List<string>();
        // Searches the parent's whole hierarchy, inactive objects included, so panels beside this
        // object are found too.
        UIPanel[] lPanels = transform.parent.GetComponentsInChildren<UIPanel>(true);
        UIPanel lPanel = null;
        for(int i = 0; i < lPanels.Length; ++i)
        {
            lPanel = lPanels[i];
            if(lPanel.gameObject.tag != "IgnorePanel")
            {
                // A name that is already registered keeps its first panel; a second, different
                // object is only logged, and it is neither registered nor deactivated.
                if(m_PanelList.ContainsKey(lPanel.name))
                {
                    if(lPanel.gameObject != m_PanelList[lPanel.name].gameObject)
                    {
                        Debug.LogError(string.Format("Duplicate panel:{0}\nOriginal - {1}\nDuplicate - {2}", 
                            lPanel.name, Generic.GameObjectPath(m_PanelList[lPanel.name].gameObject), Generic.GameObjectPath(lPanel.gameObject)), lPanel);
                    }
                }
                else
                {
                    m_PanelList.Add(lPanel.name, lPanel);
                    // Each registered panel stays hidden until DisplayPanel shows it.
                    lPanel.gameObject.SetActive(false);
                }
            }
        }
        
        //Cache Managed Items
        m_SpriteList = CollectManagedUI<UISprite>();
        m_TextureList = CollectManagedUI<UITexture>();
        m_LabelList = CollectManagedUI<UILabel>();
        m_ButtonList = CollectManagedUI<UIButton>();
    }
    
    /// <summary>
    /// Caches only objects whose name starts with Managed, with the first match per name winning
    /// and later duplicates logged. As with panels, inactive objects under the parent are included.
    /// </summary>
    private Dictionary<string, T2> CollectManagedUI<T2>() where T2 : Component
    {
        Dictionary<string, T2> lNewDictionary = new Dictionary<string, T2>();
        
        T2[] lTemp = transform.parent.GetComponentsInChildren<T2>(true);
        if(lTemp != null)
        {
            for(int t = 0; t < lTemp.Length; ++t)
            {
                if(lTemp[t].name.StartsWith("Managed"))
                {
                    if(lNewDictionary.ContainsKey(lTemp[t].name) == false)
                    {
                        lNewDictionary.Add(lTemp[t].name, lTemp[t]);
                    }
                    else
                    {
                        if(lTemp[t].gameObject != lNewDictionary[lTemp[t].name].gameObject)
                        {
                            Debug.LogError(string.Format("({0})Duplicate Name = {1}\nOriginal = {2}", 
                                lTemp.GetType().ToString(), Generic.GameObjectPath(lTemp[t].gameObject), Generic.GameObjectPath(lNewDictionary[lTemp[t].name].gameObject)));
                        }
                    }
                }
            }
        }
        
        return lNewDictionary;
    }
    
#region Panel Control
    
    public bool IsPanelActive(string name)
    {
        return m_ActivePanelList.Contains(name);
    }
    
    public UIPanel[] GetAllPanels()
    {
        List<UIPanel> lAllPanels = new List<UIPanel>();
        lAllPanels.AddRange(m_PanelList.Values);
        return lAllPanels.ToArray();
    }
    
    public virtual UIPanel GetPanel(string lName)
    {
        if(m_PanelList.ContainsKey(lName))
            return m_PanelList[lName];
        return null;
    }
    
    /// <summary>
    /// Activation happens before the events fire. Showing raises OnPanelEnabled only when the panel
    /// was not already listed as active, while hiding raises OnPanelDisabled every time. For an
    /// unknown name it does nothing and returns null.
    /// </summary>
    public virtual UIPanel DisplayPanel(string lName, bool lShow = true)
    {
        UIPanel lPanel = GetPanel(lName);
        if(lPanel != null)
        {
            MoonBug.Log(string.Format("[UI]DisplayPanel {0} = {1}", lName, lShow), false);
            lPanel.gameObject.SetActive(lShow);
            if(lShow)
            {
                if(m_ActivePanelList.Contains(lName) == false)
                {
                    if(OnPanelEnabled != null)
                        OnPanelEnabled(lPanel);
                    m_ActivePanelList.Add(lName);
                }
            }
            else
            {
                if(OnPanelDisabled != null)
                    OnPanelDisabled(lPanel);
                m_ActivePanelList.Remove(lName);
            }
        }
        return lPanel;
    }
    
    /// <summary>
    /// Returns the live list, so changes made by the caller alter what IsPanelActive and
    /// DisableAllPanels see.
    /// </summary>
    public List<string> GetActivePanels()
    {
        return m_ActivePanelList;
    }
    
    public void DisableAllPanels()
    {
        // Names enter the list only for registered panels, so each hide removes index 0 and the
        // loop ends after one pass per active panel.
        while(m_ActivePanelList.Count > 0)
        {
            DisplayPanel(m_ActivePanelList[0], false);
        }
    }
    
#endregion 

#region Retrieve Managed UI
    
    public virtual UISprite GetSprite(string lName)
    {
        if(m_SpriteList.ContainsKey(lName))
            return m_SpriteList[lName];
        return null;
    }
    
    public virtual UITexture GetTexture(string lName)
    {
        if(m_TextureList.ContainsKey(lName))
            return m_TextureList[lName];
        return null;
    }
    
    public virtual UILabel GetLabel(string lName)
    {
        if(m_LabelList.ContainsKey(lName))
            return m_LabelList[lName];
        return null;
    }
    
    public virtual UIButton GetButton(string lName)
    {
        if(m_ButtonList.ContainsKey(lName))
            return m_ButtonList[lName];
        return null;
    }
    
#endregion

    /// <summary>
    /// Hides the panel containing whichever NGUI tweener, button or event trigger is currently
    /// raising an event. It calls SetActive directly, so the active list and OnPanelDisabled are
    /// not updated.
    /// </summary>
    public void DisablePanelCallback()
    {
        if(UITweener.current != null)
            UITweener.current.GetComponentInParent<UIPanel>().gameObject.SetActive(false);
        if(UIButton.current != null)
            UIButton.current.GetComponentInParent<UIPanel>().gameObject.SetActive(false);
        if(UIEventTrigger.current != null)
            UIEventTrigger.current.GetComponentInParent<UIPanel>().gameObject.SetActive(false);
    }
    
    /// <summary>
    /// On equal depth the first panel found is kept; null comes back when no eligible panel is
    /// active.
    /// </summary>
    public UIPanel GetTopPanel()
    {
        int lDepth = int.MinValue;
        UIPanel lTopPanel = null;
        foreach(var p in m_PanelList)
        {
            if(p.Value.gameObject.activeInHierarchy == true)
            {
                if(p.Value.depth > lDepth)
                {
                    // Overlay-style panels and any panel whose name starts with Window0 are never
                    // reported as the top panel.
                    if(p.Value.name != "Fade" && p.Value.name != "PurchaseTutorial" && 
                        p.Value.name != "ToastMessage" && p.Value.name != "TapInstruction" && p.Value.name.StartsWith("Window0")==false)
                    {
                        lTopPanel = p.Value;
                        lDepth = p.Value.depth;
                    }
                }
            }
        }
        return lTopPanel;
    }
    
    /// <summary>
    /// Deactivates and detaches the object before Destroy. Unity defers the actual destruction to
    /// the end of the frame, and until then the object would still be active and counted among its
    /// old parent's children.
    /// </summary>
    public void DestroyItemNGUI(GameObject lGo)
    {
        lGo.SetActive(false);
        lGo.GetComponent<Transform>().parent = null;
        GameObject.Destroy(lGo);
    }
    
    /// <summary>
    /// Does the same as the GameObject overload, starting from a Transform.
    /// </summary>
    public void DestroyItemNGUI(Transform lTransfrom)
    {
        GameObject lGo = lTransfrom.gameObject;
        lGo.SetActive(false);
        lTransfrom.parent = null;
        GameObject.Destroy(lGo);
    }
}
