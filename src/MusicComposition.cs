/*
 * Pairs a melody piece driven by an FM synth with a chord piece driven by an image synth. Each
 * piece is built from the sequencer, callback sequencer and synth of its SequencerSystem. play and
 * stop act on both pieces but test only the melody piece's state. Every added instrument's random
 * sequence list is recorded, so switchToRhythmicBank moves all instruments of both pieces to the
 * same bank together.
 */
using UnityEngine;
using Blunt.Synthesis;
using Blunt.Sound.GenerativeMusic;
using System;
using System.Collections.Generic;
using Blunt.Probability.Music;
using Blunt;

public class MusicComposition {
    private MusicPiece<FMSynth> melodyPiece;

    private MusicPiece<ImageSynth> chordPiece;

    private SequencerSystem<FMSynth> melodyRenderer;
    private SequencerSystem<ImageSynth> chordRenderer;
    
    /// <summary>
    /// Holds the sequence list of each instrument added through either add method.
    /// </summary>
    private List<RandomSequenceList> sequences;

    private string name;
    private string composer;

    public MusicComposition(string pieceName, string pieceComposer, SequencerSystem<FMSynth> melody, SequencerSystem<ImageSynth> chords) {
        this.name = pieceName;
        this.composer = pieceComposer;
        this.melodyRenderer = melody;
        this.chordRenderer = chords;
        this.melodyPiece = new MusicPiece<FMSynth>(melody.sequencer, melody.callbackSequencer, melody.synth);
        this.chordPiece = new MusicPiece<ImageSynth>(chords.sequencer, chords.callbackSequencer, chords.synth);
        this.sequences = new List<RandomSequenceList>();
    }

    /// <summary>
    /// Starts both pieces at offset zero, but only when the melody piece is not already playing.
    /// </summary>
    public void play() {
        if (!this.melodyPiece.isCurrentlyPlaying()) {
            this.melodyPiece.playPiece(PlayHead.TimeOffset.zero);
            this.chordPiece.playPiece(PlayHead.TimeOffset.zero);
        }
    }
    /// <summary>
    /// Stops both pieces only when the melody piece reports that it is playing.
    /// </summary>
    public void stop() {
        if (this.melodyPiece.isCurrentlyPlaying()) {
            this.melodyPiece.stopPiece(PlayHead.TimeOffset.zero);
            this.chordPiece.stopPiece(PlayHead.TimeOffset.zero);
        }
    }

    /// <summary>
    /// Passes the same bank number to every recorded list; the lists MusicEntry builds are filled
    /// for banks 0 to 7.
    /// </summary>
    public void switchToRhythmicBank(int bankNumber) {
        foreach (RandomSequenceList rsl in this.sequences) {
            rsl.switchToBank(bankNumber);
        }
    }

    /// <summary>
    /// Records instr.rsl, the list the piece stored for this instrument, so bank switches reach it.
    /// </summary>
    public MusicPiece<FMSynth>.Instrument addMelodyInstrument(GenericVoiceBuffer voiceBuf, RandomSequenceList rhythm, Func<PlayHead, Sequencer<FMSynth>.NoteInfo[]> harmonicMusicGenerator) {
        MusicPiece<FMSynth>.Instrument instr = melodyPiece.createAndAddInstrument(voiceBuf, rhythm, harmonicMusicGenerator);
        this.sequences.Add(instr.rsl);
        return instr;
    }
    /// <summary>
    /// Same as addMelodyInstrument, but for the chord piece's image synth.
    /// </summary>
    public MusicPiece<ImageSynth>.Instrument addChordInstrument(GenericVoiceBuffer voiceBuf, RandomSequenceList rhythm, Func<PlayHead, Sequencer<ImageSynth>.NoteInfo[]> harmonicMusicGenerator) {
        MusicPiece<ImageSynth>.Instrument instr = this.chordPiece.createAndAddInstrument(voiceBuf, rhythm, harmonicMusicGenerator);
        this.sequences.Add(instr.rsl);
        return instr;
    }
}
