#define USE_SPLASH_TEXTURE_MANAGER

using UnityEngine;

public class LoadingScreenBase<T> : UISingletonScreen<T> where T : UIScreen
{
	#region Serialized Vars

	[SerializeField,HeaderAttribute("-Setup-")]
	private ClippedProgressBar	progressBar;

	[SerializeField]
	protected UILabel			m_HintLabel;

	#endregion

	protected float			m_LastLoadProgress;
	protected float 		m_CurrentLoadProgress;

	[SerializeField]
	protected UITexture		m_SplashTexture;

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		
		if(m_HintLabel != null)
		{
			m_HintLabel.text = SingletonMonoBehaviour<HintManager>.Instance.GetHint();
		}
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		
#if USE_SPLASH_TEXTURE_MANAGER
	
		m_SplashTexture.mainTexture = SplashTextureManager.Instance.RequestTexture();

#endif

	}
	
	public virtual void Update()
	{
		if(IsScreenActive)
		{
			progressBar.SetValue(m_CurrentLoadProgress,0.0f);
		}
	}
	
	public override void HideMenu()
	{
#if USE_SPLASH_TEXTURE_MANAGER

		SplashTextureManager.Instance.ReturnTexture(m_SplashTexture.mainTexture);

#endif
	
		base.HideMenu();
		
		m_SplashTexture.mainTexture = null;
	}
	
	public void ResetLoadingProgress()
	{
		m_LastLoadProgress = 0.0f;
		m_CurrentLoadProgress = 0.0f;
		progressBar.SetValue(0.0f,0.0f);
		progressBar.ForceAnimationEnd();
	}

	public void SetLoadingProgress(float value)
	{
		m_LastLoadProgress = value;
		
		m_CurrentLoadProgress = Mathf.Max(value,progressBar.value);

	}

	protected override string m_ScreenName { get { return this.name; } }
}
