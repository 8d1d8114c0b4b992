/*
 * Plays a real two-process game. HostProcess starts the built game in another folder and drives it
 * with stdin lines, while Joined runs this process's game frame by frame and joins the host's row
 * on port 17770. Every wait keeps both sides moving: Joined.Until and Pace run the local game, and
 * HostProcess.WaitFor runs local frames while it polls the host's show output. Checks read the
 * joined room directly and see the host only through its shown text.
 */
using System;
using System.Linq;
using GDF;
using Urho;
using Xunit;

namespace GDF_BeatYourBuddy.Tests
{
	/// <summary>Two starts of the game: a host in another process, and this one joining it.</summary>
	public class NetworkTests : IDisposable
	{
		public void Dispose() => Play.CloseNetwork();

		/// <summary>
		/// Gives null while no player of that name has arrived, which the Until conditions rely on.
		/// </summary>
		static instance_player player(room_lobby room, string name) =>
			room.GetInstancesByType(typeof(instance_player)).Cast<instance_player>().FirstOrDefault(p => p.Name == name);

		/// <summary>
		/// Gives an empty string when GetText2d yields null, so StartsWith checks do not throw
		/// before the text exists.
		/// </summary>
		static string text(room_lobby room, string name) => room.GetText2d(name)?.GetText() ?? "";

		[Fact]
		public void JoinedPlayerPlaysEveryStageWithTheHost()
		{
			using HostProcess host = new HostProcess("Anna", "Annas spel");
			room_lobby room = Joined.Join("Bob", "server:localhost:17770");
			Joined.Until(() => room.OwnPlayer != null && player(room, "Anna") != null, "both players");
			// Pace lets the names and colours stream in before they are read.
			Joined.Pace(300);
			Assert.Equal("Annas spel", text(room, "info1"));
			Assert.Equal("Anna", text(room, "speler0"));
			Assert.Equal("Bob", text(room, "speler1"));
			Assert.NotEqual(player(room, "Anna").PlayerColor, room.OwnPlayer.PlayerColor);
			// The host must show the joined player's colour after its name, so the colour has
			// reached the host as well.
			host.WaitFor("Text2d speler1 \"Bob\" #" + room.OwnPlayer.PlayerColor);
			Assert.True(player(room, "Anna").Position.Y > 0.5f, "the host's ball is streamed");

			// stage 2: the host changes the joined player's team and the credits
			host.Send("click button_nextStage");
			Joined.Until(() => room.CurrentGameStage == room_lobby.GameStages._2_ConfiguringGame, "stage 2");
			host.Send("wait 30", "click button_changeTeam1", "click button_credits");
			// One credits click on the host raises the credits from 1000 to 1200, and the joined
			// side must see it.
			Joined.Until(() => room.OwnPlayer.Team == 2 && room.OwnPlayer.Credits == 1200, "team 2 and 1200 credits");
			Joined.Pace(100);
			Assert.Equal("team 2", room.GetButton2d("button_changeTeam1").GetText2d().GetText());
			// Teams wrap after 4, so three more clicks take team 2 through 3 and 4 back to 1.
			host.Send("click button_changeTeam1", "wait 2", "click button_changeTeam1", "wait 2", "click button_changeTeam1");
			Joined.Until(() => room.OwnPlayer.Team == 1, "back in team 1");

			// stage 3: both buy
			host.Send("click button_nextStage");
			Joined.Until(() => room.CurrentGameStage == room_lobby.GameStages._3_BuyingBlocks, "stage 3");
			Joined.Pace(200);
			Play.Buy(room, typeof(instance_block_delete), 1);
			Play.Buy(room, typeof(instance_block), 1);
			Assert.Equal(2, room.OwnPlayer.BlocksLeft);
			Play.Frames(1, "click button_ready");
			// Eight Left presses bring the host's selection to the first type, as Play.Buy does.
			// The Right presses below count up to instance_block's index in the joined player's
			// list, which only works when both sides list the types in the same order.
			host.Send("key Left", "wait 2", "key Left", "wait 2", "key Left", "wait 2", "key Left", "wait 2", "key Left", "wait 2", "key Left", "wait 2", "key Left", "wait 2", "key Left", "wait 20");
			for (int i = 0; i < room.OwnPlayer.BoughtBlocks.Keys.ToList().IndexOf(typeof(instance_block)); i++) host.Send("key Right", "wait 20");
			// Two Up presses buy the host two plain blocks, one for each of its turns below.
			host.Send("key Up", "wait 2", "key Up", "wait 2", "click button_ready");

			// stage 4: turns on map 1, the host first
			Joined.Until(() => room.CurrentGameStage == room_lobby.GameStages._4_BuildingBlocks, "stage 4");
			Joined.Until(() => text(room, "info2").StartsWith("Anna mag een blok plaatsen ("), "Anna's turn");
			// The host picks a type with one scroll, places it at (-14, 0), then moves its mouse
			// off to (10, 15).
			host.Send("scroll 1", "wait 3", "mouse -14 0", "wait 3", "key MouseLeft", "wait 3", "mouse 10 15");
			Joined.Until(() => text(room, "info2").StartsWith("Bob mag een blok plaatsen ("), "Bob's turn");
			Assert.Contains(room.GetInstancesByType(typeof(instance_block), false), b => b.Position == new Vector3(-14, 0, 0));
			host.WaitFor("Text2d info2 \"Bob mag een blok plaatsen (");

			// The block's Id is kept so the host's show can be checked for it after the delete.
			uint hostsBlock = room.GetInstancesByType(typeof(instance_block), false).Single(b => b.Position == new Vector3(-14, 0, 0)).Id;
			Play.Pick(room, typeof(instance_block_delete));
			Play.Frames(1, "mouse -14 0");
			Play.Frames(1, "key MouseLeft");
			Joined.Until(() => !room.GetInstancesByType(typeof(instance_block), false).Any(b => b.Position == new Vector3(-14, 0, 0)), "the host's block gone");
			// At Anna's next turn, the host's show must no longer list that Id as an
			// instance_block.
			Assert.DoesNotContain("instance_block " + hostsBlock + " ", host.WaitFor("Text2d info2 \"Anna mag een blok plaatsen ("));
			Joined.Until(() => text(room, "info2").StartsWith("Anna mag een blok plaatsen") && !room.InstanceExists(typeof(instance_block_delete)), "Anna's second turn, the delete block gone");
			Joined.Pace(300);
			// Anna places again on the cleared spot at (-14, 0).
			host.Send("mouse -14 0", "wait 3", "key MouseLeft", "wait 3", "mouse 10 15");
			Joined.Until(() => text(room, "info2").StartsWith("Bob mag een blok plaatsen"), "Bob's second turn");
			Play.Pick(room, typeof(instance_block));
			Play.Frames(1, "mouse -13 1");
			Play.Frames(1, "key MouseLeft");
			// Bob's two bought blocks are now both used: the delete block and this plain block.
			Assert.Equal(0, room.OwnPlayer.BlocksLeft);
			// The host must list this block with owner 1 at (-13, 1, 0).
			host.WaitFor("instance_block " + room.GetInstancesByType(typeof(instance_block), false).Single(b => ((instance_block)b).IsMaster).Id + " owner 1 (-13, 1, 0)");

			// stage 5: the same timer and round on both sides; the host's round end respawns the joined player
			Play.Frames(1, "click button_ready");
			host.Send("click button_ready");
			Joined.Until(() => room.CurrentGameStage == room_lobby.GameStages._5_PlayingMaps, "stage 5");
			Joined.Pace(500);
			// Matching only up to "(11" lets the counts on the two sides differ in their last
			// digit.
			Assert.StartsWith("Team 1: Anna - Bob (11", text(room, "info2"));
			Assert.Equal("Ronde 1", text(room, "info1"));
			host.WaitFor("Text2d info2 \"Team 1: Anna - Bob (11");
			room.OwnPlayer.Position = new Vector3(10, 10, 0);
			Play.Frames(1, "click button_ready");
			host.Send("click button_ready");
			Joined.Until(() => text(room, "info1") == "Ronde 2", "round 2");
			Vector3 spawn = room.GetInstanceByType(typeof(instance_spawn)).Position;
			// A margin of 3 allows for the ball having moved after it was put back at the spawn.
			Assert.True((room.OwnPlayer.Position - spawn).LengthFast < 3, "respawned at " + room.OwnPlayer.Position);
			Assert.False(room.OwnPlayer.Ready);
			host.WaitFor("Text2d info1 \"Ronde 2\"");
		}

