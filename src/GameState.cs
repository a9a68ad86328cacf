/*
 * Acts as a shared event hub and load sequencer, reached through instance(), which creates a
 * holder object if none exists. The first Update fires onLoad, which chains onGameLoad. After
 * that, the first audio block fires onAudioLoad and onAudioIsLoaded. The next Update then fires
 * onGameIsLoaded, which sets hasGameBeenLoaded. From then on, Update turns the player's physical
 * movement into onUserMove and onUserStill events and raises onUpdate, while the audio callback
 * advances the shared PlayHead. FixedUpdate raises onPrePhysics, and the ExtendedPhysics late
 * callback raises onPostPhysics.
 */
using UnityEngine;
using System;
using Blunt;
using Blunt.Utils;
using Blunt.Synthesis;

public class GameState : MonoBehaviour {
    public Player mainPlayer;


    public Vector3 playerVelocity;
    /// <summary>
    /// FixedUpdate copies the previously sampled velocity here before sampling a new one, so this
    /// lags the rigidbody by one physics step.
    /// </summary>
    public Vector3 playerVelocityInLastFixedUpdate;

    public delegate void GameEventAction();
    public GameEventAction onJump;
    public GameEventAction onAirborne; // grounded => airborne
    public GameEventAction onGrounded; // airborne => grounded
    public GameEventAction onDeath;
    public GameEventAction onRestart;
    public GameEventAction onPickup;
    public GameEventAction onWaterEntry; // entering water
    public GameEventAction onWaterExit; // leaving water

    public GameEventAction onQuietEntry; // enter silence (puzzle 2)
    public GameEventAction onQuietExit; // leave silence (puzzle 2)

    public GameEventAction onPuzzleEnter;
    public GameEventAction onPuzzleSolved;

    public GameEventAction onUserMove;
    public GameEventAction onUserStill;

    public enum State {
        StartMenu,
        Ingame,
        Highscore
    };

    public State currentGameState;

    /// <summary>
    /// Time.timeScale applied by pauseGame; with the default of 0 a pause freezes scaled time.
    /// </summary>
    public float pausedTimeScale;

    /// <summary>
    /// Handlers receive the scratch muteBuffer, sized to the current audio block, together with the
    /// channel count, rather than the output array itself.
    /// </summary>
    public event Action<float[], int> onMutedAudio;

    public GameEventAction onLoad;
    public GameEventAction onAudioLoad;
    public GameEventAction onAudioIsLoaded;
    public GameEventAction onExit;
    public GameEventAction onGameLoad;
    public GameEventAction onGameIsLoaded;

    public GameEventAction onGameMenu;
    public GameEventAction onGamePaused;
    public GameEventAction onGameResumed;
    public GameEventAction onGameStart;
    public GameEventAction onGameEnd;

    public GameEventAction onUpdate;

    public GameEventAction onPhysics;
    public GameEventAction onPostPhysics;
    public GameEventAction onPrePhysics;

    /// <summary>
    /// Only the first instance is kept; a later one is logged but stays alive. If instance() ran
    /// before a scene GameState woke, the scene one is the instance that gets logged.
    /// </summary>
    void Awake() {
        if (internalInstance != null) {
            if (!object.ReferenceEquals(this, internalInstance)) {
                Debug.Log("Error: More than one instance of GameState exists!");
            }
        } else {
            internalInstance = this;
        }
    }

    private static GameState internalInstance;

    private bool hasAudioBeenLoaded = false;

    private bool hasInitializersBeenRun = false;

    private bool gameIsPaused;

    private CResizableContainer<float> muteBuffer = new CResizableContainer<float>();

    /// <summary>
    /// Wires the built-in chains: a jump also raises onAirborne, onGameIsLoaded marks the game
    /// loaded, onGameStart resets the session, and onGameEnd switches to the highscore state.
    /// </summary>
    public GameState() {
        this.onJump += () => {
            if (this.onAirborne != null) {
                this.onAirborne();
            }
        };
        // onGameLoad is read when onLoad fires, so handlers added to it later are reached.
        this.onLoad += () => {
            if (this.onGameLoad != null) {
                this.onGameLoad();
            }
        };
        this.onGameIsLoaded += () => {
            // Setting this flag is what stops Update from firing onGameIsLoaded on every frame.
            this.hasGameBeenLoaded = true;
        };

        this.onGameStart += this.onGameStartInternal;
        this.onGameEnd += () =>
        {
            this.currentGameState = State.Highscore;
        };

        this.ph = new PlayHead();

        print("Game state initialized");
    }

