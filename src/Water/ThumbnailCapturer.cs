using System;
using System.Collections;
using UnityEngine;

namespace Water
{
	/// <summary>
	/// Captures the screen for a level's preview. There is no renderer here, so the capture is a
	/// blank screen-sized texture.
	/// </summary>
	public class ThumbnailCapturer : Singleton<ThumbnailCapturer>
	{
		/// <summary>
		/// Hands the texture over at the next frame, once the frame is drawn.
		/// </summary>
		public void Capture(Action<Texture2D> onCaptured)
		{
			StartCoroutine(CaptureCoroutine(onCaptured));
		}

		private IEnumerator CaptureCoroutine(Action<Texture2D> onCaptured)
		{
			yield return null;
			onCaptured(new Texture2D(Screen.width, Screen.height));
		}
	}
}
