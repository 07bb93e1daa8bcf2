/*
 * Moves three camera rig transforms each frame from the car's steer and throttle inputs, easing
 * each toward its target so the camera slides and swivels with steering and pitches against
 * throttle.
 */
using UnityEngine;

public class CameraJuice : MonoBehaviour
{
    public float slideRange = 1.0f;
	public float swivelRange = 6f;
	public float swingRange = 4f;

	public Transform slideRail;
	public Transform swivelPivot;
	public Transform swingPivot;

	public CarController car;
	private float slide;
	private float swivel;
	private float swing;


    void Update() {
		if (Input.GetKeyDown(KeyCode.Q)) {
			// Q mirrors the swivel direction by flipping the range's sign.
			swivelRange *= -1;
		}
		
		float slideTarget = car.steerInput * slideRange;
		float swivelTarget = car.steerInput * swivelRange;
		float swingTarget = -car.throttleInput * swingRange;

		// The lerp factors apply per frame, not per second: slide closes 40% of the gap each
		// frame, swivel 80% and swing 10%, so swing lags the most.
		slide = Mathf.Lerp(slide, slideTarget, 0.4f);
		swivel = Mathf.Lerp(swivel, swivelTarget, 0.8f);
		swing = Mathf.Lerp(swing, swingTarget, 0.1f);


		slideRail.localPosition = new Vector3( slide, 0f, 0f);
		swivelPivot.localEulerAngles = new Vector3( 0f, swivel, 0f);
		swingPivot.localEulerAngles = new Vector3( swing, 0f, 0f);
    }
}