    private GameObject initer;
    private PlayHead ph;

    /// <summary>
    /// Unlike instance(), this does not create the singleton, so a GameState must already exist
    /// when it is read.
    /// </summary>
    public static PlayHead audioPlayHead {
        get {
            return internalInstance.ph;
        }
    }
    /// <summary>
    /// Advances only from the audio callback once the game is loaded, so it stays at its start
    /// value until then.
    /// </summary>
    public float soundTime {
        get {
            return (float)this.ph.timeInSeconds;
        }
    }

    /// <summary>
    /// Empty component attached to the marker object that Update creates on its first frame.
    /// </summary>
    protected class InitializerEnd : MonoBehaviour {
        void Start() {
        
        }
    }

    /// <summary>
    /// Invokes e only if it is a GameEventAction; null or any other type does nothing.
    /// </summary>
    public static void signal<T>(T e) where T : class {
        if (e is GameEventAction) {
            GameEventAction a = e as GameEventAction;
            a();
        }
    }

    public static GameState instance() {
        if (internalInstance == null) {
            GameObject holder = new GameObject("Game State");
            internalInstance = holder.AddComponent<GameState>();
        }

        return internalInstance;
    }

    private bool hasGameBeenLoaded;

    /// <summary>
    /// Fires onGamePaused before the time scale changes, and saves the running scale so resumeGame
    /// can restore it; calls made while already paused do nothing.
    /// </summary>
    public void pauseGame() {
        if (!this.gameIsPaused) {
            if (this.onGamePaused != null) {
                this.onGamePaused();
            }
            this.currentTimeScale = Time.timeScale;
            Time.timeScale = this.pausedTimeScale;
            this.gameIsPaused = true;
        }
    }
    /// <summary>
    /// Restores the scale saved by pauseGame; calls made when not paused do nothing, which makes it
    /// harmless from onGameStartInternal.
    /// </summary>
    public void resumeGame() {
        if (this.gameIsPaused) {
            if (this.onGameResumed != null) {
                this.onGameResumed.Invoke();
            }
            Time.timeScale = this.currentTimeScale;
            this.gameIsPaused = false;
        }
    }

    /// <summary>
    /// Diagnostics averages frame time only while Time.timeScale equals this value, so frames spent
    /// paused are left out.
    /// </summary>
    public float currentTimeScale = 1f;
    private bool userIsMoving = false;
    /// <summary>
    /// The smoothed userVel is compared with this in both directions, once to start moving and once
    /// to stop.
    /// </summary>
    public float userMovementThreshold = 0.07f;

    /// <summary>
    /// Seconds since the last onGameStart, or 0 before loading. If the game has loaded but not
    /// started, timeAtGameStart is still 0 and this equals Time.time.
    /// </summary>
    public float gameTime {
        get {
            if (this.hasGameBeenLoaded) {
                return Time.time - this.timeAtGameStart;
            } else {
                return 0f;
            }
        }
    }

    public float userMovementVelocity {
        get {
            return this.userVel;
        }
    }

    public bool isUserPhysicallyMoving {
        get {
            return this.userIsMoving;
        }
    }

    public float gametimeDrift {
        get {
            return this.timeAtGameStart;
        }
    }


    private void onGameStartInternal() {
        this.timeAtGameStart = Time.time;
        this.numPickups = 0;
        this.currentGameState = State.Ingame;

        this.resumeGame();
    }

    private float timeAtGameStart;

    private int numPickups;

