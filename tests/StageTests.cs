/*
 * Takes a single hosted player from the lobby through configuring, buying, building and racing,
 * all in this process. toStage3, toStage4 and toStage5 build on one another, each buying or
 * placing a fixed set of blocks with Play.Buy, Play.Pick and place, so later tests inherit those
 * layouts. Timers are shortened by writing TimeLeft or BuildBlockTimeLeft on the instance_host. A
 * second builder is faked by adding an instance_player with another OwnerNetworkId to the room.
 */
using System;
using System.Linq;
using GDF;
using Urho;
using Xunit;

namespace GDF_BeatYourBuddy.Tests
{
	/// <summary>Stages 2 to 5 in a hosted game with one player.</summary>
	public class StageTests : IDisposable
	{
		public void Dispose() => Play.CloseNetwork();

		/// <summary>
		/// The host instance holds the stage timers that several tests set directly.
		/// </summary>
		static instance_host host(room_lobby room) => (instance_host)room.GetInstanceByType(typeof(instance_host));

		static room_lobby toStage3()
		{
			room_lobby room = Play.Host();
			// Each NextStage asserts that its stage arrived, so two calls end in stage 3.
			Play.NextStage(room, "button_nextStage");
			Play.NextStage(room, "button_nextStage");
			return room;
		}

		[Fact]
		public void ConfigureCountsTeamsMapsAndCredits()
		{
			room_lobby room = Play.Host();
			Play.NextStage(room, "button_nextStage");
			Button2d team = room.GetButton2d("button_changeTeam0");
			Assert.Equal("team 1", team.GetText2d().GetText());
			Assert.Equal("map 1", room.GetButton2d("button_changeMap0").GetText2d().GetText());

			// Three clicks take team 1 to team 4; the next click below wraps it back to 1.
			for (int i = 0; i < 3; i++) Play.Frames(1, "click button_changeTeam0");
			Play.Frames(1);
			Assert.Equal("team 4", team.GetText2d().GetText());
			Play.Frames(2, "click button_changeTeam0", "click button_changeMap0");
			Assert.Equal("team 1", team.GetText2d().GetText());
			// The map click moves the player to map 2.
			Assert.Equal(2, room.OwnPlayer.Map);

			// Five clicks raise 1000 by 200 each to 2000; two more end at 200, so the amount wraps
			// after 2000.
			for (int i = 0; i < 5; i++) Play.Frames(1, "click button_credits");
			Play.Frames(1);
			Assert.Equal("credits: 2000", room.GetText2d("info3").GetText());
			Play.Frames(2, "click button_credits");
			Assert.Equal("credits: 200", room.GetText2d("info3").GetText());
			Assert.Equal(200, room.OwnPlayer.Credits);

			Play.NextStage(room, "button_nextStage");
		}

		[Fact]
		public void BuyShowsTheRowMovesTheSelectionAndBuysWhileCreditsLast()
		{
			room_lobby room = toStage3();
			Play.Frames(1);
			// Stage 3 shows a row of 8 blocks for sale, and the cost text follows the selected
			// one.
			Assert.Equal(8, room.GetInstancesByType(typeof(instance_block)).Length);
			Type first = room.OwnPlayer.BoughtBlocks.Keys.First();
			instance_block firstBlock = (instance_block)room.GetInstanceByType(first, false);
			Assert.Equal(firstBlock.CreditCost.ToString(), room.GetText2d("text_cost").GetText());

			float x = firstBlock.X;
			Play.Frames(10, "key Right");
			// Ten frames after one Right press, the row has slid 1.5 units to the left, onto the
			// second type.
			Assert.Equal(x - 1.5f, firstBlock.X, 3);
			Type second = room.OwnPlayer.BoughtBlocks.Keys.ElementAt(1);
			int cost = ((instance_block)room.GetInstanceByType(second, false)).CreditCost;
			Assert.Equal(cost.ToString(), room.GetText2d("text_cost").GetText());

			Play.Frames(2, "key Up");
			Assert.Equal(1000 - cost, room.OwnPlayer.Credits);
			Assert.Equal("1", room.GetText2d("text_amount").GetText());
			Play.Frames(2, "hold LShift", "key Up");
			Play.Frames(2, "release LShift");
			// Shift with Up buys as many as the credits allow, capped at 6 in all. With a cost of
			// 300, 1000 / 300 = 3 blocks are bought and 100 credits remain.
			int bought = Math.Min(6, 1000 / cost);
			Assert.Equal(bought, room.OwnPlayer.BoughtBlocks[second]);
			Assert.Equal(1000 - bought * cost, room.OwnPlayer.Credits);
			Assert.Equal("credits: " + (1000 - bought * cost), room.GetText2d("info3").GetText());

			Play.Frames(2, "key Down");
			// Down sells one back, lowering both the count for the type and BlocksLeft.
			Assert.Equal(bought - 1, room.OwnPlayer.BoughtBlocks[second]);
			Assert.Equal(bought - 1, room.OwnPlayer.BlocksLeft);

			Play.NextStage(room, "button_ready");
			// Moving to stage 4 clears the Ready flag that the button set.
			Assert.True(room.OwnPlayer.Ready == false);
		}

