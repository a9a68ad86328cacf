using UnityEngine;

/// <summary>
/// Empty component; it has no behaviour yet.
/// </summary>
public class Player : MonoBehaviour {

	float debg;
	
	// Use this for initialization
	void Start () {
	
	}

	void OnGUI() {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
