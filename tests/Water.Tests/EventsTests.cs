/*
 * Checks the Events store. Progress is kept under SecurePrefs keys. An event completes once its
 * main counter reaches the target and stays completed. Start and end dates come from remote vars.
 * Unknown ids read zero, drop writes and resolve to dummy_event.
 */
using System;
using Five;
using Xunit;

namespace Water.Tests
{
	public class EventsTests : GameTest
	{
		[Fact]
		public void Progress_IsKeptInSecurePrefs_AndMainProgressCompletesAtTheTarget()
		{
			Assert.Equal(9f, Events.IncrementProgress("winter2018", "level", 9, true));
			Assert.Equal(9f, SecurePrefs.GetFloat(EventItem.EventProgressKey("winter2018", "level")));
			Assert.False(Events.IsCompleted("winter2018"));

			Events.IncrementProgress("winter2018", "bonus", 20, false);
			Assert.False(Events.IsCompleted("winter2018"));

			// Taking the main counter from 9 to 10 completes the event, while the 20 on the
			// non-main bonus counter did not.
			Events.IncrementProgress("winter2018", "level", 1, true);
			Assert.True(Events.IsCompleted("winter2018"));
			// Completion is stored on its own, so resetting the counter to 0 does not undo it.
			Events.GetEvent("winter2018").SetProgress("level", 0);
			Assert.True(Events.IsCompleted("winter2018"));
		}

		[Fact]
		public void Dates_ComeFromRemoteVars_AndEventsWithoutACollectionHaveNone()
		{
			Assert.Equal(new DateTime(2019, 2, 28, 0, 0, 0, DateTimeKind.Utc), Events.GetEvent("valentine2019").GetExpiredDate());
			Assert.Equal(new DateTime(2019, 4, 17, 0, 0, 0, DateTimeKind.Utc), Events.GetEvent("easter2019").GetStartDate());
			Assert.True(Events.GetEvent("easter2019").GetEventDuration() < TimeSpan.Zero);

			// A finish value of 3600 seconds after the Unix epoch gives 1970-01-01 01:00 UTC, as
			// the next assert reads.
			RemoteVars.Add("valentine", "finish", 3600L);
			Assert.Equal(new DateTime(1970, 1, 1, 1, 0, 0, DateTimeKind.Utc), Events.GetEvent("valentine2019").GetExpiredDate());
			Events.GetEvent("valentine2019").SetupRemoteVars();

			var dummy = Events.GetEvent("dummy_event");
			Assert.Equal(new DateTime(), dummy.GetStartDate());
			Assert.True(dummy.IsEventStarted());
		}

		[Fact]
		public void UnknownIds_ReadNothing_DropWrites_AndFallBackToTheFirstEvent()
		{
			Assert.Equal(0f, Events.IncrementProgress("summer", "level", 5, true));
			Events.CompleteEvent("summer");
			Assert.Equal(0f, Events.GetProgress("summer", "level"));
			Assert.False(Events.IsCompleted("summer"));
			Assert.Equal("dummy_event", Events.GetEvent("summer").id);
		}
	}
}
