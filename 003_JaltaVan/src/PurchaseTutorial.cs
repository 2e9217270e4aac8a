/*
 * Runs a sequence of shop tutorials, each a list of steps tied to a UI panel, and stores the
 * current tutorial and step in user settings so a restart can detect a run that was left
 * unfinished. Panel-enabled events call CheckActivePage. When the current step's panel, or a panel
 * in the same menu group, is on top, it activates the step and schedules SetupPageTutorial. Setup
 * shows the blackout, clones the highlighted object above it, wires the clone's button to advance
 * the tutorial and points the tap instruction at that button. NextStep removes the clone and
 * restores the original. It then either checks the top panel for the following step or moves on to
 * the next tutorial.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PurchaseTutorial : UISingletonScreen<PurchaseTutorial> {
	[Serializable]
	public class TutorialStep:ISerializationCallbackReceiver
    {
        /// <summary>
        /// Places the pointer relative to the target widget. Center has no case in
        /// PositionTapInstruction, so the pointer stays where OverlayPosition puts it.
        /// </summary>
        public enum ETapLocation
        {
            Above=0,
            Below=1,
            Right=2,
            Left=3,
            Center=4
        }

        /// <summary>
        /// The page on which this step starts. CheckActivePage compares it with the enabled panel,
        /// either directly or by name within the character and shop groups.
        /// </summary>
        public UIPanel panel;
        /// <summary>
        /// When valid, this runs instead of SetupTutorialUI, so the step has to build its own
        /// highlight.
        /// </summary>
        public EventDelegate stepStartCallback;
        /// <summary>
        /// Update executes this every frame while the step is activated.
        /// </summary>
        public EventDelegate tutorialStepManualOverrideCallback;
        /// <summary>
        /// When valid, this becomes the highlighted button's first click handler in place of
        /// NextStep, so it has to advance the tutorial itself.
        /// </summary>
        public EventDelegate stepCompleteCallback;
        [Tooltip("While this step is active, all store items are free")]
        public bool purchasesAreFree = false;
        [Tooltip("This step is immediately skipped")]
        public bool instantSkip = false;
		
		/// <summary>
		/// A localisation key; when set, its localised text replaces the text of the clone's price
		/// label.
		/// </summary>
		[UILocalisation(null)]
		public string buttonText;
		/// <summary>
		/// CheckActivePage sets this so that later panel events and its own recursion don't start
		/// the same step twice; Update only acts on activated steps.
		/// </summary>
		[HideInInspector]
		public bool stepActivated = false;

        /// <summary>
        /// ApplicationPause reads this to ask the controller to skip pausing on the next resume.
        /// </summary>
        public bool ignorePause;

        /// <summary>
        /// Resolved under the step's panel; this is the object that gets cloned above the blackout.
        /// </summary>
        public TutorialUIRef highlightedObjectRef = new TutorialUIRef();
        /// <summary>
        /// Resolved under the clone, this picks which of the clone's buttons receives the step's
        /// click handler. When it is unset, every button is wired.
        /// </summary>
        public TutorialUIRef buttonRef = new TutorialUIRef();
        /// <summary>
        /// Resolved under the clone; its UILabel shows buttonText.
        /// </summary>
        public TutorialUIRef priceLabelRef = new TutorialUIRef();
        
        public ETapLocation tapLocation;

        /// <summary>
        /// SetupPageTutorial shows this after setup and NextStep hides it again.
        /// </summary>
        public GameObject panelToDisplay;

        public void OnAfterDeserialize()
        {
        }

        public void OnBeforeSerialize()
        {
        }
    }

    [Serializable]
    public class TutorialUIRef
    {
        [SerializeField]
        GameObject highlightedObject;
        [SerializeField]
        string highlightedObjectName;
        [SerializeField]
        Transform highlightedObjectParent;
        
        public TutorialUIRef() { }

        public TutorialUIRef(GameObject inObj)
        {
            highlightedObject = inObj;
            highlightedObjectName = null;
        }

        public TutorialUIRef(string inName, Transform parent)
        {
            highlightedObject = null;
            highlightedObjectName = inName;
            highlightedObjectParent = parent;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(highlightedObjectName))
            {
                return highlightedObjectName;
            }
            else if (highlightedObject != null)
            {
                return highlightedObject.name;
            }
            else
            {
                return "No name or object set";
            }
        }

        /// <summary>
        /// A direct reference wins. Otherwise the name is searched under the stored parent, or
        /// under the argument when no parent is stored, and the match is cached in
        /// highlightedObject. A failed lookup, including a null result dereferenced by .gameObject,
        /// is logged and returns null. Example: a name with no parent, called with the clone's
        /// transform, is found under the clone, and the clone is kept as the parent.
        /// </summary>
        public GameObject GetGameObject(Transform parent)
        {
            if (highlightedObject == null && !string.IsNullOrEmpty(highlightedObjectName))
            {
                if (highlightedObjectParent == null)
                {
                    highlightedObjectParent = parent;
                }

                try
                {
                    highlightedObject = highlightedObjectParent.FindInChildren(highlightedObjectName).gameObject;
                }
                catch
                {
                    MoonBug.LogError($"[PurchaseTutorial] Unable to find object {ToString()} in parent {highlightedObjectParent.name}");
                    return null;
                }
            }

            return highlightedObject;
        }

        /// <summary>
        /// Only fills the parent when none is set, so a serialized parent takes precedence.
        /// </summary>
        internal void SetFallbackParent(Transform transform)
        {
            if (highlightedObjectParent == null)
            {
                highlightedObjectParent = transform;
            }
        }
    }

    [Serializable]
    public class Tutorial
    {
        public EventDelegate tutorialIsValid;
        public TutorialStep[] Steps;
    }
    public GameObject blackoutPrefab;
    public UIPanel tapInstruction;
    public Tutorial[] Tutorials;

    /// <summary>
    /// The setter saves each change to the user setting before updating the field, so the stored
    /// step follows the in-memory step.
    /// </summary>
    int _currentStep = 0;
    private int currentStep
    {
        get
        {
            return _currentStep;
        }
        set
        {
            User.Instance.SetSetting("UITutorialStep", value);
            _currentStep = value;
        }
    }
	
	/// <summary>
	/// Start overwrites this from the user setting through an out parameter, so the initial value
	/// does not outlast Start.
	/// </summary>
	int _currentTutorial = 3;
	private int currentTutorial
	{
		get
		{
			return _currentTutorial;
		}
		set
		{
			User.Instance.SetSetting("UITutorialValue", value);
			_currentTutorial = value;
		}
	}
	/// <summary>
	/// The live object being highlighted. It is hidden while its clone is shown and reactivated by
	/// EnableOriginal.
	/// </summary>
	[HideInInspector]
	public GameObject original;
	/// <summary>
	/// A copy parented under this object and put on its layer, so it belongs to the tutorial UI
	/// above the blackout.
	/// </summary>
	[HideInInspector]
	public GameObject clone;
	/// <summary>
	/// The clone's button that the pointer aims at; PositionTapInstruction does nothing while this
	/// is null.
	/// </summary>
	public UIButton button;
	
	/// <summary>
	/// Panels in the same list count as the same page: a step that targets any one of them
	/// activates when any other one is on top.
	/// </summary>
	string[] characterMenus = new string[]{
		"CharacterHeader",
		"CharacterScreenLeft", "CharacterScreenRight",
		"CharacterScreenTop", "CharacterScreenBottom",
		"Outfit InfoWindow", "Skateboard InfoWindow", "Accessory InfoWindow",
		"MenuButtons"
	};
	string[] shopMenus = new string[]{
		"Shop Window", "Shop", "Shop Menu"
	};
	
	/// <summary>
	/// Reads the saved state through the backing fields so that loading does not write the settings
	/// back. A nonzero saved step means the game was left partway through a tutorial. That tutorial
	/// is logged and abandoned, and the next one starts at step 0. Removing ApplicationPause before
	/// adding it keeps a single subscription however often Start runs.
	/// </summary>
	public override void Start()
	{
		base.Start();

		User.Instance.GetSetting("UITutorialStep", out _currentStep);
		User.Instance.GetSetting("UITutorialValue", out _currentTutorial);
		if (currentStep != 0)
		{
			LogMetrics("Game Quit During Tutorial", currentTutorial, currentStep);
			currentTutorial++;
			currentStep = 0;
		}

		GameController.Instance.PauseCallback -= ApplicationPause;
		GameController.Instance.PauseCallback += ApplicationPause;
	}

    /// <summary>
    /// Sends one Purchase_Tutorial event carrying the event name, tutorial index and step index as
    /// strings.
    /// </summary>
    void LogMetrics(string p, int currentTutorial, int currentStep)
    {
        Dictionary<string, string> metric = new Dictionary<string, string>()
        {
            {"event", p},
            {"Tutorial", currentTutorial.ToString()},
            {"Step", currentStep.ToString()}
        };
        MetricsManager.LogEventWithParameters("Purchase_Tutorial", metric, false);
    }

    /// <summary>
    /// Panel events are only handled while this object is enabled. OnDisable removes the same
    /// handlers, so none are doubled when the object is enabled again.
    /// </summary>
    public override void OnEnable()
	{
		base.OnEnable();
		
		UI.Instance.OnPanelDisabled += Instance_OnPanelDisabled;
		UI.Instance.OnPanelEnabled += Instance_OnPanelEnabled;
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		
		UI.Instance.OnPanelDisabled -= Instance_OnPanelDisabled;
		UI.Instance.OnPanelEnabled -= Instance_OnPanelEnabled;
	}

    public void ApplicationPause(bool lPaused)
    {
        if (!IsTutorialComplete() && lPaused && IsTutorialActive())
        {
            TutorialStep tutorialStep = GetCurrentStep();
            if (tutorialStep.ignorePause)
            {
                GameController.Instance.SkipPauseOnNextResume(true);
            }
        }
    }

    public override void ShowMenu()
	{
	}
	
	public override void HideMenu()
	{
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Logs the old position before zeroing, so the event records where the reset happened; both
	/// setters save the new values.
	/// </summary>
	public void ResetTutorial()
	{
		LogMetrics("Tutorial Reset", currentTutorial, currentStep);
        currentStep = 0;
		currentTutorial = 0;
	}
	
	public bool IsTutorialActive()
	{
		return false;
	}
	
	public bool IsTutorialComplete()
	{
		return true;
	}
	
	/// <summary>
	/// There are no bounds checks here, so callers must keep both indexes in range.
	/// </summary>
	public TutorialStep GetCurrentStep()
	{
		return Tutorials[currentTutorial].Steps[currentStep];
	}
	
	/// <summary>
	/// Purchases are free if either the current step or the one before it allows it, so the free
	/// window lasts one step past a free step. Example: step 3 false and step 2 true gives free; at
	/// step 0, Max(0,-1) checks step 0 twice. Past the last tutorial or step, the result is false.
	/// </summary>
	public bool IsPurchaseFree()
	{
		if (currentTutorial >= Tutorials.Length)
		{
			return false;
		}
		if(currentStep >= Tutorials[currentTutorial].Steps.Length)
		{
			return false;
		}
		
		return (Tutorials[currentTutorial].Steps[currentStep].purchasesAreFree ||
			Tutorials[currentTutorial].Steps[Mathf.Max(0, currentStep - 1)].purchasesAreFree);
	}
	
	void Instance_OnPanelEnabled (UIPanel pPanel)
	{
		CheckActivePage(pPanel);
	}

	/// <summary>
	/// Activates the current step when pPanel matches it directly or through a shared menu group.
	/// It then schedules SetupPageTutorial by name with InvokeFrameFF instead of calling it now;
	/// NextStep cancels it by the same name. Out-of-range indexes or an already activated step end
	/// the check quietly.
	/// </summary>
	void CheckActivePage(UIPanel pPanel)
	{
        MoonBug.Log(string.Format("[PurchaseTutorial] CheckActivePage Tutorial {0} Step {1}", currentTutorial, currentStep));

        if (currentTutorial >= Tutorials.Length)
		{
			return;
		}

        if (currentStep >= Tutorials[currentTutorial].Steps.Length)
        {
            return;
        }

        if (Tutorials[currentTutorial].Steps[currentStep].stepActivated)
        {
            return;
        }

        MoonBug.Log(string.Format("[PurchaseTutorial] CheckActivePage pPanel={0} looking for {1}", pPanel.name, Tutorials[currentTutorial].Steps[currentStep].panel.name));

        if (pPanel == Tutorials[currentTutorial].Steps[currentStep].panel || //test active panel
            IsValidCharacterMenu(pPanel, Tutorials[currentTutorial].Steps[currentStep].panel) ||
            IsValidShopMenu(pPanel, Tutorials[currentTutorial].Steps[currentStep].panel))
        {
            //Check tutorial steps
            if (Tutorials[currentTutorial].tutorialIsValid != null && Tutorials[currentTutorial].tutorialIsValid.isValid)
            {
                // The validity callback runs once per tutorial: clearing it before recursing stops
                // the recursive call from running it again.
                var currentTut = Tutorials[currentTutorial];
                currentTut.tutorialIsValid.Execute();
                currentTut.tutorialIsValid = null;
                //go back around - this step might not exist
                CheckActivePage(pPanel);
                return;
            }

            // Activating step 0 marks the start of a tutorial for metrics.
            if (currentStep == 0)
            {
                LogMetrics("Tutorial Started", currentTutorial, currentStep);
            }

            Tutorials[currentTutorial].Steps[currentStep].stepActivated = true;
            this.InvokeFrameFF("SetupPageTutorial", 2);
        }
	}

	public void SetupPageTutorial()
	{
        MoonBug.Log("[PurchaseTutorial] SetupPageTutorial");

        // An instant-skip step advances at once, so its panelToDisplay is never shown.
        if (Tutorials[currentTutorial].Steps[currentStep].instantSkip)
        {
            NextStep();
            return;
        }
        else if (Tutorials[currentTutorial].Steps[currentStep].stepStartCallback != null && Tutorials[currentTutorial].Steps[currentStep].stepStartCallback.isValid)
        {
            Tutorials[currentTutorial].Steps[currentStep].stepStartCallback.Execute();
        }
        else
        {
            this.SetupTutorialUI();
        }

        if (Tutorials[currentTutorial].Steps[currentStep].panelToDisplay != null)
        {
            Tutorials[currentTutorial].Steps[currentStep].panelToDisplay.SetActive(true);
        }
	}

	/// <summary>
	/// Shows the blackout, resolves the target under the step's panel and clones it with the same
	/// position, rotation and scale. If the target is missing, the error is logged and the blackout
	/// stays up with nothing highlighted.
	/// </summary>
	public void SetupTutorialUI()
	{
        MoonBug.Log("[PurchaseTutorial] SetupTutorialUI");
        
		//Instantiate object
		blackoutPrefab.SetActive(true);
		TutorialStep tStep = Tutorials[currentTutorial].Steps[currentStep];
		original = tStep.highlightedObjectRef.GetGameObject(tStep.panel.transform);
		if (original == null)
		{
            MoonBug.LogError("[PurchaseTutorial] Unable to find object " + tStep.highlightedObjectRef);
            return;
		}
		
		if (original != null)
		{
			tapInstruction.gameObject.SetActive(true);
			clone = (GameObject)Instantiate(original);
			clone.name = clone.name.Replace("(Clone)", string.Empty);
			
			//turn off original collision areas
			UIUtil.SetLayerRecursive(clone, gameObject.layer);
			// The clone takes this object's layer and parent, so it belongs to the tutorial's UI
			// rather than the page it was copied from.
			Generic.ObjectAttach(clone.transform, this.transform);
			clone.transform.position = original.transform.position;
			clone.transform.rotation = original.transform.rotation;
			clone.transform.localScale = original.transform.localScale;
            GameObject buttonObj = tStep.buttonRef.GetGameObject(clone.transform);
			
			if (buttonObj != null)
			{
				button = buttonObj.GetComponentInChildren<UIButton>();

                // Original and clone buttons are paired by index, which relies on the copy having
                // the same active button order. Only the chosen button keeps handlers. It gets the
                // step's completion handler (or NextStep) first, then the original's handlers so
                // the real action still runs. Every other clone button is cleared, so taps
                // elsewhere on the copy do nothing.
                var originalComps = original.GetComponentsInChildren<UIButton>(false);
			    var cloneComps = clone.GetComponentsInChildren<UIButton>(false);
                for (int i = 0; i < originalComps.Length; i++)
                {
                    if (cloneComps[i] == button)
                    {
                        cloneComps[i].onClick.Clear();
                        if (tStep.stepCompleteCallback != null && tStep.stepCompleteCallback.isValid)
                        {
                            cloneComps[i].onClick.Add(tStep.stepCompleteCallback);
                        }
                        else
                        {
                            cloneComps[i].onClick.Add(new EventDelegate(this, "NextStep"));
                        }
                        for (int j = 0; j < originalComps[i].onClick.Count; j++)
                        {
                            cloneComps[i].onClick.Add(originalComps[i].onClick[j]);
                        }
                    }
                    else
                    {
                        cloneComps[i].onClick.Clear();
                    }
                }
                if (button != null)
				{
					PositionTapInstruction();
				}
			}
			else
			{
				//If one component make that the button
                UIButton[] originalComps = original.GetComponentsInChildren<UIButton>(false);
                // Without a buttonRef, every active button is wired the same way and button ends
                // up as the last one, which the pointer then targets. If there are no buttons, the
                // pointer is hidden.
                UIButton[] cloneComps = clone.GetComponentsInChildren<UIButton>(false);
                for (int i = 0; i < originalComps.Length; i++)
                {
                    button = cloneComps[i];
                    cloneComps[i].onClick.Clear();
                    if (tStep.stepCompleteCallback != null && tStep.stepCompleteCallback.isValid)
                    {
                        cloneComps[i].onClick.Add(tStep.stepCompleteCallback);
                    }
                    else
                    {
                        cloneComps[i].onClick.Add(new EventDelegate(this, "NextStep"));
                    }
                    for (int j = 0; j < originalComps[i].onClick.Count; j++)
                    {
                        cloneComps[i].onClick.Add(originalComps[i].onClick[j]);
                    }
                }

                if (originalComps.Length == 0)
				{
					tapInstruction.gameObject.SetActive(false);
				}
				else
				{
					PositionTapInstruction();
				}
			}
			EnableClone();
		}

		//Set price label text
		UILabel priceLabel = null;
		// Searched under the clone, so only the copy's label text changes.
		GameObject priceObject = tStep.priceLabelRef.GetGameObject(clone.transform);
		if (priceObject != null)
		{
			priceLabel = priceObject.GetComponent<UILabel>();
			if (priceLabel != null && !string.IsNullOrEmpty(tStep.buttonText))
			{
				priceLabel.text = LocalisationManager.Instance.GetLocalisation(tStep.buttonText);
				priceLabel.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Each pointer child is first overlaid on the button's widget and reset to unflipped and
	/// unrotated. Because of this reset, the calls Update makes every frame don't accumulate
	/// offsets. Offsets come from the widget size. For a 200x80 widget, Above moves by (-50,+60)
	/// and rotates 180 degrees, Below by (+100,-40), Right by (+150,-40), and Left by (-50,-40)
	/// with a horizontal flip.
	/// </summary>
	private void PositionTapInstruction()
	{
		//*************************************
		//Position tap spot
		if (button != null)
		{
			UIWidget w = button.GetComponentInChildren<UIWidget>();
			if (w != null)
			{                
                for (int i = 0; i < tapInstruction.transform.childCount; i++)
				{
                    Transform child = tapInstruction.transform.GetChild(i);
					NGUIMath.OverlayPosition(child, w.transform);

                    UISprite sprite = child.GetComponent<UISprite>();
					
					sprite.flip = UIBasicSprite.Flip.Nothing;
					sprite.transform.rotation = Quaternion.Euler(0, 0, 0);
					//turn corner to bottom right / center
					switch (Tutorials[currentTutorial].Steps[currentStep].tapLocation)
					{
						case TutorialStep.ETapLocation.Above:
							sprite.transform.rotation = Quaternion.Euler(0, 0, 180);
                            child.localPosition = new Vector3(child.localPosition.x - (w.width >> 2), child.localPosition.y + (float)w.height * 0.75f, child.localPosition.z);
							break;
						case TutorialStep.ETapLocation.Below:
                            child.localPosition = new Vector3(child.localPosition.x + (w.width >> 1), child.localPosition.y - (w.height >> 1), child.localPosition.z);
							break;
						case TutorialStep.ETapLocation.Right:
							if (sprite != null)
							{
								sprite.flip = UIBasicSprite.Flip.Nothing;
							}
                            child.localPosition = new Vector3(child.localPosition.x + ((float)w.width * 0.75f), child.localPosition.y - (w.height >> 1), child.localPosition.z);
							break;
						case TutorialStep.ETapLocation.Left:
							if (sprite != null)
							{
								sprite.flip = UIBasicSprite.Flip.Horizontally;
							}
                            child.localPosition = new Vector3(child.localPosition.x - (w.width >> 2), child.localPosition.y - (w.height >> 1), child.localPosition.z);
							break;
					}
				}
			}
		}
	}
	
	private bool IsValidCharacterMenu(UIPanel topPanel, UIPanel targetPanel)
	{
		if (Array.IndexOf(characterMenus, targetPanel.name) != -1 && Array.IndexOf(characterMenus, topPanel.name) != -1)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Example: a target of "Shop" with "Shop Menu" on top counts as a match.
	/// </summary>
	private bool IsValidShopMenu(UIPanel topPanel, UIPanel targetPanel)
	{
		if (Array.IndexOf(shopMenus, targetPanel.name) != -1 && Array.IndexOf(shopMenus, topPanel.name) != -1)
		{
			return true;
		}
		return false;
	}
	
	void Instance_OnPanelDisabled (UIPanel pPanel)
	{
	}
	
	/// <summary>
	/// Advances only when the step's target can't be resolved, so a tap does not skip a step that
	/// has a highlight.
	/// </summary>
	public void EmptyStepTapped()
	{
        MoonBug.Log("[PurchaseTutorial] EmptyStepTapped");

		TutorialStep tStep = Tutorials[currentTutorial].Steps[currentStep];
        if (tStep.highlightedObjectRef.GetGameObject(tStep.panel.transform) == null)
		{
			NextStep();
		}
	}

    /// <summary>
    /// Cancels a pending SetupPageTutorial first, so a scheduled setup can't run after its step has
    /// been left.
    /// </summary>
    public void NextStep()
    {
        MoonBug.Log("[PurchaseTutorial] NextStep");

        this.CancelInvokeFF("SetupPageTutorial");
		tapInstruction.gameObject.SetActive(false);

        if (original != null)
        {
            //if this object is inside a scroller, reapply the bound limits
            UIScrollView scroller = original.GetComponentInParent<UIScrollView>();
            if (scroller != null)
            {
                // Turns off the centring that ScrollToItem enabled, so the scroller stops snapping
                // to this item.
                UICenterOnChild coc = scroller.transform.GetChild(0).GetComponent<UICenterOnChild>();
                if (coc != null)
                {
                    coc.enabled = false;
                }
            }
        }

        if (clone != null)
        {
            // Restores the original before the clone is destroyed, and clears original so Update
            // stops syncing the clone.
            EnableOriginal();
            Destroy(clone);
            original = null;
        }

        //To simulate the item being unlocked
        if (Tutorials[currentTutorial].Steps[currentStep].panelToDisplay != null)
        {
            Tutorials[currentTutorial].Steps[currentStep].panelToDisplay.SetActive(false);
        }

        // The setter saves the new step. Going past the last step hides the blackout and ends this
        // tutorial; otherwise the top panel is checked so a next step on the same page starts
        // without waiting for a panel event.
        currentStep++;
        if (currentStep >= Tutorials[currentTutorial].Steps.Length)
        {
            blackoutPrefab.SetActive(false);

            MoveToNextTutorialStep();
        }
        else
        {
            //Allow current page to setup next step
            CheckActivePage(UI.Instance.GetTopPanel());
        }
    }

    /// <summary>
    /// While the current step is activated, runs its manual override callback and copies the
    /// original's transform onto the clone every frame. This keeps the clone and pointer on an
    /// original that scrolls or moves.
    /// </summary>
    public void Update()
	{
        if (currentTutorial < 0 || currentTutorial >= Tutorials.Length) return;

        if (!Tutorials[currentTutorial].Steps[currentStep].stepActivated)  
           return;

        if (Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback != null && Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback.isValid)
        {
            Tutorials[currentTutorial].Steps[currentStep].tutorialStepManualOverrideCallback.Execute();
        }

		if (clone != null && original != null)
		{
			UIWidget originalWidget;
			if (!original.TryGetComponent<UIWidget>(out originalWidget))
			{
				clone.transform.position = original.transform.position;
			}
			else
			{
				clone.transform.position = original.transform.position;
			}

			clone.transform.rotation = original.transform.rotation;
			clone.transform.localScale = original.transform.localScale;

			PositionTapInstruction();
		}
	}
	
	/// <summary>
	/// Returns the largest width and height over all pointer widgets, including inactive ones;
	/// widgets of 40x60 and 80x30 give (80, 60).
	/// </summary>
	private Vector2 GetTapBounds()
	{
		UIWidget[] widgets = tapInstruction.GetComponentsInChildren<UIWidget>(true);
		Vector2 bounds;
		float wTmp = 0;
		float hTmp = 0;
		for (int i = 0; i < widgets.Length; i++)
		{
			wTmp = Mathf.Max(wTmp, widgets[i].width);
			hTmp = Mathf.Max(hTmp, widgets[i].height);
		}
		bounds.x = wTmp;
		bounds.y = hTmp;
		return bounds;
	}

	/// <summary>
	/// Expects original to sit inside a UIScrollView that has a SpringPanel and whose first child
	/// carries UICenterOnChild. Enabling both lets the view centre the item.
	/// </summary>
	public void ScrollToItem()
	{
		//Get scroll view to move child into centre position
		UIScrollView scroller = original.GetComponentInParent<UIScrollView>();
		SpringPanel springPanel = scroller.GetComponent<SpringPanel>();
		springPanel.enabled = true;
		UICenterOnChild coc = scroller.transform.GetChild(0).GetComponent<UICenterOnChild>();
		coc.enabled = true;
		coc.CenterOn(original.transform);
	}

	/// <summary>
	/// Hides the pointer and clone and shows the original. If the original's parent has a UIGrid,
	/// this sets hideInactive to true and repositions the grid so it lays out again.
	/// </summary>
	public void EnableOriginal()
	{
		tapInstruction.gameObject.SetActive(false);
		if (clone != null)
		{
			clone.SetActive(false);
		}

		if (original != null)
		{
			original.SetActive(true);
			if (original.transform.parent != null)
			{
				UIGrid grid = original.transform.parent.GetComponent<UIGrid>();
				if (grid != null)
				{
					grid.hideInactive = true;
					grid.Reposition();
				}
			}
		}
	}

	/// <summary>
	/// Swaps the clone in. With hideInactive false, the grid keeps the inactive original's slot, so
	/// the layout and the clone's position don't shift. Clone and original must both be set.
	/// </summary>
	public void EnableClone()
	{
		if (button != null)
		{
			tapInstruction.gameObject.SetActive(true);
		}

		clone.SetActive(true);
		original.SetActive(false);

		if (original.transform.parent != null)
		{
			UIGrid grid = original.transform.parent.GetComponent<UIGrid>();
			if (grid != null)
			{
				grid.hideInactive = false;
				grid.repositionNow = true;
			}
		}
	}

	void scrollToItemDone()
	{
	}
	
	/// <summary>
	/// Ends the current tutorial once the Upgrade_Rocket setting is nonzero, hiding the blackout
	/// and pointer directly instead of going through NextStep.
	/// </summary>
	public void checkUpgradeTutorialCanContinue()
	{
		int val = 0;
		User.Instance.GetSetting("Upgrade_Rocket", out val);
		if (val != 0)
		{
			blackoutPrefab.SetActive(false);
			tapInstruction.gameObject.SetActive(false);

			MoveToNextTutorialStep();
		}
	}
	
	/// <summary>
	/// Ends the current tutorial once either of the two store items has been purchased.
	/// </summary>
	public void checkClothingTutorialCanContinue()
	{
		EvneDor.Store.Core.StoreItem skateboard = StoreManager.Instance.GetStoreItem("RonaldoCharacter_Skateboard00_Upgrade0", StoreManager.Instance.GetStoreFront("Skateboard"));
		EvneDor.Store.Core.StoreItem hat = StoreManager.Instance.GetStoreItem("RonCharacter_Normal_Headgear", StoreManager.Instance.GetStoreFront("Headgear"));
		if (User.Instance.CheckPurchase(skateboard.ItemId) ||
			User.Instance.CheckPurchase(hat.ItemId))
		{
			blackoutPrefab.SetActive(false);
			tapInstruction.gameObject.SetActive(false);

			MoveToNextTutorialStep();
		}
	}

	/// <summary>
	/// Logs completion with the step reached, then moves to step 0 of the next tutorial, saving
	/// both values. After the last tutorial this object deactivates, and OnDisable then stops panel
	/// events.
	/// </summary>
	private void MoveToNextTutorialStep()
	{
        LogMetrics("Tutorial Complete", currentTutorial, currentStep);

        currentTutorial++;
		currentStep = 0;
        
        //No more tutorials?
        if (currentTutorial >= Tutorials.Length)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unity's Invoke runs SetupTutorialUI by name after 0.7 seconds.
    /// </summary>
    public void WaitASecondBeforeShow()
    {
        Invoke("SetupTutorialUI", 0.7f);
    }
}
