/*
 * Drives background music. The audio-load handler builds an FM and an image sequencer system, each
 * with a ten-voice buffer, routes both into the mixer's "Music" channel, and wraps every
 * registered Piece in a MusicEntry. The game-loaded and user-still events then step through those
 * entries, and each update copies active-voice counts into inspector fields. Every handler except
 * Start relies on onAudioLoad having run first, because the list and renderers are created there.
 */
using UnityEngine;
using Blunt.Synthesis;
using Blunt.Probability.Music;
using System.Collections.Generic;
using Blunt.Utils;
using PiecePrefabs;

public class MusicTest : MonoBehaviour {

	public Blunt.Sound.Mixer mixer;

	private Blunt.Sound.Mixer.MixerChannel channel;
	private VoiceBuffer<FMSynth.Voice> melodyVoices;
	private VoiceBuffer<ImageSynth.Voice> chordVoices;
	private SequencerSystem<ImageSynth> imageRenderer;
	private SequencerSystem<FMSynth> synthRenderer;

	private List<MusicEntry> pieces;
	private MusicEntry currentPiece;

	
	/// <summary>
	/// Compared against the current entry's elapsedTime() in onUserStill, so the piece only changes
	/// while the user is still and past this threshold.
	/// </summary>
	public int timeBeforeNewPiece = 10;
	private CheapRandom ran = new CheapRandom(0);
	private int pieceEntry = -1;

	public int imageVoices;
	public int fmVoices;

	/// <summary>
	/// Stops the piece playing and advances round-robin through pieces, wrapping to the first after
	/// the last; pieceEntry starts at -1 so the first call plays index 0.
	/// </summary>
	void playNextPiece()
	{
		// With no entries, nothing is stopped and pieceEntry stays unchanged.
		if(pieces.Count < 1) 
		{
			print ("No music numbers available.");			
			return;
		}

		pieceEntry++;
		pieceEntry%=pieces.Count;

		if(currentPiece != null)
		{
			currentPiece.stop();
		}
		pieces[pieceEntry].play();
		currentPiece = pieces[pieceEntry];
		GlobalData.instance().currentMusicPiece = currentPiece;
		print ("Playing number: \""+currentPiece.name +"\" by " + currentPiece.composer);
		GlobalData.musicChanged();

	}

	void onUserStill()
	{


		// With no piece playing yet, the first still event starts one without waiting for the
		// threshold.
		if(currentPiece != null ) {
			if(currentPiece.elapsedTime() > timeBeforeNewPiece)
			{
				playNextPiece();
			}
		} else {
			playNextPiece();
		}



		
	}

	void onAudioLoad()
	{
		imageRenderer = new SequencerSystem<ImageSynth>();
		synthRenderer = new SequencerSystem<FMSynth>();
		pieces  = new List<MusicEntry>();

		channel = mixer.getChannel("Music");

		// Both buffers hold 10 voices, and each lambda configures every voice once: one enveloped
		// FM operator per melody voice, and one oscillator plus envelope per chord voice.
		melodyVoices = new VoiceBuffer<FMSynth.Voice>(synthRenderer.synth);
		chordVoices = new VoiceBuffer<ImageSynth.Voice>(imageRenderer.synth);

		melodyVoices.initialize(
			10,

			(FMSynth.Voice v) => {
				FMSynth.Voice.Operator o;
				o = v.createAndAddOperator();
				o.envelope.setADSR(10,500,-24,1000);

			}
		);

		chordVoices.initialize(
			10,

			(ImageSynth.Voice v) => {
				v.adsr.setADSR(500,2500,-10,2000);
				v.addOscillator(1,1);

			}
		);

		imageRenderer.addToMixerChannel(channel);
		synthRenderer.addToMixerChannel(channel);

		mixer.setIsEnabled(true);
		channel.setIsEnabled(true);

		foreach(Piece p in Piece.getPieces())
		{
			pieces.Add(new MusicEntry(p,synthRenderer,imageRenderer,melodyVoices,chordVoices));
		}

	}

	// Use this for initialization
	void Start () {

		GameState.instance().onAudioLoad += onAudioLoad;
		GameState.instance().onUpdate += onUpdate;
		GameState.instance().onGameIsLoaded += playNextPiece;
		GameState.instance().onUserStill += onUserStill;
	}
	
	void onUpdate()
	{
		imageVoices = imageRenderer.synth.numActiveVoices;
		fmVoices = synthRenderer.synth.numActiveVoices;
	}
	
}
