/*
 * Drives three effect amounts from shared colour deviations. Start looks up the valve, reverb and
 * phaser on this object, sets the smoothing times and applies an initial colour. Each frame,
 * Update reads the red, green and blue targets from GlobalData and smooths them with SmoothDamp
 * into 0..1 values. It then writes those values to the valve mix, reverb mix and phaser depth.
 */
using UnityEngine;
using Blunt.ImageSignalTransforms;


public class SoundShaper : MonoBehaviour
{

	private struct FState
	{
		public float current;
		public float target;
		public float velocity;
		public float time;
		
		public void filter()
		{
			// Both target and result are sanitized, so the stored current value always stays
			// within 0..1.
			current = Blunt.MathExt.sanitize01( Mathf.SmoothDamp( current, Blunt.MathExt.sanitize01( target ), ref velocity, time ) );
		}
		
		public void setTime( float timeToSmooth )
		{
			time = timeToSmooth;
		}
	};

	
	public ColourComponent colour;
	
	public float effCutoff = .0001f;
	
	private PhaserEffect phaser;
	
	private Blunt.Sound.ValveEffect valve;
	
	private Schroeder reverb;
	
	private ColourComponent internalColour;
	
	private FState red, green, blue;
	
	void changeSoundColour( ColourComponent sc )
	{		
		switch ( sc )
		{
		case ColourComponent.Red:
			red.target = 1;
			green.target = 0;
			blue.target = 0;
			break;
		case ColourComponent.Green:
			green.target = 1;
			red.target = 0;
			blue.target = 0;
			break;
		case ColourComponent.Blue:
			blue.target = 1;
			red.target = 0;
			green.target = 0;
			break;
		}
		
		internalColour = colour = sc;
	}
	
	void filter()
	{
		GlobalData blackBoard = GlobalData.instance(); 
		
		red.target = blackBoard.colourValueDeviations.red;
		blue.target = blackBoard.colourValueDeviations.blue;
		green.target = blackBoard.colourValueDeviations.green;

		red.filter();
		green.filter();
		blue.filter();
	}
		
	
	void Start()
	{
		phaser = this.GetComponent<PhaserEffect>();
		valve = this.GetComponent<Blunt.Sound.ValveEffect>();
		reverb = this.GetComponent<Schroeder>();
		
		if ( phaser == null || valve == null || reverb == null )
		{
			print( "Error in composition; some effects could not be found." );
		}
		
		red.setTime( 0.9f );
		blue.setTime( 0.96f );
		green.setTime( 0.9f );
	
		changeSoundColour( ColourComponent.Green );
	}

	void Update()
	{
		// Comparing against the cached internal colour detects writes to the public field since
		// the last frame.
		if ( colour != internalColour )
		{
			changeSoundColour( colour );
		}
		
		filter();
		
		valve.mix = red.current;
		reverb.mix = blue.current;
		phaser.depth = green.current;
	}
}
