using UnityEngine;

public class FuzzEveryplayTest : MonoBehaviour
{
	////////////////////////////////
	///// PROPERTIES 
	////////////////////////////////

	public bool showUploadStatus = true;	// show the upload progress?
}
