using System;
using Albeza;
using Five;
using UnityEngine;
using Water.Flows;
using Water.Flows.Views;

namespace Water
{
	/// <summary>
	/// Runs one level (scene "Game"): the flow named by the game class judges it and the view shows it.
	/// </summary>
	public class GameController : SceneSingleton<GameController>
	{
		private static string nextGameClass;
		private static long nextLevel;

		public static bool showHintOnRetry;

		[Header("Simulation (seconds)")]
		public float simulationDuration = 10f;
		public float simulationMinResetDuration = 3f;

		public BaseFlowView view;

		public string CurrentGameClass { get; private set; }
		public long CurrentLevel { get; private set; }
		public bool IsCompleted { get; private set; }
		public float TimeRemaining { get; set; }
		public BaseFlow Flow { get; private set; }

		public string LevelID
		{
			get { return CurrentGameClass + "_" + CurrentLevel; }
		}

		public float SimulationMinResetDuration
		{
			get { return simulationMinResetDuration; }
		}

		/// <summary>
		/// What the next Game scene plays.
		/// </summary>
		public static void SetGameInfo(string gameClass, long level)
		{
			nextGameClass = gameClass;
			nextLevel = level;
		}

		protected override void Awake()
		{
			base.Awake();
			CurrentGameClass = nextGameClass;
			CurrentLevel = nextLevel;
		}

		private void Start()
		{
			PanelFade.Hide();
			AlbezaController.Instance.EnableInput();

			Flow = (BaseFlow)Activator.CreateInstance(Type.GetType(typeof(BaseFlow).Namespace + "." + CurrentGameClass));
			Flow.OnInitialized();
			view.Initialize();
			foreach (var item in LevelController.Instance.Load(CurrentGameClass, CurrentLevel))
				Flow.OnItemSpawned(item);
		}

		/// <summary>
		/// While the simulation runs: a completed level shows its result, a failed one or one out of
		/// time just ends (the player retries through the view).
		/// </summary>
		private void Update()
		{
			var level = LevelController.Instance;
			if (!level.IsSimulated || level.IsFinished)
				return;

			TimeRemaining -= Time.deltaTime;
			var state = Flow.OnUpdate();
			if (state == BaseFlow.State.Completed)
			{
				IsCompleted = true;
				level.IsFinished = true;
				view.OnCompleted();
			}
			else if (state == BaseFlow.State.Failed || TimeRemaining <= 0)
			{
				level.IsFinished = true;
			}
		}

		/// <summary>
		/// Moving water keeps the level alive: the time left goes back up to the reset window.
		/// </summary>
		public void TryToResetSimulationTimer()
		{
			if (TimeRemaining < SimulationMinResetDuration)
				TimeRemaining = SimulationMinResetDuration;
		}
	}
}
