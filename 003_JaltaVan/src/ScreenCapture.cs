/*
 * Renders a camera into a square texture off-screen. Each public method sets up its case (optional
 * blur, a temporary aspect with depth-only clearing, or a live UI panel), calls DoCapture, and
 * then undoes its changes. Blur always ends off.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class ScreenCapture : SingletonMonoBehaviour<ScreenCapture>
{
	public BlurOptimized m_BlurEffect;

	public Texture2D CaptureScreenshot(Camera lCamera, int lSize, Texture2D lTexture, bool lBlur)
	{
		m_BlurEffect.enabled = lBlur;
		lTexture = DoCapture(lCamera, lTexture, lSize, lSize);
		m_BlurEffect.enabled = false;
		return lTexture;
	}

	public Texture2D CaptureScreenshot(Camera lCamera, int lSize, float lAspect)
	{
		m_BlurEffect.enabled = false;
		// Aspect and clear flags are saved, and the projection is recomputed both before and
		// after, so the changed aspect applies only to this render.
		float aspect = lCamera.aspect;
		CameraClearFlags clearFlags = lCamera.clearFlags;
		lCamera.aspect = lAspect;
		lCamera.ResetProjectionMatrix();
		lCamera.clearFlags = CameraClearFlags.Depth;
		Texture2D result = DoCapture(lCamera, null, lSize, lSize);
		lCamera.aspect = aspect;
		lCamera.clearFlags = clearFlags;
		lCamera.ResetProjectionMatrix();
		return result;
	}

	public Texture2D CaptureScreenshotUI(Camera lCamera, UIPanel lPanel, int lSize, Texture2D lTexture)
	{
		lPanel.gameObject.SetActive(true);
		// Running the panel's Start, Update and LateUpdate by hand lets its widgets lay out before
		// the single render.
		lPanel.BroadcastMessage("Start");
		lPanel.BroadcastMessage("Update");
		lPanel.BroadcastMessage("LateUpdate");
		lTexture = DoCapture(lCamera, lTexture, lSize, lSize);
		lPanel.gameObject.SetActive(false);
		return lTexture;
	}

	private Texture2D DoCapture(Camera lCamera, Texture2D lTexture, int lWidth, int lHeight)
	{
		GameObject obj = lCamera.gameObject;
		bool activeSelf = obj.activeSelf;
		obj.SetActive(true);
		if (lTexture == null)
		{
			lTexture = new Texture2D(lWidth, lHeight, TextureFormat.ARGB32, false);
		}
		else
		{
			// A passed texture keeps its own size, which overrides lWidth and lHeight.
			lWidth = lTexture.width;
			lHeight = lTexture.height;
		}
		RenderTexture temporary = RenderTexture.GetTemporary(lWidth, lHeight, 24);
		temporary.DiscardContents();
		RenderTexture active = RenderTexture.active;
		lCamera.targetTexture = temporary;
		RenderTexture.active = temporary;
		lCamera.Render();
		lTexture.ReadPixels(new Rect(0f, 0f, lWidth, lHeight), 0, 0, false);
		lTexture.Apply();
		lTexture.name = "ScreenCapture";
		RenderTexture.active = active;
		lCamera.targetTexture = null;
		RenderTexture.ReleaseTemporary(temporary);
		obj.SetActive(activeSelf);
		return lTexture;
	}
}
