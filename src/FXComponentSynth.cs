/*
 * Lazily builds a single FM synthesizer and adds it as a stage on the mixer channel named by
 * mixerChannelToUse, then enables that channel and the mixer once the game has loaded. Start hooks
 * both steps to GameState events, and getSynthesizer can build the synth early if asked before the
 * audio-load event.
 */
using UnityEngine;
using Blunt.Synthesis;
using Blunt.Sound;

public class FXComponentSynth : MonoBehaviour {
    public Mixer mixer;
    public string mixerChannelToUse = "Effects";
    private Mixer.MixerChannel mixerChannel;
    private FMSynth synth;

    /// <summary>
    /// Falls back to building the synth here, so callers always get a synth even if audio loading
    /// has not happened yet.
    /// </summary>
    public FMSynth getSynthesizer() {
        if (this.synth == null) {
            MonoBehaviour.print("FXComponentSynth: Something is trying to reach a synthesizer before audio has been loaded...");
            this.onAudioLoad();
        }

        return this.synth;
    }

    public void OnAudioFilterRead(float[] data, int n) {
    }

    private void onAudioLoad() {
        // The null guard keeps a later audio-load event from adding a second stage to the channel.
        if (this.synth == null) {
            this.synth = new FMSynth();
            this.synth.setLatency(4096);

            this.mixerChannel = this.mixer.getChannel(this.mixerChannelToUse);
            this.mixerChannel.addStage(this.synth);
        }
    }

    /// <summary>
    /// Needs onAudioLoad to have run first, since that is where mixerChannel gets set.
    /// </summary>
    private void onGameLoaded() {
        this.mixerChannel.setIsEnabled(true);
        this.mixer.setIsEnabled(true);
    }

    void Start() {
        GameState.instance().onAudioLoad += this.onAudioLoad;
        GameState.instance().onGameIsLoaded += this.onGameLoaded;
    }
}
