/*
 * Adds two live lines to the diagnostics overlay, and mirrors GameState's move and still events in
 * isMoving. Each frame it also smooths the gyro's user-acceleration magnitude and publishes it as
 * GlobalData.smoothedVelocity.
 */
using UnityEngine;

/**
* Detects if the player is moving and shows it in the diagnostics, and publishes the smoothed device acceleration.
*/
public class MovementDetection : MonoBehaviour {
    public Diagnostics d;

    private Vector3 vel;
    private Vector3 gyro;
    private float smoothed;
    private float vels;
    private bool isMoving = false;

    void Start() {
        // The lambdas read the fields each time the overlay draws, so they always show current
        // values.
        d.addDiagnostic(() => {
            return new Diagnostics.Message(Color.green, "vel.mag = " + vel);
        });
        d.addDiagnostic(() => {
            // Shows red while GameState reports the user as moving, and green otherwise.
            return new Diagnostics.Message(this.isMoving ? Color.red : Color.green, "gyro.mag" + GameState.instance().userMovementVelocity + " => " + this.isMoving);
        });

        GameState.instance().onUserMove += () => {
            this.isMoving = true;
        };
        GameState.instance().onUserStill += () => {
            this.isMoving = false;
        };
        
        Input.gyro.enabled = true;
    }

    void Update() {
        vel = Input.acceleration;
        gyro = Input.gyro.userAcceleration;

        // Smooths over about 0.8 s; vels carries SmoothDamp's rate state between frames.
        smoothed = Mathf.SmoothDamp(smoothed, gyro.magnitude, ref vels, 0.8f);
        GlobalData.instance().smoothedVelocity = smoothed;
    }
}
