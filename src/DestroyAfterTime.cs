/*
 * Destroys its GameObject on the first frame on which at least lifetime seconds of scaled game
 * time have passed since Start.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
    public float lifetime;
    private float startTime;

    void Update() {
        if (TimeAlive() >= lifetime) {
            Destroy(gameObject);
        }
    }

    void Start() {
        startTime = Time.time;
    }

    float TimeAlive() {
        return Time.time - startTime;
    }
}