		[Fact]
		public void JoinIsRefusedWithoutAHostAndOnceTheHostIsInStage2()
		{
			room_lobby room = Joined.Join("Bob", "server:localhost:1111");
			Play.Frames(5);
			// No host listens on port 1111, so joining that row fails with this text.
			Assert.Equal("verbinding gewijgerd", text(room, "transitiontext"));
			// 5 + 54 = 59 frames keep the lobby; the 60th frame returns to the main menu.
			Play.Frames(54);
			Assert.Same(room, Game.CurrentRoom);
			Play.Frames(1);
			Play.Room<room_main>();

			using HostProcess host = new HostProcess("Anna", "Annas spel");
			host.Send("click button_nextStage");
			// Once the host has shown its stage 2 text, a new join is refused in the same way.
			host.WaitFor("spel instellen");
			room = Joined.Join("Bob", "server:localhost:17770");
			Play.Frames(5);
			Assert.Equal("verbinding gewijgerd", text(room, "transitiontext"));
			Play.Frames(55);
			Play.Room<room_main>();
		}

		[Fact]
		public void LeavingTakesThePlayerAwayAndClosingTheHostSendsTheJoinedGameBack()
		{
			using HostProcess host = new HostProcess("Anna", "Annas spel");
			string longName = "Bartholomeus van der Berg-Jansen de Tweede";
			room_lobby room = Joined.Join(longName, "server:localhost:17770");
			Joined.Until(() => room.OwnPlayer != null, "joined");
			// Only the first 32 characters reach the host, matching Multiplay.StringLength 32 in
			// Play.OpenMainMenu.
			host.WaitFor("Text2d speler1 \"" + longName.Substring(0, 32) + "\"");
			Play.Frames(2, "key Esc");
			Play.Room<room_main>();
			// The freed slot shows "-" on the host.
			host.WaitFor("Text2d speler1 \"-\"");

			room = Joined.Join("Bob", "server:localhost:17770");
			Joined.Until(() => room.OwnPlayer != null, "joined again");
			host.Send("key Esc");
			// Closing the host with Esc must bring the joined game back to the main menu within
			// Until's 15 seconds.
			Joined.Until(() => Game.CurrentRoom is room_main, "back in the main menu");
		}
	}
}
