/*
 * Plays named cutscene sequences from an inspector list on a dedicated cutscene camera, then
 * restores that camera and the shared cutscene objects afterwards. At most one cutscene is
 * current. PlayCutscene looks it up by name, stops the previous one, optionally turns on the
 * camera and starts the sequencer. StopCutscene and ResetCutscene undo each of those steps. A
 * custom off-centre projection matrix is rebuilt whenever the centre offset is set and is
 * reapplied to the camera every LateUpdate.
 */
using UnityEngine;

public class CutsceneManager : SingletonMonoBehaviour<CutsceneManager>
{
	public	Transform				m_CutsceneObjects;
	public	GameObject				m_CutsceneCameraGameObject;							// the camera wrapper
	
	[System.Serializable]
	public class CutsceneItem
	{
		public JaltaVan.USSequencer m_Cutscene;
		public string				m_Name = string.Empty;
	}
	
	public							CutsceneItem[]				m_CutsceneList;
	public							GameObject					m_CutsceneSequences;
	
	public							Camera						m_CutsceneCamera;					// the camera we should use (the one inside the camera wrapper)
	public							Transform					m_CameraPivot;

	/// <summary>
	/// The entry being played, or null when nothing is current; Pause, Resume, SetCutsceneTime and
	/// RestartCutscene do nothing while it is null.
	/// </summary>
	private							CutsceneItem				m_CurrentCutscene;

	[SerializeField]	// always keep this exposed, if we lose reference it is a huge problem.
	private							Vector2						m_CenterFlocalPosition = Vector2.zero;

	/// <summary>
	/// Built by PerspectiveOffCenter and pushed to the camera each LateUpdate; it only changes when
	/// CameraCenterFlocalPosition is set, so field of view or clip plane changes reach it only
	/// through that setter.
	/// </summary>
	private	Matrix4x4 m_PrjectionMatrix;
	/********************************************************************************/
	public bool IsPlaying
	{
		get 
		{
			if(m_CurrentCutscene != null)
			{
				return m_CurrentCutscene.m_Cutscene.IsPlaying;
			}
			
			return false;
		}
	}

	/********************************************************************************/
	public string CurrentCutscene
	{
		get 
		{
			if(m_CurrentCutscene == null)
			{
				return string.Empty;
			}
			
			return m_CurrentCutscene.m_Name;
		}
	}

	/********************************************************************************/
	public Camera CutsceneCamera
	{
		get { return m_CutsceneCamera; }
	}

	/********************************************************************************/
	public bool CutsceneCameraGameObject
	{
		get { return m_CutsceneCameraGameObject.activeInHierarchy; }
		set { m_CutsceneCameraGameObject.SetActive(value); }
	}

	/********************************************************************************/
	public Vector2 CameraCenterFlocalPosition
	{
		get { return m_CenterFlocalPosition; }
		set	{ m_CenterFlocalPosition = value; UpdateCameraProjection();}
	}

	/********************************************************************************/
	public Transform CameraPivot
	{
		get { return m_CameraPivot; }
		set	{ m_CameraPivot = value; }
	}

	/********************************************************************************/
	public void Start()
	{
		// Must come before StopCutscene, because ResetCutscene writes through m_CutsceneCamera;
		// that reset also computes the first projection matrix before LateUpdate uses it.
		m_CutsceneCamera = m_CutsceneCameraGameObject.GetComponent<Camera>();		// Cache CutsceneCamera

		// stop any playing cutscenes
		StopCutscene();
		
		// Every listed sequence starts inactive; PlayCutscene activates only the one it plays.
		for(int i = 0; i < m_CutsceneList.Length; ++i)
		{
			m_CutsceneList[i].m_Cutscene.gameObject.SetActive(false);			
		}
	}

	/********************************************************************************/
	private void LateUpdate()
	{
		// Runs after all Update calls, so the stored matrix is the one the camera renders with
		// this frame.
		m_CutsceneCamera.projectionMatrix = m_PrjectionMatrix;
	}

