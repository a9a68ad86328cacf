using UnityEngine;

public class Spatializer : MonoBehaviour {

	public Transform listener;
	public Transform tsf;
	
	public float rolloffCurve = 1f;
	public float panning = 1f;
	public float volume = 1f;
	
	public float lpan = 1f;
	public float rpan = 1f;
	
	// Use this for initialization
	void Start () {
		tsf = GetComponent<Transform>();
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 dist = (listener.position - tsf.position);

		// Exponential distance fade: at a distance of rolloffCurve the volume is e^-1 (about
		// 0.37); a smaller rolloffCurve falls off faster.
		volume = Mathf.Exp(-dist.magnitude / rolloffCurve);
	}
	
	void OnAudioFilterRead(float[] data, int nChannels)
	{
		float lsignal, rsignal;
		lsignal = volume * lpan;
		rsignal = volume * rpan;
		
		// The first two channels are panned; a mono buffer takes the left gain.
		for(int i=0; i < data.Length; i+=nChannels)
		{
			data[i] *= lsignal;
			if (nChannels > 1)
				data[i+1] *= rsignal;
		}
	}
}
