using Five;
using UnityEngine.Events;

namespace Water
{
	/// <summary>
	/// The challenges tutorial (scene "TutorialChallenges").
	/// </summary>
	public class TutorialChallengesController : SceneSingleton<TutorialChallengesController>
	{
		/// <summary>
		/// Invoked by the tutorial's Skip button.
		/// </summary>
		public UnityEvent onSkip = new UnityEvent();
	}
}