		[Fact]
		public void BuyEndsWhenTheTimeRunsOut()
		{
			room_lobby room = toStage3();
			// With one unit of time left, stage 3 must end on its own within UntilStage's 200
			// frames.
			host(room).TimeLeft = 1;
			Play.UntilStage(room, room_lobby.GameStages._4_BuildingBlocks);
		}

		/// <summary>Aims at the point and clicks; returns whether a block was placed.</summary>
		static bool place(room_lobby room, float x, float y)
		{
			// A placement counts only if exactly one block was spent.
			int before = room.OwnPlayer.BlocksLeft;
			Play.Frames(1, "mouse " + x + " " + y);
			// The click gets 12 frames before the count is read.
			Play.Frames(12, "key MouseLeft");
			return room.OwnPlayer.BlocksLeft == before - 1;
		}

		static room_lobby toStage4()
		{
			room_lobby room = toStage3();
			// 2 + 1 + 2 + 1 = 6 blocks, the count that the build text starts from.
			Play.Buy(room, typeof(instance_block), 2);
			Play.Buy(room, typeof(instance_block_anchor), 1);
			Play.Buy(room, typeof(instance_block_magnet), 2);
			Play.Buy(room, typeof(instance_block_delete), 1);
			Play.NextStage(room, "button_ready");
			return room;
		}

		[Fact]
		public void BuildPlacesOnlyWhereTheRulesAllow()
		{
			room_lobby room = toStage4();
			Play.Frames(1);
			Assert.Equal("6 blokken over", room.GetText2d("info3").GetText());
			Assert.StartsWith("Henk mag een blok plaatsen", room.GetText2d("info2").GetText());

			instance_block preview = Play.Pick(room, typeof(instance_block));
			Play.Frames(1, "mouse -13.6 0.3");
			// The preview snaps to whole units, so (-13.6, 0.3) gives (-14, 0).
			Assert.Equal(new Vector3(-14, 0, 0), preview.Position);
			Assert.False(place(room, -16, 0), "over a wall");
			Assert.False(place(room, -20, 1), "closer than 5 to the spawn");
			Assert.False(place(room, 0, 10), "next to nothing");
			Assert.True(place(room, -14, 0));
			Assert.False(place(room, -14, 0), "over a block");
			Assert.True(place(room, -13, 1));
			// Two placements leave 6 - 2 = 4 blocks.
			Assert.Equal("4 blokken over", room.GetText2d("info3").GetText());

			Play.Pick(room, typeof(instance_block_anchor));
			// An anchor may go at (0, 10), where a plain block was refused.
			Assert.True(place(room, 0, 10));

			Play.Pick(room, typeof(instance_block_magnet));
			Assert.True(place(room, -12, 1));
			Assert.False(place(room, -11, 1), "a magnet closer than 6 to another");
			Assert.True(place(room, 1, 10));

			instance_block delete = Play.Pick(room, typeof(instance_block_delete));
			Play.Frames(2, "key MouseRight");
			// A right click turns the preview by 90.
			Assert.Equal(90, delete.Rotation);
			Assert.False(place(room, 5, 5), "a delete block over no block");
			Assert.True(place(room, 0, 10));
			// The delete block placed on the anchor removes it, and 30 frames later the delete
			// block itself is gone.
			Assert.False(room.InstanceExists(typeof(instance_block_anchor)));
			Play.Frames(30);
			Assert.False(room.InstanceExists(typeof(instance_block_delete)));

			Play.NextStage(room, "button_ready");
		}