	/********************************************************************************/
	public void PlayCutscene(string lName, bool lCamera, bool lForceUpdateNow = false)
	{
		// find the cutscene to play
		CutsceneItem lCutscene = FindCutecene(lName);

		if(lCutscene != null)
		{
			// if we're already playing a cutscene, stop it and play the new one
			if(m_CurrentCutscene != null)
			{
				// Stopping comes before the camera setup because StopCutscene ends in
				// ResetCutscene, which deactivates the camera object and sets Depth clearing; run
				// afterwards it would undo the lines below.
				StopCutscene();
			}
			

		    if(lCamera){
                // Without lCamera the camera keeps whatever state the last reset left it in.
                m_CutsceneCamera.depth = -2;                                                                        
                CutsceneCameraGameObject = true;                                                                    
                m_CutsceneCamera.clearFlags = CameraClearFlags.SolidColor;                                            //Clear to the background colour
            }
	 
			// cache currently playing cutscene
			m_CurrentCutscene = lCutscene;

			m_CurrentCutscene.m_Cutscene.gameObject.SetActive(true);
			// start playing cutscene
			m_CurrentCutscene.m_Cutscene.Stop();
			m_CurrentCutscene.m_Cutscene.Play();
			// force post-play update if required. this allows trans camera to be correctly blended in.
			if(lForceUpdateNow)
			{
				m_CurrentCutscene.m_Cutscene.UpdateSequencer(0.0f);
			}
		}
		else
		{
			// An unknown name leaves any current cutscene playing untouched.
			Debug.LogError(string.Format("Cut-Scene {0} not found!",lName));
		}
	}

	/********************************************************************************/
	public void StopCutscene()
	{
		if(m_CurrentCutscene != null)
		{
			// stop cutscene and devalidate
			m_CurrentCutscene.m_Cutscene.Stop();
			m_CurrentCutscene.m_Cutscene.gameObject.SetActive(false);
			m_CurrentCutscene = null;
		}
		
		if(m_CutsceneObjects != null)
		{
			Generic.HideChildren(m_CutsceneObjects,false);

			// Returns the shared object root to its parent's origin, undoing any world position
			// set by SetObjectsPosition.
			m_CutsceneObjects.localPosition = Vector3.zero;
			m_CutsceneObjects.localRotation = Quaternion.identity;
		}

		ResetCutscene();
	}
	
	/********************************************************************************/
	public void ResetCutscene()
	{
		if(m_CameraPivot != null)
		{
			m_CameraPivot.localPosition = Vector3.zero;
			m_CameraPivot.localRotation = Quaternion.identity;
		}
		
		// reset camera wrapper position
		m_CutsceneCameraGameObject.transform.localRotation = Quaternion.identity;
		m_CutsceneCameraGameObject.transform.localPosition = Vector3.zero;

		// reset flags
		
		m_CutsceneCamera.clearFlags = CameraClearFlags.Depth;
		m_CutsceneCamera.targetTexture = null;
		m_CutsceneCamera.fieldOfView = 35;		//Default FOV
		m_CutsceneCamera.depth = -2;
		CutsceneCameraGameObject = false;
		
		// Goes through the property so the projection is rebuilt as a centred frustum using the
		// reset field of view.
		CameraCenterFlocalPosition = Vector2.zero;

	}
	
	/********************************************************************************/
	public void SetObjectsPosition(Vector3 lPos)
	{
		// Sets the world position, not the local one; StopCutscene later zeroes the local
		// position.
		m_CutsceneObjects.position = lPos;
	}

	/********************************************************************************/
	public void PauseCutscene()
	{
		if(m_CurrentCutscene != null)
		{
			m_CurrentCutscene.m_Cutscene.Pause();
		}
	}
	
	/********************************************************************************/
	public void ResumeCutscene()
	{
		if(m_CurrentCutscene != null)
		{
			// Resuming uses the same sequencer Play call that PlayCutscene starts with.
			m_CurrentCutscene.m_Cutscene.Play();
		}
	}
	
