using Five;
using UnityEngine.Events;

namespace Water
{
	/// <summary>
	/// The challenges tutorial (scene "TutorialChallenges").
	/// </summary>
	public class TutorialChallengesController : SceneSingleton<TutorialChallengesController>
	{
		public UnityEvent onSkip = new UnityEvent();

		/// <summary>
		/// The Skip button.
		/// </summary>
		public void Skip()
		{
			onSkip.Invoke();
		}
	}
}
