/*
 * When a Player-tagged object collides with this cone, fails the mission and plays the fail
 * effect, unless the mission is already decided; the cone removes itself once victory is reached.
 */
using UnityEngine;
using ScrambleKit;

public class FailCone : MonoBehaviour
{
    public FXTrigger failFX;

    void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.tag == "Player") {
            FailMission();
        }
    }

    private void FailMission() {
        // This guard keeps later hits from re-triggering the effect.
        if (Mission.isFailed() || Mission.isVictory()) {
            return;
        }

        Mission.Fail();
        failFX.Trigger(transform);
    }

    void Update() {
        if (Mission.isVictory()) {
            Destroy(gameObject);
        }
    }
}
