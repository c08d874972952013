using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water.Flows.Views
{
	/// <summary>
	/// The screen of a game mode. GameController calls Initialize when the level starts and
	/// OnCompleted when the flow reports it completed.
	/// </summary>
	public abstract class BaseFlowView : MonoBehaviour
	{
		public virtual void Initialize()
		{
		}

		public virtual void OnCompleted()
		{
		}

		/// <summary>
		/// Plays the same level again, reloading the Game scene behind the fade.
		/// </summary>
		public virtual void Retry()
		{
			PanelFade.Show(() =>
			{
				AppController.Instance.ClearSpawnedObjects();
				SceneManager.UnloadSceneAsync("Game");
				GameController.SetGameInfo(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel);
				SceneManager.LoadScene("Game", LoadSceneMode.Additive);
			});
		}

		public void Home()
		{
			AppController.Instance.ClearSpawnedObjects();
			SceneManager.LoadScene("Main");
		}
	}
}
