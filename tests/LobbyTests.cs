/*
 * Drives a hosted lobby in this process, frame by frame, through Play. Each test starts a host,
 * moves or pushes its own ball directly, and checks position and speed after a set number of
 * frames. Network state is checked through TCP port 17770, which must be taken while hosting and
 * free after leaving, and through a fresh main menu that lists servers. Dispose closes the network
 * so that the next test can host on the same port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using GDF;
using Urho;
using Xunit;

namespace GDF_BeatYourBuddy.Tests
{
	/// <summary>Stage 1 in a hosted game: the lobby map, the ball, and leaving or going on.</summary>
	public class LobbyTests : IDisposable
	{
		/// <summary>
		/// Play.CloseNetwork does nothing when the current room is not a RoomTCP, for example after
		/// a test has already gone back to the main menu.
		/// </summary>
		public void Dispose() => Play.CloseNetwork();

		[Fact]
		public void HostOpensTheLobbyListensAndIsListed()
		{
			room_lobby room = Play.Host();
			string show = Play.Show();

			Assert.True(room.IsServer && room.Connected);
			// A second listener on the game port fails to start, which shows that the host holds
			// the port.
			Assert.Throws<SocketException>(() => new TcpListener(IPAddress.Any, 17770).Start());
			Assert.Contains("Text2d info1 \"Henk spelletje\"", show);
			Assert.Contains("Text2d speler0 \"Henk\"", show);
			Assert.Contains("Button2d button_nextStage \"Begin\"", show);
			foreach (string type in new[] { "instance_wall", "instance_spawn", "instance_finish", "instance_block_jump_double", "instance_block_jump_tripple", "instance_block_magnet", "instance_block ", "instance_player" })
				Assert.Contains(type, show);

			// A second main menu room, not made current here, refreshes the server list on its own
			// and must find this host at localhost.
			room_main otherStart = new room_main("startroom");
			otherStart.RefreshLobbyServers("asdf1234");
			Assert.Contains(otherStart.LobbyServers, s => s.Name == "Henk spelletje" && s.IpAddress == "localhost");
		}

		[Fact]
		public void HostOnATakenPortGoesBackToTheMainMenuAtFrame60()
		{
			// Taking the port first makes the host fail; finally frees the port even when an
			// assertion fails, so later tests can host.
			TcpListener taken = new TcpListener(IPAddress.Any, 17770);
			taken.Start();
			try
			{
				Play.NewFolder();
				Play.OpenMainMenu();
				Play.Frames(7, "click host");
				room_lobby room = Play.Room<room_lobby>();
				Assert.Equal("kan host niet starten", room.GetText2d("transitiontext").GetText());
				// 7 + 53 = 60 frames after the click the lobby is still current; the 61st frame
				// brings back the main menu.
				Play.Frames(53);
				Assert.Same(room, Game.CurrentRoom);
				Play.Frames(1);
				Play.Room<room_main>();
			}
			finally { taken.Stop(); }
		}

		static instance_player placePlayer(room_lobby room, float x, float y)
		{
			// Only position and speed are reset, so each check starts the ball at rest at the
			// given point.
			instance_player player = room.OwnPlayer;
			player.Position = new Vector3(x, y, 0);
			player.Speed = Vector3.Zero;
			return player;
		}

		[Fact]
		public void BallRollsWithFrictionJumpsAndRestsOnTheWall()
		{
			room_lobby room = Play.Host();
			instance_player player = placePlayer(room, 18, 1.2f);
			Play.Frames(30);
			// Thirty frames let the ball fall from y 1.2 and settle at about y 1.
			Assert.InRange(player.Y, 0.98f, 1.01f);

			Play.Frames(20, "hold Right");
			float rolling = player.Speed.X;
			Assert.True(rolling > 0.05f && player.X > 18.5f);
			Play.Frames(40, "release Right");
			// Forty frames without input must cut the speed to a quarter or less of what rolling
			// reached.
			Assert.InRange(player.Speed.X, 0, rolling / 4);

			Play.Frames(1, "key Up");
			// One Up press sets the vertical speed to 0.2 within that same frame.
			Assert.Equal(0.2f, player.Speed.Y, 3);
			Play.Frames(10);
			Assert.True(player.Y > 2.5f);
		}

		[Fact]
		public void BallBouncesBackFromTheSideOfAWall()
		{
			room_lobby room = Play.Host();
			instance_player player = placePlayer(room, 13.7f, 0);
			player.Speed = new Vector3(0.2f, 0, 0);
			Play.Frames(2);
			// The ball starts at x 13.7 moving 0.2 a frame toward +X; within two frames its speed
			// must reverse, and it must stay short of x 14.1.
			Assert.True(player.Speed.X < 0);
			Assert.True(player.X < 14.1f);
		}

		[Fact]
		public void JumpPadsThrowTheBall()
		{
			room_lobby room = Play.Host();
			instance_player player = placePlayer(room, -4, 0.98f);
			player.Speed = new Vector3(0, -0.05f, 0);
			Play.Frames(1);
			Assert.Equal(0.4f - 0.01f, player.Speed.Y, 3);

			// the tripple pad at (0, 5) is turned to 270: it throws along +X
			placePlayer(room, 0, 5.98f).Speed = new Vector3(0, -0.05f, 0);
			Play.Frames(1);
			Assert.Equal(0.5f, player.Speed.X, 1);

			// from its left side the same pad stops the ball and puts it back beside the pad
			placePlayer(room, -1.1f, 5).Speed = new Vector3(0.15f, 0, 0);
			Play.Frames(1);
			Assert.Equal(0, player.Speed.X);
			Assert.Equal(5, player.Y);
			Assert.InRange(player.X, -1.01f, -0.99f);
		}

		[Fact]
		public void MagnetPullsOnlyWithinTenUnits()
		{
			room_lobby room = Play.Host();
			instance_player player = placePlayer(room, -6, 8);
			Play.Frames(1);
			// At (-6, 8) one frame gives a speed below -0.01, a pull toward -X; at (18, 8) the
			// speed stays exactly 0.
			Assert.True(player.Speed.X < -0.01f);

			placePlayer(room, 18, 8);
			Play.Frames(1);
			Assert.Equal(0, player.Speed.X);
		}

		[Fact]
		public void ReturnGivesTheNextFreeColour()
		{
			room_lobby room = Play.Host();
			string before = room.OwnPlayer.PlayerColor;
			Play.Frames(1, "key Return");
			// The show line carries the colour after a '#', so the new colour must also appear in
			// the lobby list.
			Assert.NotEqual(before, room.OwnPlayer.PlayerColor);
			Assert.Contains("Text2d speler0 \"Henk\" #" + room.OwnPlayer.PlayerColor, Play.Show());
		}

		[Fact]
		public void FallingOutAndTouchingTheFinishPutTheBallAtTheSpawn()
		{
			room_lobby room = Play.Host();
			Vector3 spawn = room.GetInstanceByType(typeof(instance_spawn)).Position;
			instance_player player = placePlayer(room, 0, -29.9f);
			// One frame at -0.2 takes the ball from y -29.9 to about -30.1, and the test expects
			// that to send it back to the spawn.
			player.Speed = new Vector3(0, -0.2f, 0);
			Play.Frames(1);
			Assert.Equal(spawn, player.Position);

			// The point (22, 4) is expected to touch the finish.
			placePlayer(room, 22, 4);
			Play.Frames(1);
			Assert.Equal(spawn, player.Position);
		}

		[Fact]
		public void BeginSlidesTheOverlayInAndGoesToStage2()
		{
			room_lobby room = Play.Host();
			// Thirty frames let the overlay reach its parked height before the click, so any later
			// rise comes from Begin.
			Play.Frames(30);
			Rectangle2d overlay = room.GetRectangle2d("roomtransition");
			float parked = overlay.Y;
			Play.Frames(2, "click button_nextStage");
			Assert.True(overlay.Y > parked);
			// Begin turns its button inactive within those two frames; UntilStage then waits up to
			// 200 frames for stage 2.
			Assert.False(room.GetButton2d("button_nextStage").Active);

			Play.UntilStage(room, room_lobby.GameStages._2_ConfiguringGame);
			instance_host host = (instance_host)room.GetInstanceByType(typeof(instance_host));
			Assert.Equal(2, host.GameStage);
			// Stage 2 removes the lobby map, walls and blocks alike.
			Assert.False(room.InstanceExists(typeof(instance_wall)));
			Assert.False(room.InstanceExists(typeof(instance_block)));
			Assert.Equal("spel instellen", room.GetText2d("info2").GetText());
			Assert.False(room.Element2dExists("info3") && room.GetText2d("info3").GetText() == "wachten op spelers");
		}

		[Fact]
		public void EscClosesTheNetworkAndGoesBackToTheMainMenu()
		{
			room_lobby room = Play.Host();
			Play.Frames(2, "key Esc");
			Assert.False(room.Connected);
			Play.Room<room_main>();
			// Binding the port again succeeds only if Esc closed the host's listener.
			TcpListener free = new TcpListener(IPAddress.Any, 17770);
			free.Start();
			free.Stop();
		}
	}
}
