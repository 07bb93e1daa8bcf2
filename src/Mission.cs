/*
 * Keeps the current scene's win or lose state behind a static instance so that cones and input can
 * query and set it. Whichever of Fail or Victory is called first decides the outcome. Each one
 * schedules a delayed scene load: a reload after 0.8 s on failure, or the next scene after 1.1 s
 * on victory.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class Mission : MonoBehaviour
{
    /// <summary>
    /// This is assigned in Start, and every static method reads it, so they rely on a Mission
    /// having started in the scene.
    /// </summary>
    public static Mission instance;
    public string victoryNextScene;

    private bool failed = false;
    private bool victory = false;

    public static void Fail() {
        // If already victorious, don't fail
        // If already failed, don't you dare fail twice!
        if (instance.failed || instance.victory) { return; }
        instance.failed = true;

        instance.ScheduleRestart();
    }

    public static void Victory() {
        if (instance.failed || instance.victory) { return; }
        instance.victory = true;

        instance.ScheduleAdvance();
    }

    public static bool isFailed() {
        return instance.failed;
    }

    public static bool isVictory() {
        return instance.victory;
    }

    void ScheduleRestart() {
        // Invoke finds the method by its name, so this string must match the method name exactly.
        Invoke("Restart", 0.8f);
    }

    void ScheduleAdvance() {
        Invoke("Advance", 1.1f);
    }

    void Restart() {
        // i dunno, reset everything
        DOTween.KillAll(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    void Advance() {
        DOTween.KillAll(false);
        SceneManager.LoadScene(victoryNextScene);
    }

    void Start() {
        instance = this;
    }
}
