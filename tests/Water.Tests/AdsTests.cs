/*
 * Checks rewarded ads through AlbezaController: the reward callback runs only while an ad is
 * ready, each shown ad logs one reward-view event, and the iOS SDK class registers a callbacks
 * object when its static constructor runs.
 */
using System.Runtime.CompilerServices;
using Albeza;
using UnityEngine;
using Xunit;

namespace Water.Tests
{
	public class AdsTests : GameTest
	{
		[Fact]
		public void RewardedAds_GoThroughMax_RewardOnlyWhenReady_AndAreLoadedAgainAfterEachShow()
		{
			var albeza = AlbezaController.Instance;
			var rewards = 0;
			Assert.True(albeza.IsRewardedAdAvailable);

			AppController.Instance.ShowRewardedAd(() => rewards++, "game");
			Assert.Equal(1, rewards);
			Assert.True(albeza.IsRewardedAdAvailable);
			Assert.Single(Lines("AppsFlyer trackRichEvent af_view_reward"));

			// A fresh random unit id has no ad loaded, so the second show must not pay and rewards
			// stays at 1.
			albeza.rewardedAdUnitId = System.Guid.NewGuid().ToString();
			Assert.False(albeza.IsRewardedAdAvailable);
			AppController.Instance.ShowRewardedAd(() => rewards++, "game");
			Assert.Equal(1, rewards);
		}

		[Fact]
		public void MaxSdkiOS_SetsItsCallbacksUpOnFirstUse()
		{
			Engine.Reset();
			Assert.True(MaxSdkBase.CallbacksObject == null);

			// Running the class constructor by hand stands for the first use of the type, since
			// Engine.Reset had left the callbacks object null.
			RuntimeHelpers.RunClassConstructor(typeof(MaxSdkiOS).TypeHandle);

			Assert.True(MaxSdkBase.CallbacksObject != null);
		}
	}
}
