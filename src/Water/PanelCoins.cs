/*
 * Sets the text from AppController's coins on Start and on each UpdateBalance call, such as when a
 * coin icon lands.
 */
using Five;
using TMPro;

namespace Water
{
	/// <summary>
	/// Shows the coin balance.
	/// </summary>
	public class PanelCoins : SceneSingleton<PanelCoins>
	{
		public TextMeshProUGUI balanceText;

		private void Start()
		{
			UpdateBalance();
		}

		public void UpdateBalance()
		{
			balanceText.text = AppController.Instance.Coins.ToString();
		}
	}
}
