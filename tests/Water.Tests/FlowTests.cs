/*
 * Plays event levels frame by frame through GameTest's DrawLine, Pour and Step to check how each
 * flow ends. Winter wins when every glass smiles and fails at once when a glass stops being
 * simulated. Valentine fails only when its pipes are empty and no drop remains. Any level fails
 * when its timer runs out. A failure from lost water raises WinterFlowView.retryCount, and a
 * timeout leaves it at 0.
 */
using System.Linq;
using UnityEngine;
using Water.Flows;
using Water.Flows.Views;
using Water.Items;
using Xunit;

namespace Water.Tests
{
	public class FlowTests : GameTest
	{
		[Fact]
		public void WinterFlow_IsInProgressUntilEveryGlassSmiles_WhileMovingWaterKeepsTheTimerUp()
		{
			LoadGame<WinterFlowView>("winter2018", "WinterFlow", 1);
			var game = GameController.Instance;
			// With a one-second simulation, the pouring below holds the remaining time at
			// SimulationMinResetDuration instead of letting it run down.
			game.simulationDuration = 1;
			var glass = Object.FindObjectsOfType<Glass>().Single();

			DrawLine();
			Assert.True(LevelController.Instance.IsSimulated);
			Pour(3);
			Assert.Equal(game.SimulationMinResetDuration, game.TimeRemaining);
			Assert.False(game.IsCompleted);
			Assert.True(((WinterFlow)game.Flow).IsGlassVolumeChanged);
			Assert.False(glass.IsSmiling);

			Pour(3);
			Assert.True(glass.IsSmiling);
			Assert.True(game.IsCompleted);
			Assert.True(LevelController.Instance.IsFinished);
		}

		[Fact]
		public void WinterFlow_FailsAtOnceWhenAGlassIsLost_AndCountsARetry()
		{
			LoadGame<WinterFlowView>("winter2018", "WinterFlow", 1);
			DrawLine();

			// Turning off the glass's physics body counts as a lost glass on the next step.
			Object.FindObjectsOfType<Glass>().Single().rb.simulated = false;
			Step();

			Assert.True(LevelController.Instance.IsFinished);
			Assert.False(GameController.Instance.IsCompleted);
			Assert.Equal(1, WinterFlowView.retryCount);
		}

		[Fact]
		public void ValentineFlow_FailsOnceTheWaterIsGone_NotWhileDropsRemain()
		{
			LoadGame<ValentineFlowView>("valentine2019", "ValentineFlow", 1);
			var flow = (ValentineFlow)GameController.Instance.Flow;
			DrawLine();
			// After 12 frames of 0.1 s the pipes are empty but drops still exist, so the level
			// stays open.
			Step(12);
			Assert.True(flow.IsAllPipeEmpty);
			Assert.False(LevelController.Instance.IsFinished);

			foreach (var drop in Object.FindObjectsOfType<WaterDrop>())
				Object.Destroy(drop.gameObject);
			Step();

			Assert.True(LevelController.Instance.IsFinished);
			Assert.False(GameController.Instance.IsCompleted);
			Assert.Equal(1, WinterFlowView.retryCount);
		}

		[Fact]
		public void Level_EndsWhenTimeRunsOut_WithTheWaterStillStanding()
		{
			LoadGame<WinterFlowView>("winter2018", "WinterFlow", 1);
			GameController.Instance.simulationDuration = 1;
			DrawLine();
			// After 1.1 s more than 2.5 s remain, so the timer was reset well above the one-second
			// simulationDuration.
			Step(11);
			Assert.True(GameController.Instance.TimeRemaining > 2.5f);
			Assert.False(LevelController.Instance.IsFinished);

			// A further 31 frames, 3.1 s, run the timer out.
			Step(31);

			Assert.True(LevelController.Instance.IsFinished);
			Assert.False(GameController.Instance.IsCompleted);
			Assert.Equal(0, WinterFlowView.retryCount);
		}
	}
}
