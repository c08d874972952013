/*
 * Shows a challenge window in its own scene: Start punches its scale, Escape or Close unloads
 * sceneName, and Play opens Game at the next event level.
 */
using DG.Tweening;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
	public class EventChallengeController : SceneSingleton<EventChallengeController>
	{
		public RectTransform window;

		[Header("Created by Inspector")]
		public string eventId;
		public string gameClass;
		public string sceneName;

		private void Start()
		{
			window.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10).SetEase(Ease.OutBack);
		}

		private void Update()
		{
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				Close();
			}
		}

		public void Close()
		{
			SceneManager.UnloadSceneAsync(sceneName);
		}

		public void Play()
		{
			// The next level is the stored progress plus one, rounded to an int; for example,
			// progress 4 gives level 5.
			GameController.SetGameInfo(gameClass, Mathf.RoundToInt(Events.GetProgress(eventId, "level") + 1));
			MainController.Instance.LoadScene("Game");
			Close();
		}
	}
}
