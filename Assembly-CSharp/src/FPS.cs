using System;
using UnityEngine;
using UnityEngine.UI;

public class FPS : MonoBehaviour
{
    public float updateInterval = 0.5f;
    private float accum; // FPS accumulated over the interval
    private int frames; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
    private Text _text;
    private bool _enabled;

    private void Start()
    {
        _text = GetComponent<Text>();
        timeleft = updateInterval;
        _enabled = true;
    }

    private void Update()
    {
        if (!enabled)
        {
            return;
        }

        timeleft -= Time.deltaTime;
        // Averages the per-frame rates, scaled by timeScale, rather than frames over time. Frames
        // of 0.01 s and 0.03 s give (100+33.3)/2 ≈ 66.7, not 50. When timeScale is 0 it shows 0.
        accum += Time.timeScale/Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            var fps = accum/frames;
            var format = String.Format("{0:F2} FPS", fps);
            _text.text = "FPS " + format;
            // Colour bands: under 10 red, 10 up to 30 yellow, 30 and above green.
            if (fps < 10)
                _text.color = Color.red;
            else if (fps < 30)
                _text.color = Color.yellow;
            else
                _text.color = Color.green;



            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
