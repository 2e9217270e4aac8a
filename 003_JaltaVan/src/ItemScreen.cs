/*
 * Shows a 3D preview of a character or a cart on an item screen, and adds a generic singleton
 * accessor. When the screen shows, m_ItemName picks the model. The model is parented to the
 * cutscene camera, put on layer 19 at a tiny scale, grown by the come-in curve in Update, and
 * destroyed by HideMenu. UISingletonItemScreen caches the first instance found under "UI Root", or
 * the first one to wake.
 */
using UnityEngine;

public class UISingletonItemScreen<T> : ItemScreen where T : class
{
    private static T m_Instance;
    protected GameObject m_GameObject;
    protected Transform m_Transform;

    public static T Instance
    {
        get
        {
            // The lookup is lazy and includes inactive objects; it returns null when there is no
            // "UI Root", and indexing the empty array throws when the root has no T beneath it.
            if (m_Instance == null)
            {
                GameObject rootUI = GameObject.Find("UI Root");
                
                if (rootUI != null)
                {
                    T[] instances = rootUI.GetComponentsInChildren<T>(true);
                    m_Instance = instances[0];
                }
            }
            
            return m_Instance;
        }
    }

    public override void Awake()
    {
        base.Awake();

        // A second instance only logs and returns, so it never sets m_Transform or m_GameObject.
        if ((m_Instance as Object) != null && (this as T) != m_Instance)
        {
            Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", GetType().Name));
            return;
        }

        m_Instance = this as T;

        m_Transform = transform;
        m_GameObject = gameObject;

        // Only root objects are kept across scene loads; a parented screen lives and dies with its
        // scene.
        if (m_Transform.parent == null)
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }
}

public abstract class ItemScreen : UIScreen
{
    [Header("-= Global =-")]
    [SerializeField]
    private AnimationCurve m_ComeInCurve;

    [Header("-= Character =-")]
    [SerializeField]
    private Vector2 m_CharacterPosition = Vector2.zero;
    [SerializeField]
    private float m_CharacterHeight = -0.8f;
    [SerializeField]
    private float m_CharacterScale = 2.8f;
    [SerializeField]
    private float m_CharacterRotation = 150.0f;

    [Header("-= Trolley =-")]
    [SerializeField] 
    private Vector2 m_TrolleyPosition = Vector2.zero;
    [SerializeField]
    private float m_TrolleyHeight = -0.8f;
    [SerializeField]
    private float m_TrolleyScale = 2.8f;
    [SerializeField]
    private float m_TrolleyRotation = 150.0f;

    [SerializeField]
    protected float m_ComeInTime = 1.0f;
    [SerializeField]
    private int m_CameraDepth = 15;

    protected CharacterHandlerHugo m_UICharacter;
    protected TrolleyBase m_UITrolley;
    protected float m_Time = 0.0f;
    protected string m_ItemName = string.Empty;

    public override void ShowMenu()
    {
        // Restarting the timer replays the grow-in on every show.
        m_Time = 0.0f;

        base.ShowMenu();
    }
    public override void ShowMenu_InvokeNextFrame()
    {
        //For trolley items, I've called convention e.g gold_cart -> gold + cart is reserved for IAP, Kit selectables and trolleys
        if (m_ItemName.EndsWith("_cart"))
        {            
            GameObject gameObject = new GameObject();
            m_UITrolley = gameObject.AddComponent<TrolleyBase>();
            m_UITrolley.ChangeTrolley(m_ItemName);
            m_UITrolley.enabled = true;

            Generic.ForceLayer(m_UITrolley.gameObject, 19);
            // Parenting to the cutscene camera makes the local values below camera-relative; the
            // camera depth is set to m_CameraDepth.
            Generic.ObjectAttach(m_UITrolley.transform, CutsceneManager.Instance.CutsceneCamera.transform);
            CharacterManager.Instance.SetupDisplayWindow(m_TrolleyPosition, m_UITrolley.transform);
            CutsceneManager.Instance.CutsceneCamera.depth = m_CameraDepth;

            // The z offset comes from m_TrolleyScale; the scale starts at 0.01 until Update
            // applies the curve.
            m_UITrolley.transform.localPosition = new Vector3(0.0f,  m_TrolleyHeight, m_TrolleyScale);
            m_UITrolley.transform.localRotation = Quaternion.Euler(0.0f, m_TrolleyRotation, 0.0f);
            m_UITrolley.transform.localScale = Vector3.one * 0.01f;
        }
        else
        {
            m_UICharacter = CharacterManager.Instance.InitUICharacter(m_ItemName);
            Generic.ForceLayer(m_UICharacter.gameObject, 19);
            Generic.ObjectAttach(m_UICharacter.transform, CutsceneManager.Instance.CutsceneCamera.transform);
            CharacterManager.Instance.SetupDisplayWindow(m_CharacterPosition, m_UICharacter.transform);
            CutsceneManager.Instance.CutsceneCamera.depth = m_CameraDepth;

            m_UICharacter.transform.localPosition = new Vector3(0.0f,  m_CharacterHeight, m_CharacterScale);
            m_UICharacter.transform.localRotation = Quaternion.Euler(0.0f, m_CharacterRotation, 0.0f);
            m_UICharacter.transform.localScale = Vector3.one * 0.01f;

            m_UICharacter.m_AnimationManager.PlayAnimation("FrontEnd_Idle");  
        }
    }

    public override void HideMenu()
    {
        // Both models are destroyed on hide, so each show builds a new one.
        CharacterManager.Instance.StopDisplayWindow();

        if (m_UICharacter != null)
        {
            Destroy(m_UICharacter.gameObject);
        }

        if (m_UITrolley != null)
        {
            Destroy(m_UITrolley.gameObject);
        }

        base.HideMenu();
    }

    public void Update()
    {
        if (IsScreenActive == true)
        {
            // Each frame adds delta time and sets a uniform scale from the curve; with
            // m_ComeInTime 1, growth stops on the first frame past one second and keeps that
            // frame's scale. Both branches advance the same m_Time.
            if (m_UICharacter != null && m_Time < m_ComeInTime)
            {
                m_Time += Time.deltaTime;
                m_UICharacter.transform.localScale = Vector3.one * m_ComeInCurve.Evaluate(m_Time);
            }

            if (m_UITrolley != null && m_Time < m_ComeInTime)
            {
                m_Time += Time.deltaTime;
                m_UITrolley.transform.localScale = Vector3.one * m_ComeInCurve.Evaluate(m_Time);
            }
        }
    }
}
