// The start. No engine runs here, so this does the engine's part and no more: it builds what each
// scene holds, sets the player's input, plays the physics (drops that leave the pipe fall into the
// glass below) and steps the frames. All game logic is the game's own.
//   dotnet run --project examples/EventLevel -- <winter2018|valentine2019|easter2019> [levels]
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Water;
using Water.Flows.Views;
using Water.Items;

const float Frame = 0.1f;
var events = new Dictionary<string, (string gameClass, Func<BaseFlowView> buildView)>
{
	{ "winter2018", ("WinterFlow", () => { var v = Engine.Build<WinterFlowView>(); v.eventId = "winter2018"; return v; }) },
	{ "valentine2019", ("ValentineFlow", () => { var v = Engine.Build<ValentineFlowView>(); v.eventId = "valentine2019"; return v; }) },
	{ "easter2019", ("ValentineFlow", () => { var v = Engine.Build<EasterFlowView>(); v.eventId = "easter2019"; return v; }) },
};
if (args.Length < 1 || !events.ContainsKey(args[0]))
{
	Console.WriteLine("usage: EventLevel <" + string.Join("|", events.Keys) + "> [levels]");
	return 2;
}
var eventId = args[0];
var (gameClass, buildView) = events[eventId];

PlayerPrefs.DeleteAll(); // a new device
const string popupScene = "EventChallenge";
SceneManager.Register("Main", () =>
{
	Engine.Build<MainController>();
	Engine.Build<PanelCoins>();
	Engine.Build<PanelHints>();
});
SceneManager.Register(popupScene, () =>
{
	var popup = Engine.Build<EventChallengeController>();
	popup.eventId = eventId;
	popup.gameClass = gameClass;
	popup.sceneName = popupScene;
});
SceneManager.Register("Game", () =>
{
	var view = buildView();
	((dynamic)view).buttonHintWatchAds.gameObject.AddComponent<Button>();
	var game = Engine.Build<GameController>();
	game.view = view;
	Engine.Build<LevelController>();
	Engine.Build<DrawController>();
	Engine.Build<PanelCoins>();
	Engine.Build<PanelHints>();
});

SceneManager.LoadScene("Main");
SceneManager.LoadScene(popupScene, LoadSceneMode.Additive);
Engine.Step(Frame);
var levels = args.Length > 1 ? int.Parse(args[1]) : (int)Events.GetEvent(eventId).targetValue;
EventChallengeController.Instance.Play();
Engine.Step(Frame);

for (int played = 0; played < levels && GameController.Instance != null; played++)
{
	var game = GameController.Instance;
	dynamic view = game.view;
	Engine.Step(Frame); // the level starts

	// The player draws a line.
	Input.mousePosition = new Vector3(-1, 2, 0);
	Input.SetMouseButton(0, true);
	Engine.Step(Frame);
	Input.mousePosition = new Vector3(1, 1, 0);
	Engine.Step(Frame);
	Input.SetMouseButton(0, false);
	Engine.Step(Frame);

	// The physics: each drop that leaves the pipe falls into the glass below it.
	var fallen = new HashSet<WaterDrop>();
	while (!game.IsCompleted && !LevelController.Instance.IsFinished)
	{
		foreach (var drop in UnityEngine.Object.FindObjectsOfType<WaterDrop>().Where(fallen.Add))
		{
			var glass = UnityEngine.Object.FindObjectsOfType<Glass>().OrderBy(g => Math.Abs(g.transform.position.x - drop.transform.position.x)).First();
			glass.gameObject.SendMessage("OnTriggerEnter2D", drop.GetComponent<Collider2D>());
		}
		Engine.Step(Frame);
	}

	// The result screen plays, then the player presses Next.
	for (int i = 0; i < 80; i++)
		Engine.Step(Frame);
	Console.WriteLine($"== {view.levelText.text}: {(game.IsCompleted ? "completed" : "failed")}, event progress {Events.GetProgress(eventId, "level")}/{Events.GetEvent(eventId).targetValue}, reward {(view.rewardText.gameObject.activeSelf ? view.rewardText.text : "grand prize")}");
	view.NextLevel();
	while (GameController.Instance == game && MainController.Instance == null)
		Engine.Step(Frame);
	Engine.Step(Frame);
	Console.WriteLine($"== coins {PanelCoins.Instance.balanceText.text}, hints {PanelHints.Instance.balanceText.text}, in use: "
		+ string.Join(", ", Enum.GetValues<Cosmetics.Type>().Select(t => t + " " + (Cosmetics.GetUsedItem(t) == "" ? "none" : Cosmetics.GetUsedItem(t)))));
}

if (MainController.Instance != null)
	Console.WriteLine($"== home: {MainController.Instance.objectsText.text}; event completed: {Events.IsCompleted(eventId)}");
return 0;
