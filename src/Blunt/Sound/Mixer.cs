/*
 * Sums named mixer channels into Unity's audio buffer. Each channel owns a queue of SoundStage
 * objects that write into a shared scratch buffer. For each channel, OnAudioFilterRead clears that
 * buffer, runs the stages and adds the result into the output. It can also meter peaks and timing
 * into a Reading, then hands the same buffer to the channel's listeners. Both the audio callback
 * and the methods that change channels lock the channel map, and getChannel creates a channel on
 * first request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Blunt;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Blunt.Sound {

public class Mixer : MonoBehaviour
{
    public enum ErrorCodes {
        None = 0,
        Disabled = 1,
        ThreadingError = 2,
        ExceptionDuringProcessing = 3,
        UnsupportedNumberOfChannels = 4,
        SoundSystemIsLoading = 5
    }

    /// <summary>
    /// Ordered stage chain for one channel; the stage set is locked because stages can be added or
    /// removed while the mixer's audio callback runs process.
    /// </summary>
    public class MixerChannel : SoundStage {
        private string name;
        private bool enabled;
        private CQueue<SoundStage> stages = new CQueue<SoundStage>();


        public MixerChannel(string nameToUse) {
            name = (nameToUse);
            enabled = false;
        }

        public string getName() {
            return name;
        }

        public bool isEnabled() {
            return enabled;
        }

        public void setIsEnabled(bool toggle) {
            enabled = toggle;
        }

        public void addStage(SoundStage s) {
            lock (stages) {
                // A stage may appear only once; a second add throws rather than running it twice
                // per block.
                if (stages.Contains(s)) {
                    throw new InvalidOperationException("Adding the same stage twice!");
                }
                stages.Add(s);
            }
        }

        public void removeStage(SoundStage s) {
            lock (stages) {
                stages.Remove(s);
            }
        }

        /// <summary>
        /// Runs every stage in order on the same buffer, so each stage sees the output of the ones
        /// before it; each stage gets false as its last argument, whatever the caller passed.
        /// </summary>
        public void process(float[] data, int nSampleFrames, int channels, bool channelIsEmpty) {
            lock (stages) {
                foreach (var e in stages) {
                    e.process(data, nSampleFrames, channels, false);
                }
            }
        }
    }

    private class ChannelEntry
    {
        public MixerChannel channel;
        public readonly string name;
        public List<SoundStage> listeners;
        public Reading reading;
        public ChannelEntry(string nameToUse) {
            name = nameToUse;
            channel = new MixerChannel(name);
            listeners = new List<SoundStage>();
            reading = new Reading(channel);
        }
    }

    public bool useThreadedProcessing;

    private bool isEnabled;
    private bool gameSoundIsInitialized = false;
    private Dictionary<string, ChannelEntry> channels = new Dictionary<string, ChannelEntry>(); 
    private CResizableContainer<float> buffer = new CResizableContainer<float>();
    private string mixerName;
    private ErrorCodes errorCode = ErrorCodes.Disabled;
    private Stopwatch watch = new Stopwatch();
    public bool doReads = false;
    public float readingFilterCoeff = 0.99f;

    /// <summary>
    /// Per-channel meter values, written by the audio callback when doReads is set; the smoothed
    /// peaks are kept squared.
    /// </summary>
    public class Reading {
        public float meanLeftAverage;
        public float meanRightAverage;
        public float smoothedSquarePeakLeft;
        public float smoothedSquarePeakRight;
        public string channelName;
        public float sampleFrames;
        public double processingTime;
        public readonly MixerChannel channelReference;

        public Reading(MixerChannel channel) {
            channelName = channel.getName();
            channelReference = channel;
            meanLeftAverage = meanRightAverage =
            smoothedSquarePeakLeft = smoothedSquarePeakRight = 0f;
        }

        /// <summary>
        /// Takes the square root of the larger squared peak to get back an amplitude (a squared
        /// peak of 0.25 gives 0.5) and converts that with fractionToDB.
        /// </summary>
        public float getMaxDBReadingForChannels() {
            var coeff = Math.Sqrt(Math.Max(smoothedSquarePeakLeft, smoothedSquarePeakRight));
            return (float)MathExt.fractionToDB(coeff);
        }
    }

    void Start()
    {
        errorCode = ErrorCodes.Disabled;
        mixerName = "Default mixer name";
        // Until the game reports it is loaded, the audio callback only sets SoundSystemIsLoading
        // and adds nothing to the output.
        GameState.instance().onGameIsLoaded += () => gameSoundIsInitialized = true;
    }

    public void setIsEnabled(bool toggle) {
        isEnabled = (toggle);
    }

    public void setName(string newName) {
        mixerName = (newName);
    }

    public string getName() {
        return mixerName;
    }

    public ErrorCodes getCurrentError() {
        return errorCode;
    }

    /// <summary>
    /// Creates the channel on first request, so callers use this both to look up and to register
    /// channels; addListenerForChannel throws unless it has been called first.
    /// </summary>
    public MixerChannel getChannel(string name) {
        lock (channels) {
            if (channels.ContainsKey(name)) {
                return channels[name].channel;
            }

            channels.Add(name, new ChannelEntry(name));
            return channels[name].channel;
        }
    }

    public void removeListenerForChannel(string name, SoundStage s) {
        lock (channels) {
            if (channels.ContainsKey(name)) {
                channels[name].listeners.RemoveAll(i => i == s);
            }
        }
    }

    public bool addListenerForChannel(string name, SoundStage s) {
        lock (channels) {
            if (!channels.ContainsKey(name)) {
                throw new ArgumentException("No such mixer channel: " + name);
            }
            channels[name].listeners.Add(s);

            return true;
        }
    }

    public void removeChannel(string name) {
        lock (channels) {
            if (channels.ContainsKey(name) && channels[name] != null) channels.Remove(name);
        }
    }

    /// <summary>
    /// Returns right after removing, because the dictionary is being enumerated and cannot be
    /// iterated further once it has changed.
    /// </summary>
    public void removeChannel(MixerChannel channel) {
        lock (channels) {
            foreach (var c in channels) {
                if (c.Value.channel == channel) {
                    channels.Remove(c.Key);
                    return;
                }
            }
        }
    }

    public List<Reading> getReadings() {
        var list = new List<Reading>();
        foreach (var c in channels) {
            list.Add(c.Value.reading);
        }
        return list;
    }

    public void enableMixerMeasurements(bool toggle) {
        doReads = toggle;
    }

    /// <summary>
    /// The checks run in order; the first one that fails sets errorCode and leaves data untouched.
    /// Only two channels are accepted, matching the left/right pairs that the metering loop reads.
    /// </summary>
    public void OnAudioFilterRead(float[] data, int nChannels) {
        if (!gameSoundIsInitialized) {
            errorCode = ErrorCodes.SoundSystemIsLoading;
            return;
        }

        if (!isEnabled) {
            errorCode = ErrorCodes.Disabled;
            return;
        }

        if (nChannels != 2) {
            errorCode = ErrorCodes.UnsupportedNumberOfChannels;
            return;
        }

        if (useThreadedProcessing) {
            errorCode = ErrorCodes.ThreadingError;
            return;
        }

        errorCode = ErrorCodes.None;
        // The scratch buffer is shared by all channels and cleared before each one, so every
        // channel starts from silence and never hears the previous channel's output.
        buffer.ensureSize(data.Length);


        lock (channels) {
            double elapsedTime = 0.0;
            foreach (var channelPair in channels) {
                var channelEntry = channelPair.Value;
                if (doReads) {
                    watch.Reset();
                    watch.Start();
                }

                var localBuffer = buffer.getData();
                Array.Clear(localBuffer, 0, data.Length);
                channelEntry.channel.process(localBuffer, data.Length / nChannels, nChannels, true);

                if (doReads) {
                    // Time is read right after the channel's processing, so processingTime leaves
                    // out the metering loop below.
                    elapsedTime = watch.Elapsed.TotalMilliseconds;

                    float localSquarePeakLeft = channelEntry.reading.smoothedSquarePeakLeft;
                    float localSquarePeakRight = channelEntry.reading.smoothedSquarePeakRight;

                    float left, right, leftSquared, rightSquared;
                    for (int i = 0; i < data.Length; i += nChannels) {
                        left = localBuffer[i];
                        right = localBuffer[i + 1];
                        leftSquared = left * left;
                        rightSquared = right * right;

                        // A louder sample replaces the squared peak at once; otherwise the peak
                        // decays by readingFilterCoeff per frame, so 0.25 falls to 0.2475 after
                        // one quiet frame at 0.99.
                        if (leftSquared > localSquarePeakLeft) {
                            localSquarePeakLeft = leftSquared;
                        } else {
                            localSquarePeakLeft *= readingFilterCoeff;
                        }

                        if (rightSquared > localSquarePeakRight) {
                            localSquarePeakRight = rightSquared;
                        } else {
                            localSquarePeakRight *= readingFilterCoeff;
                        }

                        data[i] += left;
                        data[i + 1] += right;
                    }

                    channelEntry.reading.smoothedSquarePeakLeft = localSquarePeakLeft;
                    channelEntry.reading.smoothedSquarePeakRight = localSquarePeakRight;
                    channelEntry.reading.processingTime = elapsedTime;
                    channelEntry.reading.sampleFrames = data.Length / nChannels;
                } else {
                    for (int i = 0; i < data.Length; ++i) {
                        data[i] += localBuffer[i];
                    }
                }

                // Listeners get the channel's mix after it has been added to data, so changes they
                // make to the buffer do not reach the output.
                foreach (var stage in channelPair.Value.listeners) {
                    stage.process(localBuffer, data.Length / nChannels, nChannels, true);
                }
            }
        }
    }
}
}
