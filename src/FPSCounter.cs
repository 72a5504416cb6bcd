/*
 * Shows the average frame rate in the required Text component every updateInterval seconds,
 * coloured red below 10, yellow below 30 and green otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FPSCounter : MonoBehaviour
{
	public float updateInterval = 0.5f;

	private float accum; // Sum of all frames
	private int frames; // Per frame count
	private float timeleft; // Time left on current interval
	private Text txt;

	void Start()
	{
		txt = GetComponent<Text>();
		timeleft = updateInterval;
	}

	void Update()
	{
		timeleft -= Time.deltaTime;
		// Sums each frame's rate scaled by timeScale, so a paused game (timeScale 0) shows 0 FPS.
		accum += Time.timeScale / Time.deltaTime;
		++frames;

		if (timeleft <= 0.0)
		{
			float fps = accum / frames;
			string format = System.String.Format("{0:F2} FPS", fps);
			txt.text = format;

			if (fps < 10)
				txt.color = Color.red;
			else if (fps < 30)
				txt.color = Color.yellow;
			else
				txt.color = Color.green;

				timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
	}
}