		[Fact]
		public void BuildTurnsPassOnPlacementAndWhenTheTurnTimeRunsOut()
		{
			room_lobby room = toStage3();
			Play.Buy(room, typeof(instance_block), 2);
			Play.NextStage(room, "button_ready");
			// a second builder on map 1, as a joined player's copy arrives
			instance_player other = new instance_player(99) { OwnerNetworkId = 1 };
			room.Add(other, new Vector3(0, 20, 0));
			other.Name = "Kees";
			other.BlocksLeft = 2;
			instance_host hostInstance = host(room);
			Play.Frames(1);
			Assert.Same(room.OwnPlayer, hostInstance.GetPlayerOnTurnObject(1));

			Play.Pick(room, typeof(instance_block));
			Assert.True(place(room, -14, 0));
			Assert.Same(other, hostInstance.GetPlayerOnTurnObject(1));
			// The turn passes on the host's placement, and the label shows Kees's turn time of 9
			// seconds.
			Assert.Equal("Kees mag een blok plaatsen (9s)", room.GetText2d("info2").GetText());
			Assert.False(place(room, -13, 0), "not on turn");

			// Lowering Kees's count by one, as one of his placements would, hands the turn back.
			other.BlocksLeft = 1;
			Play.Frames(1);
			Assert.Same(room.OwnPlayer, hostInstance.GetPlayerOnTurnObject(1));
			hostInstance.BuildBlockTimeLeft = 0;
			Play.Frames(1);
			Assert.Same(other, hostInstance.GetPlayerOnTurnObject(1));
			// Forcing the turn time to 0 passes the turn and restarts the time at 599.
			Assert.Equal(599, hostInstance.BuildBlockTimeLeft);

			// a third builder without blocks neither spins the turns nor stops the turn time,
			// and on turn passes it on to the one builder left with blocks
			room.Add(new instance_player(98) { OwnerNetworkId = 2 }, new Vector3(0, 20, 0));
			Play.Frames(5);
			Assert.Same(other, hostInstance.GetPlayerOnTurnObject(1));
			// Five frames count the turn time down by one each, from 599 to 594, so the blockless
			// builder does not stop it.
			Assert.Equal(594, hostInstance.BuildBlockTimeLeft);
			room.OwnPlayer.BlocksLeft = 0;
			Play.Frames(3);
			// With the own player out of blocks, the turn stays with the one builder who has some.
			Assert.Same(other, hostInstance.GetPlayerOnTurnObject(1));
		}

		[Fact]
		public void BuildEndsWhenTheTimeRunsOut()
		{
			room_lobby room = toStage4();
			host(room).TimeLeft = 1;
			Play.UntilStage(room, room_lobby.GameStages._5_PlayingMaps);
		}

		static room_lobby toStage5()
		{
			room_lobby room = toStage3();
			// The four types bought here are placed below, at the spots PlacedBlocksActOnTheBall
			// tests: jump at (-14, 0), explosion at (-13, 1), anchor at (0, 10) and a plain block
			// at (1, 10).
			Play.Buy(room, typeof(instance_block_jump), 1);
			Play.Buy(room, typeof(instance_block_explosion), 1);
			Play.Buy(room, typeof(instance_block_anchor), 1);
			Play.Buy(room, typeof(instance_block), 1);
			Play.NextStage(room, "button_ready");
			Play.Pick(room, typeof(instance_block_jump));
			Assert.True(place(room, -14, 0));
			Play.Pick(room, typeof(instance_block_explosion));
			Assert.True(place(room, -13, 1));
			Play.Pick(room, typeof(instance_block_anchor));
			Assert.True(place(room, 0, 10));
			Play.Pick(room, typeof(instance_block));
			Assert.True(place(room, 1, 10));
			Play.NextStage(room, "button_ready");
			Play.Frames(1);
			return room;
		}

