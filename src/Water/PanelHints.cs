/*
 * Writes AppController.Instance.Hints as text into balanceText at Start and on each later
 * UpdateBalance call.
 */
using Five;
using TMPro;

namespace Water
{
	/// <summary>
	/// Shows the hint balance.
	/// </summary>
	public class PanelHints : SceneSingleton<PanelHints>
	{
		public TextMeshProUGUI balanceText;

		private void Start()
		{
			UpdateBalance();
		}

		public void UpdateBalance()
		{
			balanceText.text = AppController.Instance.Hints.ToString();
		}
	}
}
