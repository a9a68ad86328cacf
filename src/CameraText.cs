/*
 * Shows the shared webcam texture on this object and, every frame, turns the object from its start
 * rotation by the camera's reported angle about the up axis.
 */
using UnityEngine;

public class CameraText : MonoBehaviour {
	private Quaternion baseRotation;
	WebCamTexture text;

	void Start () 
	{		
		text = GlobalData.instance().mainVideo;

		GetComponent<Renderer>().material.mainTexture = text;
		baseRotation = transform.rotation;
		if(Application.platform == RuntimePlatform.Android)
		{
			// On Android, the stored base rotation loses 90 degrees about z before Update applies
			// the camera angle.
			baseRotation.eulerAngles = new Vector3(baseRotation.eulerAngles.x, baseRotation.eulerAngles.y, baseRotation.eulerAngles.z-90);
		}
	
	}

	void Update () {
		transform.rotation = baseRotation * Quaternion.AngleAxis(text.videoRotationAngle, Vector3.up);
	}
	
}