		[Fact]
		public void RaceScoresTheFinishAndStartsTheNextRound()
		{
			room_lobby room = toStage5();
			instance_host hostInstance = host(room);
			instance_player player = room.OwnPlayer;
			Vector3 spawn = room.GetInstanceByType(typeof(instance_spawn)).Position;
			Assert.Equal("Team 1: Henk (119)", room.GetText2d("info2").GetText());
			Assert.Equal("Map 1: Henk", room.GetText2d("info3").GetText());
			Assert.Equal("Ronde 1", room.GetText2d("info1").GetText());
			Assert.True(player.Active);
			// All four placed blocks are displayed during the race.
			Assert.Equal(4, room.GetInstancesByType(typeof(instance_block)).Count(b => ((instance_block)b).Display));

			player.Position = room.GetInstanceByType(typeof(instance_finish)).Position;
			int timeLeft = hostInstance.TimeLeft;
			Play.Frames(1);
			// Reaching the finish scores the time left as read just before that frame.
			Assert.Equal(timeLeft, player.Score);
			Play.Frames(1);
			Assert.Equal("Ronde 2", room.GetText2d("info1").GetText());
			Assert.Equal(spawn, player.Position);
			// The next round restarts the timer at 3600, already counted one frame down to 3599.
			Assert.Equal(3600 - 1, hostInstance.TimeLeft);

			player.Position = new Vector3(5, 5, 0);
			// Backspace sends the ball back to the spawn.
			Play.Frames(1, "key Backspace");
			Assert.Equal(spawn, player.Position);
			// One frame at -0.1 from y -29.99 reaches about -30.09, which also respawns the ball.
			player.Position = new Vector3(5, -29.99f, 0);
			player.Speed = new Vector3(0, -0.1f, 0);
			Play.Frames(1);
			Assert.Equal(spawn, player.Position);

			// The ready button moves on to round 3 without changing the score.
			Play.Frames(2, "click button_ready");
			Assert.Equal("Ronde 3", room.GetText2d("info1").GetText());
			Assert.Equal(timeLeft, player.Score);
			hostInstance.TimeLeft = 1;
			Play.Frames(2);
			// Running the time out after round 3 starts round 1 again, with the player active and
			// not ready.
			Assert.Equal("Ronde 1", room.GetText2d("info1").GetText());
			Assert.True(player.Active && !player.Ready);
		}

		[Fact]
		public void RaceStartsOnTheFirstTeamAndMapWithPlayers()
		{
			room_lobby room = Play.Host();
			Play.NextStage(room, "button_nextStage");
			Play.Frames(2, "click button_changeTeam0", "click button_changeMap0");
			Play.NextStage(room, "button_nextStage");
			Play.NextStage(room, "button_ready");
			Play.NextStage(room, "button_ready");
			Play.Frames(1);
			// With the only player in team 2 on map 2, the race opens on those rather than on team
			// 1 and map 1.
			Assert.Equal("Team 2: Henk (119)", room.GetText2d("info2").GetText());
			Assert.Equal("Map 2: Henk", room.GetText2d("info3").GetText());
		}

		[Fact]
		public void PlacedBlocksActOnTheBall()
		{
			room_lobby room = toStage5();
			instance_player player = room.OwnPlayer;
			void drop(float x, float y)
			{
				player.Position = new Vector3(x, y, 0);
				player.Speed = new Vector3(0, -0.05f, 0);
				Play.Frames(1);
			}

			drop(-14, 0.98f);
			// The jump block at (-14, 0) throws the ball up; the expected speed is 0.29, written
			// as 0.3 - 0.01.
			Assert.Equal(0.3f - 0.01f, player.Speed.Y, 3);

			drop(-12.3f, 1.93f);
			// Near the explosion block at (-13, 1), the ball is thrown up and to the right, with
			// both speeds above 0.3.
			Assert.True(player.Speed.X > 0.3f && player.Speed.Y > 0.3f);

			drop(0, 10.98f);
			Play.Frames(20);
			// On the anchor at (0, 10) the ball rests at about y 11 after 20 frames, and the same
			// holds on the plain block at (1, 10).
			Assert.InRange(player.Y, 10.95f, 11.01f);
			drop(1, 10.98f);
			Play.Frames(20);
			Assert.InRange(player.Y, 10.95f, 11.01f);
		}
	}
}
