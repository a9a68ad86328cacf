/*
 * Once audio has loaded, builds two metronome sound prefabs on the FX synth, a 3-voice one at
 * baseFrequency and a 2-voice one at baseFrequency × upbeatFreqRatio. Both are set to the
 * volumeInDBs level. A sequencer plays the first prefab through a recurrent token. After each
 * play, onDivisionPlay moves that token's start to the current playhead offset plus
 * currentDivision, so the spacing follows changeBaseSpeed.
 */
using UnityEngine;
using Blunt;
using Blunt.Synthesis;

/**
* Plays a recurring metronome tick through an FX synthesizer once audio has been loaded.
*/
public class Metronome : MonoBehaviour {
    public float ticksPerBeat = 1f;
    public float ticksPerUpbeat = 4f;
    public float upbeatFreqRatio = 1.5f;
    public float baseFrequency = 440f;
    public float volumeInDBs = -9f;

    public FXComponentSynth synthToUse;
    private SoundPrefabs.Metronome md;
    private SoundPrefabs.Metronome mu;
    private FMSynth synth;
    private Sequencer<FMSynth> seq;
    private PlayHead.TimeOffset timeAtNextPlay;
    private bool isUpbeat;
    private Sequencer<FMSynth>.SequencerToken baseToken;
    private float currentDivision;


    /// <summary>
    /// Hooked to onAudioIsLoaded, which GameState fires after onAudioLoad, so the FX synth normally
    /// exists already; getSynthesizer builds it otherwise.
    /// </summary>
    void onAudioLoad() {
        this.synth = this.synthToUse.getSynthesizer();

        this.md = new SoundPrefabs.Metronome(this.synth);
        this.md.initializeWithVoices(3);
        this.md.foreachVoice((FMSynth.Voice v) => { 
            v.setPitch(this.baseFrequency);
            v.volume = MathExt.dbToFraction(this.volumeInDBs);
        });
        this.mu = new SoundPrefabs.Metronome(this.synth);
        this.mu.initializeWithVoices(2);
        this.mu.foreachVoice((FMSynth.Voice v) => { 
            v.setPitch(this.baseFrequency * this.upbeatFreqRatio);
            v.volume = MathExt.dbToFraction(this.volumeInDBs);
        });

        this.seq = new Sequencer<FMSynth>(this.synth);

        // The first tick starts at offset zero. The token is then made recurrent, and its play
        // callback reschedules it.
        this.baseToken = this.seq.sequenceIn(this.md, PlayHead.TimeOffset.zero, PlayHead.createTimeOffset(0, 0, 0, this.ticksPerBeat));
        this.baseToken.isRecurrent = true;
        this.baseToken.onPlay += this.onDivisionPlay;

        this.currentDivision = ticksPerBeat;
    }

    /// <summary>
    /// Reschedules relative to the playhead at play time, so a speed change takes effect from the
    /// next tick onward.
    /// </summary>
    public void onDivisionPlay() {
        this.baseToken.timeAtStart = this.synth.getPlayHead().getCurrentOffset() + this.currentDivision;
        this.baseToken.lengthToNext = this.currentDivision;
        this.baseToken.lengthToRelease = this.currentDivision;
    }

    /// <summary>
    /// Scales the spacing from ticksPerBeat. For example, ticksPerBeat 1 with speed 0.5 gives a
    /// division of 0.5, so ticks come twice as often.
    /// </summary>
    public void changeBaseSpeed(float speed) {
        this.currentDivision = this.ticksPerBeat * speed;
    }

    void Start() {
        GameState.instance().onAudioIsLoaded += this.onAudioLoad;
    }

    void Update() {
    }
}