    // Update is called once per frame
    void Update() {
        // Runs once: it creates the marker object and fires onLoad. The flag set here also lets
        // OnAudioFilterRead begin its own loading.
        if (this.initer == null && !this.hasInitializersBeenRun) {
            this.initer = new GameObject("Game Initialization Check");
            this.initer.AddComponent<InitializerEnd>();
            this.hasInitializersBeenRun = true;
            if (this.onLoad != null) {
                onLoad();
            }
        }
        // Waits until the audio thread has reported loading. The constructor's handler keeps this
        // delegate non-null and sets hasGameBeenLoaded, so it fires only once.
        if (!this.hasGameBeenLoaded && this.hasInitializersBeenRun && this.hasAudioBeenLoaded) {
            Input.gyro.enabled = true;
            this.onGameIsLoaded();
        }

        Rigidbody2D rigid = mainPlayer != null ? mainPlayer.rigidbody2D : null;
        if (rigid != null) {
            this.playerVelocity = mainPlayer.rigidbody2D.velocity;
        }

        if (this.hasGameBeenLoaded) {
            float m = 0;
            // On iPhone, movement is the magnitude of the gyro's user acceleration; elsewhere it
            // is the absolute horizontal axis, which lies between 0 and 1.
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                Vector3 Accelerator = Input.gyro.userAcceleration;
                m = Accelerator.magnitude;
            }
            else {
                m = Mathf.Abs(Input.GetAxis("Horizontal"));
            }
            // Smooths over about 0.4 s; refUserVel carries SmoothDamp's rate state between frames.
            this.userVel = Mathf.SmoothDamp(this.userVel, m, ref this.refUserVel, 0.4f);

            // Hysteresis: a switch is allowed only 2 s after the previous one. For example, a move
            // at t = 10 cannot turn into still before t = 12. Because userTimeMove starts at 0,
            // the first switch can come after t = 2.
            if (Time.time > this.userTimeMove + 2f) {
                if (!this.userIsMoving && this.userVel > this.userMovementThreshold) {
                    this.userIsMoving = true;
                    this.userTimeMove = Time.time;

                    if (this.onUserMove != null) {
                        this.onUserMove();
                    }
                }
                else if (this.userIsMoving && this.userVel < this.userMovementThreshold) {
                    this.userIsMoving = false;
                    this.userTimeMove = Time.time;

                    if (this.onUserStill != null) {
                        this.onUserStill();
                    }
                }
            }

            if (this.onUpdate != null) {
                this.onUpdate();
            }
        }
    }

    /// <summary>
    /// Unity delivers OnAudioFilterRead only to scripts on an object with an audio source or
    /// listener, hence the added AudioSource.
    /// </summary>
    public void Start() {
        Blunt.Utils.ExtendedPhysics.instance().lateFixedUpdateCallback += this.postPhysics;
        this.gameObject.AddComponent<AudioSource>();
    }

    Vector3 newVelocity;

    /// <summary>
    /// Shifts last step's sample into playerVelocityInLastFixedUpdate before reading the current
    /// velocity, then raises onPrePhysics.
    /// </summary>
    public void FixedUpdate() {
        this.playerVelocityInLastFixedUpdate = this.newVelocity;
        Rigidbody2D rigid = mainPlayer != null ? mainPlayer.rigidbody2D : null;
        if (rigid != null) {
            this.newVelocity = mainPlayer.rigidbody2D.velocity;
        }

        if (this.onPrePhysics != null) {
            this.onPrePhysics();
        }
    }

    public void postPhysics() {
        if (this.onPostPhysics != null) {
            this.onPostPhysics();
        }
    }

    private float refUserVel;
    private float userVel;
    private float userTimeMove;

    /// <summary>
    /// Runs on the audio thread. The first block after onLoad refreshes EnvironmentTuning and fires
    /// both audio-load events. The flag is set afterwards, so these run once.
    /// </summary>
    public void OnAudioFilterRead(float[] data, int nChannels) {
        if (this.hasInitializersBeenRun) {
            // Keeps the scratch buffer at least as long as the incoming block before it is handed
            // to onMutedAudio.
            muteBuffer.ensureSize(data.Length);

            if (!this.hasAudioBeenLoaded) {
                // Here, we take the chance to load any fields that only change at the start of the game
                EnvironmentTuning.updateFields();

                if (this.onAudioLoad != null) {
                    this.onAudioLoad();
                }

                if (this.onAudioIsLoaded != null) {
                    this.onAudioIsLoaded();
                }

                this.hasAudioBeenLoaded = true;
            }

            if (this.hasGameBeenLoaded) {
                if (this.onMutedAudio != null) {
                    this.onMutedAudio(this.muteBuffer.getData(), nChannels);
                }

                // Advances by sample frames, not samples: 2048 interleaved floats with 2 channels
                // give 1024 frames.
                ph.advance(data.Length / nChannels);
            }
        }
    }
}
