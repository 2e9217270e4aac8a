/*
 * Fades a mesh's alpha with its distance from the main camera, falling back to testCamera when
 * there is no main camera. Each frame the distance is mapped to a 0 to 1 value between maxDistance
 * and minDistance, and alphaCurve turns that value into an alpha. The alpha is written onto a
 * private copy of referenceMaterial that keeps the reference colour's RGB. The copy is made on the
 * first usable frame and destroyed with the component.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class PipeFogCapFader : MonoBehaviour
{
	private MeshRenderer _meshRenderer;
	private Transform _thisTransform;

	public Material referenceMaterial;
	public AnimationCurve alphaCurve;

	public float maxDistance;
	public float minDistance;

	public Camera testCamera;

	private Material materialInstance;

	private MeshRenderer meshRenderer
	{
		get
		{
			if (!_meshRenderer)
			{
				_meshRenderer = GetComponent<MeshRenderer>();
			}
			return _meshRenderer;
		}
	}

	private Transform thisTransform
	{
		get
		{
			if (!_thisTransform)
			{
				_thisTransform = transform;
			}
			return _thisTransform;
		}
	}

	private void OnDestroy()
	{
		if (materialInstance)
		{
			// Destroys only the copy made in Update. The shared referenceMaterial is left alone.
			Destroy(materialInstance);
			materialInstance = null;
		}
	}

	private void OnDrawGizmos()
	{
	}

	private void Update()
	{
		if (alphaCurve == null)
		{
			return;
		}

		if (referenceMaterial == null)
		{
			return;
		}

		Vector3 camPos;
		if (Camera.main != null)
		{
			camPos = Camera.main.transform.position;
		}
		else if (testCamera != null)
		{
			camPos = testCamera.transform.position;
		}
		else
		{
			return;
		}

		// Instantiating leaves the shared reference material untouched. The reference is still
		// read below for the RGB.
		if (materialInstance == null)
		{
			materialInstance = (Material)Instantiate(referenceMaterial);
			meshRenderer.material = materialInstance;
		}

		// Distance to camera
		float dist = Vector3.Distance(camPos, thisTransform.position);

		// normalized
		float normalizedT = (dist - maxDistance) / (minDistance - maxDistance);

		// maxDistance maps to 0 and minDistance to 1. With max 50, min 10 and a distance of 30, t
		// is (30 - 50) / (10 - 50) = 0.5.
		float newAlpha = alphaCurve.Evaluate(normalizedT);

		materialInstance.color = new Color(referenceMaterial.color.r, referenceMaterial.color.g, referenceMaterial.color.b, newAlpha);
	}
}
