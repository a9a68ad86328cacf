/*
 * On start, reparents this object under the assigned transform, if any; its audio and update
 * callbacks do nothing.
 */
using UnityEngine;

using Blunt.Synthesis;
using Blunt.Sound;

public class BluntToUnityMaster : MonoBehaviour
{
	public	Transform	positionIn3DSpace;

	void Start()
	{
		if ( positionIn3DSpace != null )
			this.GetComponent<Transform>().parent = positionIn3DSpace;
	}

	public void OnAudioFilterRead(float [] data, int nChannels)
	{
	}

	void Update()
	{
	}
}
