/*
 * Places this object at the screen point offset from the camera centre by the current steer and
 * throttle, scaled by the gesture size CarInput supplies. It sits at a fixed distance from the
 * camera and turns to face it.
 */
using UnityEngine;

public class InputIndicator : MonoBehaviour
{
    public float throttleBrake;
    public float steer;
    public float maxGestureSize;
    public float distFromCamera = 2f;

    private void Update() {
        Vector3 cameraCenter = new Vector3(Camera.main.pixelWidth / 2f, Camera.main.pixelHeight / 2f, 0);
        // ScreenToWorldPoint reads the z component as depth in world units from the camera.
        Vector3 delta = new Vector3(steer * maxGestureSize, throttleBrake * maxGestureSize, distFromCamera);

        Vector3 screenPos = cameraCenter + delta;

        transform.position = Camera.main.ScreenToWorldPoint(screenPos);
        transform.LookAt(Camera.main.transform.position);
    }
}
