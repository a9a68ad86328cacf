/*
 * Singleton, not a component, that holds the latest image-analysis results and the current music
 * piece, and raises events when either changes. Its constructor opens and starts the first webcam.
 */
using UnityEngine;
using Blunt;
using Blunt.ImageSignalTransforms;

/**
* Access point for webcam, major color information and output for next data step as well as current music piece.
*/
public class GlobalData {
  public delegate void EventAction();
  public EventAction onDataUpdate;
  public EventAction onMusicChange;

  public float smoothedVelocity;

  public float intensity;

  public int dominantImageFrequency;

  public ColourImageCoeffs1D imageSynthTexture;

  public FloatColour colourValueDeviations;
  
  public ColourComponent dominantColour;
  public int numHarmonics = 15;

  public float colourSaturation;

  public MusicEntry currentMusicPiece;

  /// <summary>
  /// Opened in the constructor, so the first instance() call starts the camera.
  /// </summary>
  public readonly WebCamTexture mainVideo;

  private static GlobalData internalInstance;

  private GlobalData() {
    // Needs at least one camera in WebCamTexture.devices. The size and frame rate are requests;
    // the log prints whatever size the texture reports right after Play.
    this.mainVideo = new WebCamTexture(WebCamTexture.devices[0].name);
    this.mainVideo.requestedFPS = 60;
    this.mainVideo.requestedWidth = 180;
    this.mainVideo.requestedHeight = 320;
    this.mainVideo.Play();

    Debug.Log("Globals: Loaded webcam " + WebCamTexture.devices[0].name + " at " + this.mainVideo.width + "x" + this.mainVideo.height);
  }

  public bool videoDidUpdate { 
    get { return this.mainVideo.didUpdateThisFrame; }
  }

  /// <summary>
  /// Callers invoke this after writing the analysis fields; MusicEntry listens here to switch
  /// rhythmic banks.
  /// </summary>
  public static void fieldsUpdated() {
      if (instance().onDataUpdate != null) {
          instance().onDataUpdate();
      }
  }

  /// <summary>
  /// Raises onMusicChange through the singleton, creating it and opening the camera if needed.
  /// </summary>
  public static void musicChanged() {
      if (instance().onMusicChange != null) {
          instance().onMusicChange();
      }
  }

  public static GlobalData instance() {
    if (internalInstance == null) {
      internalInstance = new GlobalData();
    }

    return internalInstance;
  }
}