	/********************************************************************************/
	private CutsceneItem FindCutecene(string lName)
	{
		for(int i = 0 ; i < m_CutsceneList.Length; ++i)
		{
			// Linear scan: with duplicate names the first entry wins, and no match returns null.
			if(m_CutsceneList[i].m_Name == lName)
			{
				return m_CutsceneList[i];
			}
		}
		
		return null;
	}
	
	/********************************************************************************/
	public void SetCutsceneTime(float lTime)
	{
		if(m_CurrentCutscene != null)
		{
			m_CurrentCutscene.m_Cutscene.RunningTime = lTime;
		}
	}
	
	/********************************************************************************/
	public void RestartCutscene()
	{
		if(m_CurrentCutscene != null)
		{
			m_CurrentCutscene.m_Cutscene.RunningTime = 0f;
		}
	}	
	
	/********************************************************************************/
	public void FollowCameraCallback(float lTime)
	{	
		// Hands the view to the camera controller's "Follow" mode, passing lTime through
		// unchanged.
		SingletonMonoBehaviour<CameraController>.Instance.BeginUse("Follow",lTime);
	}

	/********************************************************************************/
	private void UpdateCameraProjection()
	{
		// Half-height of the near plane. With the default 35 degree field of view and, say, a 0.3
		// near plane: 0.3 * tan(17.5°) ≈ 0.0946, so bottom = -0.0946 and, at a 16:9 aspect, left
		// and right are about ∓0.168.
		var lFrustumHeight = m_CutsceneCamera.nearClipPlane*Mathf.Tan(m_CutsceneCamera.fieldOfView*0.5f*Mathf.Deg2Rad);
		var lBottom = -lFrustumHeight;
		var lLeft = lBottom*m_CutsceneCamera.aspect;
		var lRight = lFrustumHeight*m_CutsceneCamera.aspect;

		// the multipliers were determined using the in engine debug gui by comparing the offset required to center
		// the output image when the camera is looking straight ahead with no cutscene playing.

		var lLeftOffset = (0.218f/1000.0f)*m_CenterFlocalPosition.x;
		// The horizontal shift is a fixed 0.000218 per unit of centre x, while the vertical shift
		// scales with frustum height: for the example above, (0.0946 + 0.0946) / 800 ≈ 0.000237
		// per unit of y. A centre of (100, 100) moves both side edges by -0.0218 and top and
		// bottom by about -0.0237; a zero centre leaves the frustum symmetric.
		var lBottomOffset = ((lFrustumHeight-lBottom)/800.0f)*m_CenterFlocalPosition.y;

		PerspectiveOffCenter(lLeft-lLeftOffset,lRight-lLeftOffset,lBottom-lBottomOffset,lFrustumHeight-lBottomOffset,m_CutsceneCamera.nearClipPlane,m_CutsceneCamera.farClipPlane);
	}

	/********************************************************************************/
	private void PerspectiveOffCenter(float lLeft, float lRight, float lBottom, float lTop, float lNear, float lFar)
	{
		// Starting from identity leaves every off-diagonal entry not set below at zero. The rest
		// is an OpenGL-style off-centre perspective with [row, column] indexing, where [0,2] and
		// [1,2] carry the centre shift and are zero when symmetric. With the example width 0.336
		// and near 0.3, [0,0] = 0.6 / 0.336 ≈ 1.78.
		m_PrjectionMatrix = Matrix4x4.identity;
		
		m_PrjectionMatrix[0,0] = 2.0F * lNear / (lRight - lLeft);
		m_PrjectionMatrix[1,1] = 2.0F * lNear / (lTop - lBottom);
		m_PrjectionMatrix[0,2] = (lRight + lLeft) / (lRight - lLeft);
		m_PrjectionMatrix[1,2] = (lTop + lBottom) / (lTop - lBottom);
		m_PrjectionMatrix[2,2] = -(lFar + lNear) / (lFar - lNear);
		m_PrjectionMatrix[2,3] = -(2.0F * lFar * lNear) / (lFar - lNear);
		m_PrjectionMatrix[3,2] = -1.0F;
		m_PrjectionMatrix[3,3] = 0.0F;
	}


}
