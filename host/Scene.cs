/*
 * Builds in code the objects a scene file would hold. It resets the engine, creates each game
 * object, adds and configures its components, links them through their fields, and returns them
 * all in one Scene so the host can reach them. The music, synth and effects synth all feed the one
 * Mixer on the Audio object. That object carries the only AudioSource added here, which is what
 * makes the engine's audio pass run its components.
 */
using UnityEngine;
using UnityStandIn;
using Blunt.Sound;

/// <summary>
/// The scene the game's scene file would hold: every component on its object, with the values
/// the inspector would set.
/// </summary>
public class Scene
{
	public GameState gameState;
	public Player player;
	public GameObject audio;
	public Mixer mixer;
	public FilterEffect filter;
	public PhaserEffect phaser;
	public ValveEffect valve;
	public Schroeder reverb;
	public SoundShaper shaper;
	public LimiterEffect limiter;
	public Spatializer spatializer;
	public Transform listener;
	public MusicTest music;
	public VideoAnalysis video;
	public SynthTest synth;
	public FXComponentSynth effectsSynth;
	public Metronome metronome;
	public Diagnostics diagnostics;
	public MovementDetection movement;
	public CameraText cameraText;
	public Rotate rotate;
	public HarmonicShower harmonics;
	public BluntToUnityMaster master;
	public Reporter reporter;
	public ReporterGUI reporterGUI;

	/// <summary>
	/// Unloads whatever scene is loaded, then builds this one.
	/// </summary>
	public static Scene load()
	{
		// Unload also clears Engine.onAudioBlock and resets time and input, so a sound hook has to
		// be attached after load returns, as Program does.
		Engine.Unload();
		Scene s = new Scene();

		s.gameState = new GameObject("Game State").AddComponent<GameState>();
		s.player = new GameObject("Player").AddComponent<Player>();
		s.gameState.mainPlayer = s.player;

		s.listener = new GameObject("Listener").transform;
		s.listener.position = new Vector3(0.5f, 0, 0);

		s.audio = new GameObject("Audio");
		// Engine renders audio only for objects that carry an AudioSource, calling
		// OnAudioFilterRead on each of their components in turn; without this line the mixer and
		// effects below would get no audio calls at all.
		s.audio.AddComponent<AudioSource>();
		s.mixer = s.audio.AddComponent<Mixer>();
		s.filter = s.audio.AddComponent<FilterEffect>();
		s.filter.cutoff = 6000;
		s.filter.Q = 0.7f;
		s.filter.lpMix = 1;
		s.filter.depth = 0.5f;
		s.filter.isEnabled = true;
		s.phaser = s.audio.AddComponent<PhaserEffect>();
		// Chained assignments give the left and right channels the same delay range and feedback;
		// only the LFO rates below differ between them.
		s.phaser.ldmin = s.phaser.rdmin = 0.1f;
		s.phaser.ldmax = s.phaser.rdmax = 0.6f;
		s.phaser.lfeedback = s.phaser.rfeedback = 0.3f;
		s.phaser.llfoFreq = 0.4f;
		s.phaser.rlfoFreq = 0.5f;
		s.phaser.isEnabled = true;
		s.valve = s.audio.AddComponent<ValveEffect>();
		s.valve.rollOff = 10000;
		s.valve.gain = 2;
		s.valve.enabled = true;
		s.reverb = s.audio.AddComponent<Schroeder>();
		s.shaper = s.audio.AddComponent<SoundShaper>();
		s.limiter = s.audio.AddComponent<LimiterEffect>();
		s.spatializer = s.audio.AddComponent<Spatializer>();
		// The spatializer is handed the listener's transform, which was placed at x = 0.5 above.
		s.spatializer.listener = s.listener;

		s.music = new GameObject("Music").AddComponent<MusicTest>();
		s.music.mixer = s.mixer;
		s.video = new GameObject("Video").AddComponent<VideoAnalysis>();
		s.synth = new GameObject("Synth").AddComponent<SynthTest>();
		s.synth.mixer = s.mixer;
		s.synth.videoSynthesis = s.video;
		s.synth.numberOfVoices = 4;

		GameObject effects = new GameObject("Effects Synth");
		s.effectsSynth = effects.AddComponent<FXComponentSynth>();
		s.effectsSynth.mixer = s.mixer;
		s.metronome = effects.AddComponent<Metronome>();
		s.metronome.synthToUse = s.effectsSynth;

		GameObject diagnostics = new GameObject("Diagnostics");
		s.diagnostics = diagnostics.AddComponent<Diagnostics>();
		s.diagnostics.mainMixer = s.mixer;
		s.movement = diagnostics.AddComponent<MovementDetection>();
		s.movement.d = s.diagnostics;

		GameObject quad = new GameObject("Camera Quad");
		// A Renderer is what makes Program print this object's rotation at the end of a run; the
		// spinner below gets one for the same reason.
		quad.AddComponent<Renderer>();
		s.cameraText = quad.AddComponent<CameraText>();

		GameObject spinner = new GameObject("Spinner");
		spinner.AddComponent<Renderer>();
		s.rotate = spinner.AddComponent<Rotate>();

		s.harmonics = new GameObject("Harmonics").AddComponent<HarmonicShower>();
		s.harmonics.display = s.video;

		s.master = new GameObject("Master").AddComponent<BluntToUnityMaster>();
		s.master.positionIn3DSpace = s.audio.transform;

		GameObject log = new GameObject("Log");
		s.reporter = log.AddComponent<Reporter>();
		s.reporterGUI = log.AddComponent<ReporterGUI>();
		return s;
	}
}
