using System;
using DG.Tweening;
using UnityEngine;

namespace Water
{
	/// <summary>
	/// A full-screen overlay that fades in to hide a change of screen and fades out after it. It
	/// belongs to no scene.
	/// </summary>
	public static class PanelFade
	{
		private const float Duration = 0.25f;
		private static CanvasGroup overlay;

		public static void Show(Action onShown)
		{
			Fade(1f, onShown);
		}

		public static void Hide(Action onHidden = null)
		{
			Fade(0f, onHidden);
		}

		private static void Fade(float alpha, Action onDone)
		{
			if (overlay == null)
			{
				overlay = new GameObject("PanelFade").AddComponent<CanvasGroup>();
				overlay.alpha = 0f;
			}
			overlay.DOFade(alpha, Duration).OnComplete(() =>
			{
				if (onDone != null)
					onDone();
			});
		}
	}
}
