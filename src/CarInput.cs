/*
 * Accumulates relative mouse motion into a virtual stick position clamped to a square around the
 * centre. It normalizes that position to steer and throttle in -1..1 and writes them into the
 * CarController and InputIndicator each frame. Holding either mouse button, or a won mission,
 * replaces throttle with an easing brake. The cursor is locked and hidden at start so mouse deltas
 * keep arriving.
 */
using UnityEngine;

public class CarInput : MonoBehaviour
{
    public string DEBUG;

    public float mouseSensitivity = 1f;
    public float mouseGestureScreenPortion = 0.7f;

    public InputIndicator inputIndicator;
    private CarController ctrl;

    private Vector2 virtualMousePos;
    private float smoothedSteerCtrl;
    private float smoothedThrottleBrake;
    private float rawSteerCtrl;
    private float rawThrottleBrake;
    private float maxGestureSize;


    void Update() {
        if (Input.GetKeyDown(KeyCode.Z)) {
            ResetInputCenter();
        }

        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }

        // Order matters: the gesture size is refreshed before the virtual position is normalized
        // against it.
        UpdateVirtualMouse();
        SetRawInputs();
        SmoothInputs();

        ctrl.steerInput = smoothedSteerCtrl;
        // Pulling back gives a negative value that clamps to zero throttle, so downward motion
        // alone never brakes.
        ctrl.throttleInput = Mathf.Clamp01(smoothedThrottleBrake);

        if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Mission.isVictory()) {
            // The brake eases 20% per frame toward -1 rather than jumping there, and releasing the
            // buttons resets it to zero at once.
            ctrl.brakeInput = Mathf.Lerp(ctrl.brakeInput, -1, 0.2f);
            ctrl.throttleInput = 0;
        } else {
            ctrl.brakeInput = 0;
        }

        inputIndicator.steer = smoothedSteerCtrl;
        inputIndicator.throttleBrake = smoothedThrottleBrake;
        inputIndicator.maxGestureSize = maxGestureSize;
    }


    /// <summary>
    /// This is a straight copy, so the smoothed values equal the raw ones.
    /// </summary>
    private void SmoothInputs() {
        smoothedSteerCtrl = rawSteerCtrl;
        smoothedThrottleBrake = rawThrottleBrake;
    }


    private void SetRawInputs() {
        // Example: at 1920x1080 with portion 0.7, maxGestureSize is 378, so x = 189 yields steer
        // 0.5.
        rawSteerCtrl = Mathf.Clamp(virtualMousePos.x, -maxGestureSize, maxGestureSize) / maxGestureSize;
        rawThrottleBrake = Mathf.Clamp(virtualMousePos.y, -maxGestureSize, maxGestureSize) / maxGestureSize;
    }


    private void UpdateVirtualMouse() {
        // The size is half of 70% of the shorter screen side by default, so it scales with
        // resolution. Clamping stops motion past the edge from accumulating, so reversing
        // direction responds immediately.
        maxGestureSize = mouseGestureScreenPortion * Mathf.Min(Screen.width, Screen.height) / 2;

        virtualMousePos += mouseSensitivity *
                           new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        virtualMousePos = new Vector2(Mathf.Clamp(virtualMousePos.x, -maxGestureSize, maxGestureSize),
                                      Mathf.Clamp(virtualMousePos.y, -maxGestureSize, maxGestureSize));
    }


    private void ResetInputCenter() {
        // Z recentres to neutral steer and zero throttle.
        virtualMousePos = Vector2.zero;
    }

    void Start() {
        ctrl = GetComponent<CarController>();
        Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
    }
}
