/*
 * Builds a playable MusicComposition from a PiecePrefabs.Piece. It fills three random sequence
 * lists (chords, melody one and melody two) with the piece's sequences for banks 0 to 7, then
 * resets them to bank 0. It adds one chord instrument and two melody instruments. Their note
 * generators read GlobalData's dominant colour, dominant frequency and intensity at the moment
 * they are called. A hook on GlobalData.onDataUpdate switches the rhythmic bank whenever
 * dominantImageFrequency changes, and play records the game time for elapsedTime.
 */
using UnityEngine;
using Blunt.Synthesis;
using Blunt.Sound.GenerativeMusic;


/**
* Aggregate of musical data, to be instanced in Generative Music.
*/
public class MusicEntry {
    private PiecePrefabs.Piece generator;

    private MusicComposition composition;

    private SequencerSystem<FMSynth> melody;
    private SequencerSystem<ImageSynth> chords;

    public MusicEntry(PiecePrefabs.Piece gen, SequencerSystem<FMSynth> melodySystem, SequencerSystem<ImageSynth> chordsSystem, GenericVoiceBuffer melodyVoices, GenericVoiceBuffer chordVoices) {
        generator = gen;
        melody = melodySystem;
        chords = chordsSystem;
        this.composition = new MusicComposition(generator.name, generator.composer, melody, chords);
        Blunt.Probability.Music.RandomSequenceList chordRSL = new Blunt.Probability.Music.RandomSequenceList();
        Blunt.Probability.Music.RandomSequenceList melodyOneRSL = new Blunt.Probability.Music.RandomSequenceList();
        Blunt.Probability.Music.RandomSequenceList melodyTwoRSL = new Blunt.Probability.Music.RandomSequenceList();
        // Each list is switched to bank i before adding, so sequences for bank i land in that
        // bank.
        for (int i = 0; i < 8; ++i) {
            chordRSL.switchToBank(i);
            melodyOneRSL.switchToBank(i);
            melodyTwoRSL.switchToBank(i);
            chordRSL.addTimeSequences(generator.getChordSequences(i));
            melodyOneRSL.addTimeSequences(generator.getMelodyOneSequences(i));
            melodyTwoRSL.addTimeSequences(generator.getMelodyTwoSequences(i));
        }
        // Returns all three lists to bank 0 so playback starts there, matching the initial
        // oldIntensity of 0.
        chordRSL.switchToBank(0);
        melodyOneRSL.switchToBank(0);
        melodyTwoRSL.switchToBank(0);

        // The lambdas capture g and read its fields when the sequencer asks for notes, not at
        // construction.
        GlobalData g = GlobalData.instance();

        // Add chord instrument
        this.composition.addChordInstrument(chordVoices, chordRSL, (PlayHead p) => {
            return generator.harmonizeChords(p, g.dominantColour, g.dominantImageFrequency, g.intensity);
        }
            );

        // Add melody instruments
        this.composition.addMelodyInstrument(melodyVoices, melodyOneRSL, (PlayHead p) => {
            return generator.harmonizeMelodyOne(p, g.dominantColour, g.dominantImageFrequency, g.intensity);
        });
        // Both melody instruments draw from the same melodyVoices buffer.
        this.composition.addMelodyInstrument(melodyVoices, melodyTwoRSL, (PlayHead p) => {
            return generator.harmonizeMelodyTwo(p, g.dominantColour, g.dominantImageFrequency, g.intensity);
        });

        GlobalData.instance().onDataUpdate += this.parameterHook;
    }

    /// <summary>
    /// Game time recorded by the latest play call; 0 before any play.
    /// </summary>
    public float timeAtLastPlay { get; private set; }

    public string composer {
        get { return generator.composer; }
    }
    public string name {
        get { return generator.name; }
    }

    /// <summary>
    /// Example: played at gameTime 30 and read at 45, this gives 15.
    /// </summary>
    public float elapsedTime() {
        return GameState.instance().gameTime - this.timeAtLastPlay;
    }

    public void play() {
        this.timeAtLastPlay = GameState.instance().gameTime;
        this.composition.play();
    }
    public void stop() {
        this.composition.stop();
    }

    /// <summary>
    /// Uses dominantImageFrequency directly as the bank number; only banks 0 to 7 were filled
    /// above. The old value is compared first, so an unchanged value switches nothing.
    /// </summary>
    private void parameterHook() {
        int intense = GlobalData.instance().dominantImageFrequency;

        if (intense != this.oldIntensity) {
            this.composition.switchToRhythmicBank(intense);
            this.oldIntensity = intense;
        }
    }

    /// <summary>
    /// Starts at 0, which matches bank 0, so a first reading of 0 causes no switch.
    /// </summary>
    private int oldIntensity;
}
