using Water.Items;

namespace Water.Flows
{
	/// <summary>
	/// The rules of a game mode. GameController creates the flow named by the level's game class
	/// and asks it each frame how the level stands.
	/// </summary>
	public abstract class BaseFlow
	{
		public enum State
		{
			Progress,
			Completed,
			Failed
		}

		public virtual void OnInitialized()
		{
		}

		public virtual void OnItemSpawned(Item item)
		{
		}

		public virtual void OnSimulationStarted()
		{
		}

		public abstract State OnUpdate();

		public abstract string GetThumbnailPrefix();

		public abstract int GetStarReceived();
	}
}
