/*
 * Schedules voices of a host synth in beats. sequenceIn and sequenceEvery queue tokens timed from
 * the synth's play head. onSequenceCallback walks the queue, starting tokens that are due,
 * releasing them, and then dropping or restarting them. Each start steals the oldest voice from
 * the token's GenericVoiceBuffer, and the constructor registers the sequencer with the synth
 * through addSequencer.
 */
using Blunt.Synthesis;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Blunt.Synthesis
{
    public class Sequencer<Synth> : SynthSequenceCallback<Synth> where Synth : SequencingSynthesizer<Synth>
    {
        private Synth hostSynth;
        public Sequencer(Synth instrument)
        {
            noteList = new LinkedList<SequencerToken>();
            hostSynth = instrument;
            hostSynth.addSequencer(this);
        }

        public void playNotes(GenericVoiceBuffer voices, NoteInfo[] notes)
        {
            if (notes == null) return;
            for (int q = 0; q < notes.Length; q++)
            {
                // Each note starts at the current position with its own length; the float length
                // becomes a TimeOffset through the implicit double conversion.
                SequencerToken token = sequenceIn(voices, PlayHead.TimeOffset.zero, notes[q].length);
                token.info = notes[q];
            }
        }

        /// <summary>
        /// One scheduled sound; lengthToRelease and lengthToNext start equal, so release and end
        /// fall on the same check unless a caller changes one.
        /// </summary>
        public class SequencerToken
        {
            public GenericVoiceBuffer playableSound;

            public PlayHead.TimeOffset timeAtStart;

            public PlayHead.TimeOffset lengthToRelease;
            public PlayHead.TimeOffset lengthToNext;

            public Voice playingVoice;
            public bool isRecurrent;
            public bool isReleased;

            public Action onPlay;
            public Action onRelease;
            public NoteInfo info;

            public SequencerToken(GenericVoiceBuffer p, PlayHead.TimeOffset tap, PlayHead.TimeOffset tar)
            {
                playableSound = p;
                timeAtStart = tap;
                lengthToRelease = lengthToNext = tar;
                isRecurrent = false;
            }

            /// <summary>
            /// With the flag cleared, the token is removed at its next period end instead of
            /// restarting.
            /// </summary>
            public void cancelRecurrence()
            {
                isRecurrent = false;
            }
        }

        public struct NoteInfo
        {
            public float pitch;

            public float velocity;

            public float length;

            public bool enabled;

            public NoteInfo(float frequency, float volume = 0.0f, float lengthInBeats = 1)
            {
                pitch = frequency;
                velocity = volume;
                length = lengthInBeats;
                enabled = true;
            }

            /// <summary>
            /// Returns disabled info, which makes the start path skip pitch and velocity.
            /// </summary>
            public static NoteInfo empty()
            {
                NoteInfo r;
                r.pitch = r.velocity = r.length = 0.0f;
                r.enabled = false;

                return r;
            }
        }

        private LinkedList<SequencerToken> noteList;

        public void onSequenceCallback(Synth synth, PlayHead ph)
        {
            double now = ph.preciseTiming;

            LinkedListNode<SequencerToken> nextNode;
            // The next node is saved first because the current one may be removed inside the loop.
            for (LinkedListNode<SequencerToken> node = noteList.First; node != null; node = nextNode)
            {
                nextNode = node.Next;
                float genericVolume = 0.0f;

                SequencerToken token = node.Value;
                // A token without a voice is still waiting to start. Starting and ending happen in
                // separate branches, so a token lasts for at least two callbacks.
                if (token.playingVoice == null)
                {
                    if (now >= token.timeAtStart.beats)
                    {
                        token.playingVoice = token.playableSound.stealOldestVoice();
                        token.playingVoice.stop();
                        // Enabled note info sets pitch and velocity; otherwise the voice starts
                        // through the no-argument play.
                        if (token.info.enabled)
                        {
                            token.playingVoice.setPitch(token.info.pitch);
                            genericVolume = token.info.velocity;
                            if (token.onPlay != null)
                                token.onPlay();
                            token.playingVoice.play(genericVolume);
                        }
                        else
                        {
                            if (token.onPlay != null)
                                token.onPlay();
                            token.playingVoice.play();

                        }

                    }
                }
                else
                {
                    // Releases once a period; a release not yet due when the period ends is
                    // made by the next check.
                    if (!token.isReleased && now >= (token.timeAtStart + token.lengthToRelease).beats)
                    {
                        token.isReleased = true;
                        token.playingVoice.release();
                        if (token.onRelease != null)
                            token.onRelease();


                    }

                    if (now >= (token.timeAtStart + token.lengthToNext).beats)
                    {
                        // Skips a second release when the release check above already fired in
                        // this pass or an earlier one.
                        if (!token.isReleased)
                        {
                            token.playingVoice.release();

                            if (token.onRelease != null)
                                token.onRelease();
                        }

                        if (!token.isRecurrent)
                        {
                            noteList.Remove(node);
                        }
                        else
                        {
                            // A recurrent token restarts on a newly stolen voice without
                            // reapplying note info. Its next period is timed from now, so a late
                            // check shifts every later start.
                            token.playingVoice = token.playableSound.stealOldestVoice();
                            token.playingVoice.stop();
                            token.isReleased = false;

                            if (token.onPlay != null)
                                token.onPlay();
                            token.playingVoice.play();

                            token.timeAtStart.beats = now;
                        }
                    }
                }
            }
        }

        public SequencerToken sequenceIn(GenericVoiceBuffer playableSound, PlayHead.TimeOffset when, PlayHead.TimeOffset length)
        {
            PlayHead.TimeOffset currentOffset = hostSynth.getPlayHead().getCurrentOffset();

            // when is relative to the play head's current position; tokens are appended, so they
            // are examined in the order they were scheduled.
            SequencerToken ret = new SequencerToken(playableSound, currentOffset + when, length);
            noteList.AddLast(ret);

            return ret;
        }

        public SequencerToken sequenceEvery(GenericVoiceBuffer playableSound, PlayHead.TimeOffset offsetToStart, PlayHead.TimeOffset length)
        {
            PlayHead.TimeOffset currentOffset = hostSynth.getPlayHead().getCurrentOffset();

            // A zero or negative length would make the token due for a restart on every callback,
            // so it is rejected.
            if (0.0 >= length.beats)
                throw new System.ArgumentException("You must specify a length greater than zero.");

            SequencerToken ret = new SequencerToken(playableSound, currentOffset + offsetToStart, length);
            ret.isRecurrent = true;

            noteList.AddLast(ret);
            return ret;
        }
    }
}
