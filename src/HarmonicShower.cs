/*
 * Draws a 16-point line whose heights are the harmonic coefficients of one colour channel from
 * display.tsfImage. The points are redrawn on each GameState onUpdate, so they only move once the
 * game has loaded. Each point i sits at x = i/16 − 0.5 in local space, so the line spans −0.5 to
 * 0.4375 and follows the object's transform.
 */
using UnityEngine;

/**
* Renders the harmonics a second time to allow for added visual effects.
*/
public class HarmonicShower : MonoBehaviour {
    public enum Channel {
        Red, // RGB
        Green, // RGB
        Blue // RGB
    }
    
	protected LineRenderer rasterizer;
	public Transform parentBlock;
	public Material m;
	public Color c1 = Color.yellow;
	public Color c2 = Color.red;
	public float lineWidth = 0.01f;
	public VideoAnalysis display;
	protected int harmonics;
	protected Transform tsf;
	protected bool isRasterizerEnabled;

    public Channel channelToVisualize = Channel.Red;

	void Start() {
		// Fixed at 16 here, so each coefficient array in tsfImage must hold at least 16 entries.
		this.harmonics = 16;

		this.isRasterizerEnabled = false;
		
		this.rasterizer = this.gameObject.AddComponent<LineRenderer>();

		// Without an assigned material, the line uses a new material built from a shader looked up
		// by name.
		if (this.m == null) {
			this.rasterizer.material = new Material(Shader.Find("Mobile/Particles/Additive"));
		} else {
			this.rasterizer.material = this.m;
		}
		
		this.rasterizer.SetColors(this.c1, this.c2);
		this.rasterizer.SetWidth(this.lineWidth, this.lineWidth);
		this.rasterizer.SetVertexCount(this.harmonics);
		// Local space makes the line move and scale with this object, and with parentBlock once it
		// is reparented.
		this.rasterizer.useWorldSpace = false;

		this.tsf = this.GetComponent<Transform>();

		GameState.instance().onUpdate += this.onUpdate;

		if (this.parentBlock != null) {
			this.transform.parent = this.parentBlock;
		}
	}


	void onUpdate() {
		float incr = 1.0f / this.harmonics;
		Blunt.ImageSignalTransforms.ColourImageCoeffs1D xfd = this.display.tsfImage;
            
		// Skips the redraw until the analysis has produced an image, leaving the previous
		// positions in place.
		if (xfd == null) {
			return;
		}

		switch(this.channelToVisualize) {
			case Channel.Red:
			for(int i = 0; i < this.harmonics; ++i) {
			    // Example: i = 4 gives x = 4 × 0.0625 − 0.5 = −0.25.
			    this.rasterizer.SetPosition(i, new Vector3((i * incr) - 0.5f, (float)xfd.red[i]));
			}
			break;
			case Channel.Green:
			for(int i = 0; i < this.harmonics; ++i) {
			    this.rasterizer.SetPosition(i, new Vector3((i * incr) - 0.5f, (float)xfd.green[i]));
			}
			break;
			case Channel.Blue:
			for(int i = 0; i < this.harmonics; ++i) {
			    this.rasterizer.SetPosition(i, new Vector3((i * incr) - 0.5f, (float)xfd.blue[i]));
			}
			break;
		}
	}
}
