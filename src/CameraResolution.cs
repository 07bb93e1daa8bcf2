/*
 * Letterboxes or pillarboxes the attached camera to a 16:9 viewport whenever the window size
 * changes. Outside the editor, it also clears the whole screen to black before culling, so the
 * bars around the viewport are black.
 */
using UnityEngine;

public class CameraResolution : MonoBehaviour
{
    private int ScreenSizeX;
    private int ScreenSizeY;

    /// <summary>
    /// The cached size makes repeat calls return at once unless the width or height changed.
    /// </summary>
    private void RescaleCamera() {
		if (Screen.width == ScreenSizeX && Screen.height == ScreenSizeY) {
			return;
		}

		float targetaspect = 16.0f / 9.0f;
		float windowaspect = (float)Screen.width / Screen.height;
		float scaleheight = windowaspect / targetaspect;

		Camera camera = GetComponent<Camera>();

		// Example: a 4:3 window gives scaleheight 0.75, so the viewport is full width, 0.75 tall
		// and raised 0.125 from the bottom. Wider windows get a centred, narrower viewport
		// instead.
		if (scaleheight < 1.0f) {
			Rect rect = camera.rect;

			rect.width = 1.0f;
			rect.height = scaleheight;
			rect.x = 0;
			rect.y = (1.0f - scaleheight) / 2.0f;

			camera.rect = rect;
		} else {
			float scalewidth = 1.0f / scaleheight;

			Rect rect = camera.rect;

			rect.width = scalewidth;
			rect.height = 1.0f;
			rect.x = (1.0f - scalewidth) / 2.0f;
			rect.y = 0;

			camera.rect = rect;
		}
        ScreenSizeX = Screen.width;
        ScreenSizeY = Screen.height;
	}

	void OnPreCull() {
		if (Application.isEditor) return;

		// The rect is widened only for the clear and then restored, so rendering still uses the
		// letterboxed viewport.
		Rect savedRect = Camera.main.rect;

		Camera.main.rect = new Rect(0, 0, 1, 1);
		GL.Clear(true, true, Color.black);

		Camera.main.rect = savedRect;
	}
    private void Start()
    {
        RescaleCamera();
    }

    private void Update()
    {
        RescaleCamera();
    }

}
