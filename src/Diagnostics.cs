using UnityEngine;
using System;
using System.Collections.Generic;
using Blunt.Synthesis;
using Blunt.Sound;

/**
* Displays real-time diagnostics of the game, to enable fixing/optimization.
*/
public class Diagnostics : MonoBehaviour {

    private float deltaTime = 0.0f;

    public Mixer mainMixer;

    public struct Message {
        public Color color;
        public string msg;

        public Message(Color c, string m) {
            this.color = c;
            this.msg = m;
        }
    }

    private List<Func<Diagnostics.Message>> diagnostic = new List<Func<Diagnostics.Message>>();

    /// <summary>
    /// Adding the same delegate twice is ignored, so a diagnostic is never shown twice.
    /// </summary>
    public void addDiagnostic(Func<Diagnostics.Message> a) {
        if (!(this.diagnostic.Contains(a))) {
            this.diagnostic.Add(a);
        }
    }

    public void removeDiagnostic(Func<Diagnostics.Message> a) {
        this.diagnostic.Remove(a);
    }

    void Update() {
        if (Time.timeScale == GameState.instance().currentTimeScale) {
            // Exponential moving average with weight 0.1, so a single slow frame moves the readout
            // by only a tenth of the gap. Frames run while paused or at another time scale are
            // skipped so they do not skew it.
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        }
    }

    void OnGUI() {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        int fontHeight = h * 2 / 100;
        Rect rect = new Rect(0, 0, w, fontHeight);

        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = fontHeight;
        style.normal.textColor = new Color(0.0f, 1.0f, 0.0f, 1.0f);

        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        float audioLoad = 0.0f;
        if (this.mainMixer != null) {
            // Measurements are switched on from the first GUI pass, so readings only exist while
            // this overlay is drawn.
            this.mainMixer.enableMixerMeasurements(true);
            List<Mixer.Reading> audioReadings = this.mainMixer.getReadings();

            foreach (var read in audioReadings) {
                double sampleFrames = read.sampleFrames;
                double processingTimeInMs = read.processingTime;
                double rate = EnvironmentTuning.sampleRate;

                double load = this.timeToCPUUsage(processingTimeInMs, sampleFrames, rate);

                audioLoad += (float)load;
            }
        }

        string text = string.Format("{0:0.0} ms ({1:0.} fps) - {2:0.00}% core (audio)", msec, fps, audioLoad);

        GUI.Label(rect, text, style);

        // Each registered diagnostic takes one row below the timing line. Its delegate runs on
        // every GUI pass, so it must be cheap and must not throw.
        for (int i = 0; i < this.diagnostic.Count; ++i) {
            rect.y += fontHeight;
            Diagnostics.Message msg = this.diagnostic[i]();
            style.normal.textColor = msg.color;

            GUI.Label(rect, msg.msg, style);
        }
    }

    /// <summary>
    /// The mixer's reading is in milliseconds: time per sample frame multiplied by the sample rate
    /// gives milliseconds of processing per second of audio, and the factor 0.1 (a thousandth, then
    /// a hundred per cent) scales that to the displayed percentage. Example: 1 ms for 512 frames
    /// at 44100 Hz gives about 86 ms/s, shown as 8.6.
    /// </summary>
    private double timeToCPUUsage(double processingTime, double sampleFrames, double sampleRate) {
        double dspTime = processingTime / sampleFrames;
        double cpuTime = dspTime * sampleRate;
        double usage = 0.1 * cpuTime;

        return usage;
    }
}
