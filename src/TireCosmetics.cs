/*
 * Drives the visible wheels and skid effects from the two Tire physics components. It copies front
 * steering onto both front wheel pivots, spins all four wheels with body speed and drops a pair of
 * skid marks under each skidding axle. It also sets the skid audio volume and fires a big or small
 * skid effect based on the stronger skid. Everything runs in FixedUpdate, so one mark pair spawns
 * per physics step while skidding.
 */
using UnityEngine;
using ScrambleKit;

public class TireCosmetics : MonoBehaviour
{
    public AudioSource skidAudio;

    public Tire frontPhysics;
    public Tire backPhysics;

    public Transform skidMarkPrefab;

    public Transform frontLeft;
    public Transform frontRight;
    public Transform backLeft;
    public Transform backRight;

    public FXTrigger bigSkidSFX;
    public FXTrigger smallSkidSFX;

    private Rigidbody rb;

    void FixedUpdate() {
        SteerFronts();
        RotateWheels();
        LaySkidMarks(frontPhysics, frontLeft, frontRight);
        LaySkidMarks(backPhysics, backLeft, backRight);
        PlaySkidFX();
    }


    private void SteerFronts() {
        // All three Euler angles are doubled, so a physics tire yaw of 15 degrees shows as 30 on
        // the visible wheels.
        frontLeft.parent.localEulerAngles = 2 * frontPhysics.transform.localEulerAngles;
        frontRight.parent.localEulerAngles = 2 * frontPhysics.transform.localEulerAngles;
    }


    private void RotateWheels() {
        // Each wheel turns by speed × 360 degrees per second of fixed time, one full turn per unit
        // travelled; the right wheels spin with the opposite sign.
        frontLeft.Rotate(Vector3.right, rb.velocity.magnitude * 360f * Time.deltaTime);
        backLeft.Rotate(Vector3.right, rb.velocity.magnitude * 360f * Time.deltaTime);
        frontRight.Rotate(Vector3.right, -rb.velocity.magnitude * 360f * Time.deltaTime);
        backRight.Rotate(Vector3.right, -rb.velocity.magnitude * 360f * Time.deltaTime);
    }


    private void LaySkidMarks(Tire tirePhysics, Transform left, Transform right) {
        if (tirePhysics.currentSkidStrength == 0) {
            return;
        }
        
        // Both marks share a rotation built from the left wheel's point velocity.
        Quaternion yawRotation = Quaternion.LookRotation(rb.GetPointVelocity(left.position));
        Instantiate(skidMarkPrefab, onGround(left.position), yawRotation);
        Instantiate(skidMarkPrefab, onGround(right.position), yawRotation);
    }

    private Vector3 onGround(Vector3 v) {
        // Y is flattened to 0, so marks sit at world height zero.
        return new Vector3(v.x, 0f, v.z);
    }

    private void PlaySkidFX() {
        float skidStrength = Mathf.Max(frontPhysics.currentSkidStrength,
                                       backPhysics.currentSkidStrength);

        // No skid silences the skid audio.
        if (skidStrength == 0) {
            skidAudio.volume = 0;
            return;
        }

        // Volume starts at 0.3 for any skid and reaches 1 at full strength. Above 0.2 the big
        // effect fires instead of the small one, on every step the skid lasts.
        skidAudio.volume = 0.3f + 0.7f * Mathf.Clamp01(skidStrength);
        if (skidStrength > 0.2f) {
            bigSkidSFX.Trigger(transform);
        } else {
            smallSkidSFX.Trigger(transform);
        }
    }

    void Start() {
        // The Rigidbody is taken from the hierarchy root.
        rb = transform.root.GetComponent<Rigidbody>();
    }
}
