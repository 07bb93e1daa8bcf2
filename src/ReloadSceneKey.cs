/*
 * Reloads the active scene by name when the configured key (R by default) is pressed, first
 * killing all DOTween tweens as Mission.Restart does.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class ReloadSceneKey : MonoBehaviour
{
    public KeyCode Key = KeyCode.R;

    void Update() {
        if (Input.GetKeyDown(Key)) {
            ReloadScene();
        }
    }

    void ReloadScene() {
        // restart the level, reset everything
        DOTween.KillAll(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
