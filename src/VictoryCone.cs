/*
 * When a Player-tagged object touches this cone, declares victory and plays the victory effect,
 * but only while the mission is still undecided, so a failed run cannot then be won.
 */
using UnityEngine;
using ScrambleKit;

public class VictoryCone : MonoBehaviour
{
    public FXTrigger victoryFX;

    void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.tag == "Player") {
            Victory();
        }
    }

    private void Victory() {
        if (Mission.isFailed() || Mission.isVictory()) {
            return;
        }

        Mission.Victory();
        victoryFX.Trigger(transform);
    }
}
