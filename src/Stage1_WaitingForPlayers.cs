/*
 * Runs the lobby's first stage: it shows a connecting message, starts hosting or joins using
 * stored settings, then lets players walk around a lobby map while a list of up to eight names is
 * kept current. Start builds the text elements. Step keys its work on the room's frame count:
 * networking starts at frame 5, the connection result is acted on at frame 60, and every later
 * frame runs the lobby loop. Destroy removes the elements by the same names that Start and Step
 * created.
 */
using Urho;
using Urho.Gui;
using GDF;
using GDF.Enums;

namespace GDF_BeatYourBuddy {
	public class Stage1_WaitingForPlayers : RoomGameStage {

		public Stage1_WaitingForPlayers (room_lobby masterRoom) : base(masterRoom) {

		}
		public override void Start () {
			MasterRoom.Cursor.Visible = true;

			MasterRoom.RemoveGrid();

			MasterRoom.BackgroundColor = Color.FromHex("709FFF");

			MasterRoom.Camera.SetCameraMode_Free();
			MasterRoom.Camera.Position = new Vector3(0, 7, -200);
			MasterRoom.Camera.FieldOfView = 5;

			MasterRoom.Text2dCreate("info1", "verbinden...", 16, 0.7f, 20, true, Depth.text);

			// Eight slots, speler0 to speler7, are created up front and Step only rewrites their
			// text, so the list shows at most eight players.
			for (int i = 0; i < 8; i++) {
				MasterRoom.Text2dCreate("speler" + i, "-", 1, 1 + i, 20, false, Depth.text);
			}

			MasterRoom.GetText2d("transitiontext").SetText("verbinden...");	
		}
		protected override void Step () {			
			// Networking is started on frame 5 only. The host flag and the host name or join
			// address come from the settings DataBase that the room's Start loads.
			if (MasterRoom.FrameCount == 5) {
				if (MasterRoom.DataBase.GetBool("host")) {
					// Hosting and joining pass the same port number, so both sides agree on it.
					if (MasterRoom.InitNetworking_host(17770)) {
						MasterRoom.GetText2d("info1").SetText(MasterRoom.DataBase.GetString("hostName"));
						MasterRoom.RegisterToLobbyServer("LOBBY_SERVER_KEY", MasterRoom.DataBase.GetString("hostName"));
					}else{
						MasterRoom.GetText2d("transitiontext").SetText("kan host niet starten");
					}
				} else {
					if (!MasterRoom.InitNetworking_join(MasterRoom.DataBase.GetString("joinIp"), 17770)) { 
						if (MasterRoom.ConnectionRefused) {
							MasterRoom.GetText2d("transitiontext").SetText("verbinding gewijgerd");
						} else {
							MasterRoom.GetText2d("transitiontext").SetText("geen verbinding");
						}
					}
				}
			}
					
			// Frame 60 is the single point where the connection result is judged; if there is no
			// connection by then, the room is deleted and the game returns to the main menu.
			if (MasterRoom.FrameCount == 60) {
				if (MasterRoom.Connected) {
					instance_host host = (instance_host)MasterRoom.InstanceCreate(0, 0, 0, typeof(instance_host));
						host.GameName = MasterRoom.DataBase.GetString("hostName");
						
					
					if (MasterRoom.IsServer) {	
						// Only the server gets the Begin button and builds the lobby map, which is
						// why Destroy tears the map down only when IsServer is set.
						Button2d buttonNext = MasterRoom.Button2dCreate("button_nextStage", "button.png", 27, 1, 4, 1.1f, Depth.gui_panel_1);
							buttonNext.SetColor(Color.FromHex("3075FF"));
							buttonNext.GetText2d().SetText("Begin");

						MasterRoom.MapPreset = new MapPreset_lobby(MasterRoom, host);
						MasterRoom.MapPreset.MapCreate();
						Game.Title = "Beat Your Buddy - host";
					}

					// OwnPlayer is stored on the room so later stages can reach this client's
					// player. It starts at height 3.5 unless a spawn instance exists.
					MasterRoom.OwnPlayer = (instance_player)MasterRoom.InstanceCreate(0, 3.5f, 0, typeof(instance_player));
					instance_spawn spawn = (instance_spawn)MasterRoom.GetInstanceByType(typeof(instance_spawn), false);
					if (spawn != null) 
						MasterRoom.OwnPlayer.Position = spawn.Position;

					MasterRoom.Text2dCreate("info3", "wachten op spelers", 16, 1.7f, 14, true, Depth.text);
						MasterRoom.GetText2d("info3").SetColor(Color.Gray);

					EndRoomTransition();
				} else {
					Game.GotoNewRoom("startroom", typeof(room_main));
					Game.RoomDelete(MasterRoom);
				}
			}


			// From frame 61 on, a lost connection sends the player back to the main menu on any
			// frame.
			if (MasterRoom.FrameCount > 60) {
				//als niet verbonden, terug naar hoofdmenu
				if (!MasterRoom.Connected) {
					Game.GotoNewRoom("startroom", typeof(room_main));
					Game.RoomDelete(MasterRoom);
				} else {
				foreach (instance_block block in MasterRoom.GetInstancesByType(typeof(instance_block), true)) {
					block.Display = true;
				}

				//instance_host ophalen
				instance_host hostInstance = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);

				//go to stage 2
				if (MasterRoom.IsServer) {	//wait for input and forward into stage 2 for server
					// The click starts the transition to stage 2 and disables the button, so a
					// second click cannot start it again.
					if (MasterRoom.GetButton2d("button_nextStage").IsClicked()) {
						BeginRoomTransition(room_lobby.GameStages._2_ConfiguringGame, "laden...");
						MasterRoom.GetButton2d("button_nextStage").Active = false;
				}	} else {
						if (hostInstance != null) {
							MasterRoom.GetText2d("info1").SetText(hostInstance.GameName);
						}
				}

				//update player list
				Instance[] PlayerInstances = Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true);
				// Slot i shows the i-th player found. For example, with three players, slots 0 to
				// 2 get names and colours and slots 3 to 7 are reset to a white dash.
				for (int i = 0; i < 8; i++) {
					if (PlayerInstances.Length > i) {
						instance_player player = (instance_player)PlayerInstances[i];

						MasterRoom.GetText2d("speler" + i).SetText(player.Name);
						MasterRoom.GetText2d("speler" + i).SetColor(Color.FromHex(player.PlayerColor));
					} else {
						MasterRoom.GetText2d("speler" + i).SetText("-");
						MasterRoom.GetText2d("speler" + i).SetColor(Color.White);
					}
				}

				instance_spawn spawn = (instance_spawn)MasterRoom.GetInstanceByType(typeof(instance_spawn), false);
				instance_finish finish = (instance_finish)MasterRoom.GetInstanceByType(typeof(instance_finish), false);
				//als out of bounds teleporteer
				if (MasterRoom.OwnPlayer.Y < -30) {
					MasterRoom.OwnPlayer.Speed = Vector3.Zero;
					if (spawn != null)
						MasterRoom.OwnPlayer.Position = spawn.Position;
					else
						MasterRoom.OwnPlayer.Position = MasterRoom.OwnPlayer.StartPosition;
				}
				//master players that reach the finish go back to the spawn
				if (finish != null) {
					foreach (instance_player player in MasterRoom.GetInstancesByType(typeof(instance_player), true)) {
						if (player.IsMaster && player.DetectCollision(finish)) {
							player.Position = spawn.Position;
						}
					}
				}

				//camera center
				MasterRoom.Camera.Position = new Vector3(MasterRoom.OwnPlayer.X, MasterRoom.OwnPlayer.Y, -200);
				}
			}
		}
		/// <summary>
		/// Only the server built the map preset, so only the server destroys it and clears the
		/// reference before the next stage sets its own.
		/// </summary>
		public override void Destroy () {
			for (int i = 0; i < 8; i++) {
				MasterRoom.Element2dDestroy("speler" + i);
			}
			MasterRoom.Element2dDestroy("info1");
			MasterRoom.Element2dDestroy("info3");
			MasterRoom.Element2dDestroy("button_nextStage");
			if (MasterRoom.IsServer) {
				MasterRoom.MapPreset.MapDestroy();
				MasterRoom.MapPreset = null;
			}
		}
	}
}
