/*
 * Applies one tire's force to the car's rigidbody each physics step. It sums four accelerations at
 * the tire's position: sideways slip cancellation, throttle along the tire's forward axis, braking
 * against the point velocity, and rolling resistance. Any amount beyond the traction limit is
 * compressed with diminishing returns, and the result is multiplied by the body's mass so it acts
 * as that acceleration. CarController writes the throttle and brake fields, and TireCosmetics
 * reads currentSkidStrength.
 */
using UnityEngine;

public class Tire : MonoBehaviour
{
    public string DEBUG;

    public Transform car;
    /// <summary>
    /// Taken from the car transform in Start, so force goes into the car's body rather than the
    /// tire's.
    /// </summary>
    private Rigidbody rb;

    public float TractionAccelLimit = 20f;
    public float resistence = 0.1f;
    public float currentThrottleAccel = 0f;
    public float currentBrake = 0f;
    public float currentSkidStrength = 0f;

    void FixedUpdate() {
        Vector3 totalAccel = Vector3.zero;

        totalAccel += GetSlideResistanceAccel();
        totalAccel += GetThrottleAccel();
        totalAccel += GetBrakingAccel();
        totalAccel += GetRollingResistanceAccel();

        DEBUG = totalAccel.magnitude + " -> ";
        totalAccel = ModifyForTractionLimits(totalAccel);
        DEBUG = totalAccel.magnitude + "";

        Vector3 totalForce = rb.mass * totalAccel;
        // Applying the force at the tire's position instead of the centre of mass also produces
        // torque, which is what turns the car.
        rb.AddForceAtPosition(totalForce, transform.position);
    }

    private Vector3 GetSlideResistanceAccel() {
        Vector3 actualVelocity = rb.GetPointVelocity(transform.position);

        // Velocity is split into a part along the tire's forward axis and a remainder, which is
        // the slip.
        Vector3 forwardPart = Vector3.Dot(actualVelocity, transform.forward) * transform.forward;
        Vector3 slidePart = -(actualVelocity - forwardPart);
        // Doubling pushes back at twice the slip speed; for example, 3 m/s sideways gives 6 m/s²
        // back toward the tire line before traction limiting.
        slidePart *= 2;

        DebugLine(slidePart, Color.cyan);

        return slidePart;
    }


    private Vector3 GetThrottleAccel() {
        Vector3 accel = currentThrottleAccel * transform.forward;
        DebugLine(accel, Color.green);
        return accel;
    }
    
    
    private Vector3 GetBrakingAccel() {
        Vector3 actualVelocity = rb.GetPointVelocity(transform.position);
        // Max picks the smaller magnitude, so braking deceleration is capped at 5 times the
        // current speed and fades near rest. Example: brake 20 at 2 m/s gives 10 m/s² against the
        // velocity. At zero velocity, normalized is zero and no braking applies.
        Vector3 accel = actualVelocity.normalized * Mathf.Max(-currentBrake, -5 * actualVelocity.magnitude);
        DebugLine(accel, Color.red);
        return accel;
    }
    
    
    private Vector3 GetRollingResistanceAccel() {
        // Rolling resistance is skipped while braking.
        if (currentBrake > 0) {
            return Vector3.zero;
        }
        Vector3 actualVelocity = rb.GetPointVelocity(transform.position);
        Vector3 forwardPart = Vector3.Dot(transform.forward, actualVelocity) * transform.forward;
        // Resistance is proportional to forward speed: with resistence 0.1, 10 m/s forward gives 1
        // m/s² backward.
        Vector3 frictionForce = -resistence * forwardPart;
        DebugLine(frictionForce, Color.magenta);
        return frictionForce;
    }

        
    private Vector3 ModifyForTractionLimits(Vector3 totalAccel) {
        if (totalAccel.magnitude < TractionAccelLimit) {
            currentSkidStrength = 0f;
            return totalAccel;
        }
        
        // The excess over the limit is split into bands of 10%, 30%, 30% and 30% of the limit plus
        // the rest, which keep 50%, 30%, 15%, 7% and 2%. Example with limit 20 and a raw total of
        // 30: the excess of 10 fills bands of 2, 6 and 2, giving 1 + 1.8 + 0.3 = 3.1, so the
        // magnitude becomes 23.1.
        float stage1 = totalAccel.magnitude - TractionAccelLimit;
        float stage2 = Mathf.Min(TractionAccelLimit/10, Mathf.Max(stage1, 0));
        float stage3 = Mathf.Min(3 * TractionAccelLimit/10, Mathf.Max(stage1 - TractionAccelLimit/10, 0));
        float stage4 = Mathf.Min(3 * TractionAccelLimit/10, Mathf.Max(stage1 - 4 * TractionAccelLimit/10, 0));
        float stage5 = Mathf.Min(3 * TractionAccelLimit/10, Mathf.Max(stage1 - 7 * TractionAccelLimit/10, 0));
        float stage6 = Mathf.Max(stage1 - TractionAccelLimit, 0);
        float newAccelMagnitude =
                (0.5f * stage2) +
                (0.3f * stage3) +
                (0.15f * stage4) +
                (0.07f * stage5) +
                (0.02f * stage6);

        Vector3 newTotalAccel = (totalAccel.normalized) * (newAccelMagnitude + TractionAccelLimit); 
        // Skid strength grows linearly with the excess, so 0.5 in the example above, and reaches 1
        // when the raw total is twice the limit.
        currentSkidStrength = Mathf.Min(1, stage1 / TractionAccelLimit);

        Vector3 excess = totalAccel - newTotalAccel;
        DebugLine(-excess, Color.yellow);
        return newTotalAccel;
    }


    private void DebugLine(Vector3 offset, Color color) {
        // Zero vectors are skipped, and lines are lifted 0.1 above the tire so they stay visible
        // above the ground.
        if (offset.magnitude == 0) {
            return;
        }
        Vector3 liftOffGround = Vector3.up * 0.1f;
        Debug.DrawLine(transform.position + liftOffGround,
                transform.position + offset + liftOffGround,
                color);
    }

    private void Start() {
        rb = car.GetComponent<Rigidbody>();
    }
}
