/*
 * A keyboard test rig for an ImageSynth. Once the game is loaded it takes the synth from
 * videoSynthesis or makes a new one, adds it to the mixer channel "Synth Test", and builds a pool
 * of voices, each with one oscillator. On every update Z and X move all keys down or up 12 notes.
 * A key press takes a free or the oldest voice, retunes and plays it, and records it on that key;
 * a key release releases a voice taken from that key's queue. The public counters report presses,
 * releases and the synth's active voice and operator counts.
 */
using UnityEngine;
using Blunt;
using Blunt.Synthesis;


public class SynthTest : MonoBehaviour
{
	public VideoAnalysis videoSynthesis;
	ImageSynth mainSynth;
	public int downs;
	public int ups;
	public int activeVoices;
	public int activeOperators;
	public Blunt.Sound.Mixer mixer;
	public int numberOfVoices;
	PlayableVoice[] voices;
	readonly Tangent[] tangents = new Tangent[] {
		
		new Tangent(KeyCode.A,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.C,4)),
		new Tangent(KeyCode.W,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.CSharp,4)),
		new Tangent(KeyCode.S,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.D,4)),
		new Tangent(KeyCode.E,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.DSharp,4)),
		new Tangent(KeyCode.D,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.E,4)),
		new Tangent(KeyCode.F,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.F,4)),
		new Tangent(KeyCode.T,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.FSharp,4)),
		new Tangent(KeyCode.G,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.G,4)),
		new Tangent(KeyCode.Y,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.GSharp,4)),
		new Tangent(KeyCode.H,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.A,4)),
		new Tangent(KeyCode.U,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.ASharp,4)),
		new Tangent(KeyCode.J,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.B,4)),
		new Tangent(KeyCode.K,EnvironmentTuning.noteFromComposite(EnvironmentTuning.Pitch.C,5)),
	};
	
	void Start () {
		// Start only subscribes; the voice pool exists once onGameIsLoaded has run.
		GameState.instance().onGameIsLoaded += onGameIsLoaded;
		GameState.instance().onUpdate += onUpdate;
	}
	
	void onGameIsLoaded() {
		if (videoSynthesis == null) {
			mainSynth = new ImageSynth();
		} else {
			mainSynth = videoSynthesis.getSynth();
		}
		
		var mixerc = mixer.getChannel("Synth Test");
		mixerc.addStage(mainSynth);
		mixer.setIsEnabled(true);
		// At least one voice is made, so getAvailableOrOldestVoice always has an element to
		// return.
		if (numberOfVoices < 1) {
			numberOfVoices = 1;
		}
		voices = new PlayableVoice[numberOfVoices];
		for (var i=0;i<numberOfVoices;i++) {
			voices[i] = new PlayableVoice((ImageSynth.Voice)mainSynth.createVoice());
			var voice = voices[i].voice;			
			voice.addOscillator(1,1);
			voice.adsr.setADSR(10,500,-12,1000);
		}
	}
	
	/// <summary>
	/// Returns the first voice that is not enabled; if all are enabled, it returns the one with the
	/// smallest timeAtPlay. Example: enabled voices played at 3, 1 and 2 give index 1.
	/// </summary>
	PlayableVoice getAvailableOrOldestVoice() {
		int oldest = 0;
		float mostTimeSince = float.MaxValue;
		for (int i=0;i<voices.Length;i++) {
			if (!voices[i].voice.enabled) {
				return voices[i];
			}
			if (mostTimeSince > voices[i].voice.timeAtPlay) {
				mostTimeSince = voices[i].voice.timeAtPlay;
				oldest = i;
			}
		}
		return voices[oldest];
	}
	
	void onUpdate() {
		if (Input.GetKeyDown(KeyCode.Z)) {
			for (int i=0;i<tangents.Length;i++) {
				// The array reference is readonly but the Tangent objects are not, so notes shift
				// in place.
				tangents[i].note -= 12;
			}
		}
		if (Input.GetKeyDown(KeyCode.X)) {
			for (int i=0;i<tangents.Length;i++) {
				tangents[i].note += 12;
			}
		}
		for (int i=0;i<tangents.Length;i++) {
			if (Input.GetKeyDown(tangents[i].keyCode)) {
				var v = getAvailableOrOldestVoice();
					v.voice.setPitch(tangents[i].note);
				v.voice.stop();
				// Drops the voice from the key it last served, so that key's later release cannot
				// reach a voice now sounding for this key.
				if (v.associatedTangent != null) {
					v.associatedTangent.voices.remove(v.voice);
				}
				v.associatedTangent = tangents[i];
				tangents[i].voices.push(v.voice);
				v.voice.play(-6);
				downs++;
			}
			if (Input.GetKeyUp(tangents[i].keyCode)) {
				var v = tangents[i].voices.pop();
				if (v != null) {
					v.release();
				}
				ups++;
			}
		}
		
		activeVoices = mainSynth.numActiveVoices;
		activeOperators = mainSynth.numActiveOperators;
	}
	
	class Tangent {
		public KeyCode keyCode;
		public int note;
		public CQueue<ImageSynth.Voice> voices;
		
		public Tangent(KeyCode kc, int n) {
			keyCode = kc;
			note = n;
			voices = new CQueue<ImageSynth.Voice>();
		}
	}
	
	class PlayableVoice {
		public readonly ImageSynth.Voice voice;
		public Tangent associatedTangent;
		public PlayableVoice(ImageSynth.Voice v) {
			voice = v;
			associatedTangent = null;
		}
	}
}
