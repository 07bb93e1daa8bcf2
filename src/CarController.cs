/*
 * Turns input values written from outside into engine pitch, a bobbing chassis offset, front tire
 * yaw, and per-tire throttle and brake accelerations that the Tire components read in their own
 * physics step.
 */
using UnityEngine;

public class CarController : MonoBehaviour
{
    public AudioSource engineAudio;
    public float audioRange = 1f;

    public Transform Chassis;
    public float rumbleBase = 2f;
    public float rumbleRange = 2f;
    public float rumbleSize = 0.2f;

    public float throttleInput;
    public float brakeInput;
    public float steerInput;
    public float maxSteerAngle = 45f;
    public bool isFourWheelDrive = true;
    public float fullThrottleAccel = 10f;
    public float fullBrakeAccel = -20f;
    public Tire frontTire;
    public Tire backTire;

    void FixedUpdate() {
        // Pitch rises linearly with throttle: with audioRange 1, full throttle gives pitch 2.
        engineAudio.pitch = 1f + (audioRange * throttleInput);

		float rumbleSpeed = rumbleBase + rumbleRange * throttleInput;
		// The chassis bobs on a cosine whose frequency grows with throttle; the defaults give 2
		// rad/s at idle, 4 at full throttle and an amplitude of 0.2.
		float rumbleHeight = Mathf.Cos(Time.fixedTime * rumbleSpeed) * rumbleSize;
		Chassis.localPosition = new Vector3(0, rumbleHeight, 0);

		// Only yaw is driven; x and z are read back so any rotation on those axes is kept.
		frontTire.transform.localEulerAngles = new Vector3( frontTire.transform.localEulerAngles.x,
                                                            steerInput * maxSteerAngle,
                                                            frontTire.transform.localEulerAngles.z);

        backTire.currentThrottleAccel = throttleInput * fullThrottleAccel;
        if (isFourWheelDrive) {
            // The back tire always gets throttle, and the front one only in four-wheel drive.
            frontTire.currentThrottleAccel = throttleInput * fullThrottleAccel;
        }

        // CarInput drives brakeInput toward -1, and fullBrakeAccel is negative, so currentBrake
        // ends up positive while braking.
        frontTire.currentBrake = brakeInput * fullBrakeAccel;
        backTire.currentBrake = brakeInput * fullBrakeAccel;
    }
}
