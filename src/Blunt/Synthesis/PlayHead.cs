/*
 * Tracks musical position from a running sample count and measures distances to beat, division and
 * bar boundaries. advance must be called with each block's sample count. From
 * EnvironmentTuning.samplesPerBeat it derives fractional beats, whole bars and beats, and
 * sixteenths of a beat. TimeOffset is the beat-based value that the distance methods return and
 * that callers add and subtract.
 */
using System;
using UnityEngine;

namespace Blunt.Synthesis
{
    public class PlayHead
    {
        // Sequencer, Synth timing references.
        public long nTotalSamples;
        public double timeInSeconds;
        public double preciseTiming;
        public int samples;
        public int bars;
        public int beats;
        public int divs;
        public float fractionateBeat;

        public float quantization;

        public PlayHead()
        {
            reset();
        }

        private void reset()
        {
            timeInSeconds = fractionateBeat = quantization = nTotalSamples = samples = bars = beats = 0;
        }

        /// <summary>
        /// Once nTotalSamples reaches 9.5 times samplesPerBeat, preciseTiming is 9.5, bars is 2 (9
        /// shifted right by two), beats is 1, fractionateBeat is 0.5 and divs is 8.
        /// </summary>
        public void advance(int nSamples)
        {
            nTotalSamples += nSamples;

            samples = nSamples;
            quantization = 1f/(EnvironmentTuning.samplesPerBeat/nSamples);
            timeInSeconds = EnvironmentTuning.deltaT*nTotalSamples;

            preciseTiming = nTotalSamples/((double)EnvironmentTuning.samplesPerBeat);
            
            int localBeats = (int)preciseTiming;

            bars = localBeats>>2;
            beats = localBeats&3; // equivalent to localBeat - (bars*4);

            fractionateBeat = (float)(preciseTiming - localBeats);
            divs = (int)(fractionateBeat * 16);
        }

        public struct TimeOffset
        {
            public double beats;
            public TimeOffset(double beatDifference) {
                beats = beatDifference;
            }
            public static TimeOffset zero = new TimeOffset(0.0);

            public double differenceInSeconds {
                get {return beats / EnvironmentTuning.baseBPS;}
            }

            public override string ToString() {
                return "{beats: "+beats+", seconds: "+differenceInSeconds+"}";
            }

            public static TimeOffset operator + (TimeOffset t1, TimeOffset t2) {
                return new TimeOffset(t1.beats + t2.beats);
            }
            public static TimeOffset operator - (TimeOffset t1, TimeOffset t2) {
                return new TimeOffset(t1.beats - t2.beats);
            }
            /// <summary>
            /// Lets a plain beat count stand wherever a TimeOffset is expected, which the beat and
            /// division distance methods below rely on.
            /// </summary>
            public static implicit operator TimeOffset(double beats) {
                return new TimeOffset(beats);
            }
        }

        public static TimeOffset createTimeOffset(int abars, int abeats, int adivs, float afraction) {
            TimeOffset result;
            result.beats = abars * 4 + abeats + adivs * EnvironmentTuning.reciprocalDivsPerBeat + afraction;
            return result;
        }

        /// <summary>
        /// Works in beats times reciprocalBeatsPerBar and multiplies by four at the end. The
        /// requested length is split into whole units, added to abars, and a remainder. The result
        /// is zero when already on the target, wraps by one unit when a sub-unit target has passed,
        /// and otherwise runs to the next multiple of abars. Taking reciprocalBeatsPerBar as 0.25
        /// with fraction 4 at beat 5: preciseBeat 1.25, abars 1, remainder 0, offset 0, result (1 -
        /// 0.25) * 4 = 3 beats.
        /// </summary>
        public TimeOffset getDistanceToNextBar(int abars, int abeats, int adivs, float fraction) {
            TimeOffset result;

            double preciseBeat = this.preciseTiming * EnvironmentTuning.reciprocalBeatsPerBar;
            int ibeat = (int)preciseBeat;
            
            double inputBeats = abeats * EnvironmentTuning.reciprocalBeatsPerBar
                + adivs * EnvironmentTuning.reciprocalDivsPerBar
                + fraction  * EnvironmentTuning.reciprocalBeatsPerBar;

            int inputIBeats = (int)inputBeats;
            
            abars += inputIBeats;
            inputBeats -= inputIBeats;
                 
            int offset = abars>0?ibeat % abars:0;
            double beatWarp = preciseBeat - ibeat;

            if (offset == 0 && inputBeats == beatWarp) result.beats = inputBeats - beatWarp;
            else if (abars == 0 && beatWarp > inputBeats) result.beats = 1.0 + inputBeats - (offset + beatWarp);
            else result.beats = abars + inputBeats - (offset + beatWarp);
            
            result.beats *= 4;
            return result;
        }

        /// <summary>
        /// Same computation as the instance overload, but on a timing passed in instead of this
        /// play head's.
        /// </summary>
        public static TimeOffset getDistanceToNextBar(double playHeadTiming, int abars, int abeats, int adivs, float fraction) {
            TimeOffset result;

            double preciseBeat = playHeadTiming * EnvironmentTuning.reciprocalBeatsPerBar;
            int ibeat = (int)preciseBeat;

            double inputBeats = abeats * EnvironmentTuning.reciprocalBeatsPerBar
                + adivs * EnvironmentTuning.reciprocalDivsPerBar
                + fraction * EnvironmentTuning.reciprocalBeatsPerBar;

            int inputIBeats = (int)inputBeats;

            abars += inputIBeats;
            inputBeats -= inputIBeats;

            int offset = abars > 0 ? ibeat % abars : 0;
            double beatWarp = preciseBeat - ibeat;

            if (offset == 0 && inputBeats == beatWarp) result.beats = inputBeats - beatWarp;
            else if (abars == 0 && beatWarp > inputBeats) result.beats = 1.0 + inputBeats - (offset + beatWarp);
            else result.beats = abars + inputBeats - (offset + beatWarp);

            result.beats *= 4;
            return result;
        }

        public TimeOffset getDistanceToNextBeat() {
            return Math.Ceiling(preciseTiming) - preciseTiming;
        }

        public TimeOffset getDistanceToNextDivision() {
            // At beat 2.1 this is (34 - 33.6) / 16 = 0.025 beats; exactly on a sixteenth it is
            // zero.
            return (Math.Ceiling(preciseTiming*16)-preciseTiming*16)/16.0;
        }

        public TimeOffset getCurrentOffset() {
            TimeOffset result;
            result.beats = preciseTiming;
            return result;
        }
        
        public override string ToString()
        {
            return "{bars: " + bars + ", beats: " + beats + ", division: " + divs + "(" + fractionateBeat + ")} => " + getCurrentOffset();
        }
    }
}
