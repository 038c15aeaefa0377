/*
 * Scales the attached CanvasScaler by screen width relative to a 1334-pixel reference, and
 * publishes the object named CanvasMain through the static main field.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasHandler : MonoBehaviour
{
	private static float _scaleFactor;
	public static float ScaleFactor
	{
		get
		{
			if (_scaleFactor == 0)
			{
				// Computed once and cached, e.g. a 667-pixel-wide screen gives 0.5; a zero result
				// is recomputed on the next read.
				_scaleFactor = Screen.width / 1334f;
			}
			return _scaleFactor;
		}
	}

	public static CanvasHandler main = null;

	public CanvasScaler CanvasScaler { get; private set; }
	public Canvas Canvas { get; private set; }

	private void Awake()
	{
		if(name.Equals("CanvasMain"))
		{
			main = this;
			this.Canvas = GetComponent<Canvas>();
			this.CanvasScaler = GetComponent<CanvasScaler>();
		}
	}
	
	private void Start()
	{
		this.CanvasScaler = CanvasScaler ?? GetComponent<CanvasScaler>();
		// Multiplies rather than assigns, so the scaler's configured factor is kept as the base.
		CanvasScaler.scaleFactor *= ScaleFactor;
	}

	private void OnDestroy()
	{
		// Clears main only when the object being destroyed is the main canvas.
		if (main == this)
		{
			main = null;
		}
	}
}
