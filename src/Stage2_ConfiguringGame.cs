/*
 * Runs the second lobby stage, where the server assigns each connected player a team and a map and
 * sets the shared credit budget. Start closes the server to new clients, deactivates every player,
 * and builds one row of UI per player; each element name in a row ends in that player's network
 * id. Step lets only the server change teams, maps and credits and sends each change over the
 * network. Every peer redraws the labels from the synced values and removes rows for players who
 * have left. Destroy and deletePlayerUI find the elements again through the same name suffixes.
 */
using System.Collections.Generic;
using Urho;
using Urho.Gui;
using GDF;
using GDF.Enums;

namespace GDF_BeatYourBuddy {
	public class Stage2_ConfiguringGame : RoomGameStage {
		/// <summary>
		/// Keyed by OwnerNetworkId, the same value used as the suffix of every per-player element
		/// name; Add throws if two players share an id.
		/// </summary>
		Dictionary<byte,instance_player> playerList = new Dictionary<byte,instance_player>();

		public Stage2_ConfiguringGame (room_lobby masterRoom) : base(masterRoom) {
		}
		public override void Start () {
			MasterRoom.Cursor.Visible = true;

			MasterRoom.BackgroundColor = Color.FromHex("709FFF");

			MasterRoom.Camera.SetCameraMode_Free();
			MasterRoom.Camera.Position = new Vector3(0, 7, -200);
			MasterRoom.Camera.FieldOfView = 5;

			//block netwerk instantie's
			if (MasterRoom.IsServer) {
				MasterRoom.AcceptNewClients = false;
			}

			//spelers UI + add to playerList
			int i = 0;
			foreach (instance_player player in MasterRoom.GetInstancesByType(typeof(instance_player), true)) {
				player.SetActive(false);
				Rectangle2d rect = MasterRoom.Rectangle2dCreate("rect" + player.OwnerNetworkId, 6, 5 + i*1.6f, 20, 1.4f, Depth.gui_1);
					rect.BorderSize = 0.02f;
					rect.FillColor = Color.FromHex("4C88FF");
				Button2d teamButton = MasterRoom.Button2dCreate("button_changeTeam" + player.OwnerNetworkId, "button.png", 6.5f, 5.3f + i*1.6f, 2.5f, 0.8f, Depth.gui_panel_1);
					teamButton.SetColor(Color.FromHex("3075FF"));
					teamButton.GetText2d().SetText("team 1");
					teamButton.GetText2d().SetFont(12);
					teamButton.TextOffset = new Vector2(0,0.1f);
				Button2d mapButton = MasterRoom.Button2dCreate("button_changeMap" + player.OwnerNetworkId, "button.png", 9.5f, 5.3f + i*1.6f, 2.5f, 0.8f, Depth.gui_panel_1);
					mapButton.SetColor(Color.FromHex("3075FF"));
					mapButton.GetText2d().SetText("map 1");
					mapButton.GetText2d().SetFont(12);
					mapButton.TextOffset = new Vector2(0,0.1f);
				// Clients see these buttons but cannot press them, and Step also checks IsServer
				// before acting on a click.
				if (!MasterRoom.IsServer) {
					teamButton.Active = false;
					mapButton.Active = false;
				}
				Rectangle2d colorRect = MasterRoom.Rectangle2dCreate("spelerkleur" + player.OwnerNetworkId, 12.5f, 5.4f + i*1.6f, 0.6f, 0.6f, Depth.gui_panel_1);
					colorRect.SetColor(Color.FromHex(player.PlayerColor));
					colorRect.BorderSize = 0.04f;
				MasterRoom.Text2dCreate("speler" + player.OwnerNetworkId, player.Name, 13.6f, 5.25f + i*1.6f, 20, false, Depth.text);

				playerList.Add(player.OwnerNetworkId, player);
				i ++;
			}

			//host UI + edit settings
			instance_host hostInstance = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);

			//map addons
			MasterRoom.MapPreset = new MapPreset_bridge(MasterRoom, hostInstance);

			MasterRoom.Text2dCreate("info1", hostInstance.GameName, 16, 0.7f, 20, true, Depth.text);
			MasterRoom.Text2dCreate("info2", "spel instellen", 16, 1.7f, 14, true, Depth.text);
				MasterRoom.GetText2d("info2").SetColor(Color.Gray);
			// The starting credits text is only initial; Step overwrites it every frame from
			// hostInstance.Credits.
			MasterRoom.Text2dCreate("info3", "credits: 1000", 16, 2.4f, 14, true, Depth.text);
				MasterRoom.GetText2d("info3").SetColor(Color.White);

			if (MasterRoom.IsServer) {
				Button2d buttonNext = MasterRoom.Button2dCreate("button_nextStage", "button.png", 14, 16, 4, 1.1f, Depth.gui_panel_1);
					buttonNext.GetText2d().SetText("verder");
					buttonNext.SetColor(Color.FromHex("3075FF"));
				Button2d buttonCredits = MasterRoom.Button2dCreate("button_credits", "button.png", 27, 1, 4, 1.1f, Depth.gui_panel_1);
					buttonCredits.GetText2d().SetText("credits");
					buttonCredits.SetColor(Color.FromHex("3075FF"));
			}

			EndRoomTransition();
		}
		protected override void Step () {
			// A dropped connection ends the stage on any frame and returns to the main menu.
			if (!MasterRoom.Connected) {
				Game.GotoNewRoom("startroom", typeof(room_main));
				Game.RoomDelete(MasterRoom);
			} else {
			instance_host hostInstance = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);

			if (MasterRoom.IsServer) {
				//kies volgende fase
				if (MasterRoom.GetButton2d("button_nextStage").IsClicked()) {			
					BeginRoomTransition(room_lobby.GameStages._3_BuyingBlocks, "laden...");
					MasterRoom.GetButton2d("button_nextStage").Active = false;
				}
				// Credits rise by 200 and wrap around. For example, 1800 becomes 2000, and 2000
				// becomes 2200, which is over 2000 and so resets to 200. The new value reaches the
				// other peers through the host instance's update.
				if (MasterRoom.GetButton2d("button_credits").IsClicked()) {
					hostInstance.Credits += 200;
					if (hostInstance.Credits > 2000)
						hostInstance.Credits = 200;
					hostInstance.SendUpdate(NetworkMessageTime.Slow1);
				}
			} else {
				if (hostInstance != null) {
					MasterRoom.GetText2d("info1").SetText(hostInstance.GameName);
				}
			}

			//set credits text
			MasterRoom.GetText2d("info3").SetText("credits: " + hostInstance.Credits);

			//manage player UI
			List<byte> playersRemoved = new List<byte>();
			foreach (byte playerNetworkId in playerList.Keys) {
				instance_player player = playerList[playerNetworkId];
				//delete player UI
				if (!MasterRoom.InstanceExists(player.Id)) {
					playersRemoved.Add(playerNetworkId);
					
					deletePlayerUI(playerNetworkId);
				} else {
					//change team
					Button2d teamButton = MasterRoom.GetButton2d("button_changeTeam" + playerNetworkId);
					if (teamButton.IsClicked() && MasterRoom.IsServer) {
						// The team cycles from 1 to 4: from 4 it becomes 5, which is over 4 and
						// resets to 1. The map button below follows the same rule.
						player.Team ++;
						if (player.Team > 4)
							player.Team = 1;
						// The change is sent with SendUpdate when this peer holds the master copy
						// of the player, and through SendSlaveToMasterUpdate otherwise.
						if (player.IsMaster)
							player.SendUpdate(NetworkMessageTime.Slow1);
						else
							player.SendSlaveToMasterUpdate(NetworkMessageTime.Slow1);
					}
					// Labels are redrawn every frame from the player's values, so clients also
					// show changes that arrived over the network.
					teamButton.GetText2d().SetText("team " + player.Team);

					Button2d mapButton = MasterRoom.GetButton2d("button_changeMap" + playerNetworkId);
					if (mapButton.IsClicked() && MasterRoom.IsServer) {
						player.Map ++;
						if (player.Map > 4)
							player.Map = 1;
						if (player.IsMaster)
							player.SendUpdate(NetworkMessageTime.Slow1);
						else
							player.SendSlaveToMasterUpdate(NetworkMessageTime.Slow1);
					}
					mapButton.GetText2d().SetText("map " + player.Map);
				}
				
			}
			foreach (byte playerNetwId in playersRemoved) {
				playerList.Remove(playerNetwId);
			}

			//update host credits
			if (MasterRoom.OwnPlayer != null && hostInstance != null)
				MasterRoom.OwnPlayer.Credits = hostInstance.Credits;
			}
		}
		public override void Destroy () {
			// Rows of players removed in Step were deleted then and their keys dropped, so each
			// remaining row is destroyed exactly once here.
			foreach (byte playerNetworkId in playerList.Keys) {
				deletePlayerUI(playerNetworkId);
			}
			MasterRoom.Element2dDestroy("info1");
			MasterRoom.Element2dDestroy("info2");
			MasterRoom.Element2dDestroy("info3");
			if (MasterRoom.IsServer) {
				MasterRoom.Element2dDestroy("button_nextStage");
				MasterRoom.Element2dDestroy("button_credits");
			}
		}
		/// <summary>
		/// This must list every per-player element name built in Start; any name left out would
		/// keep that element on screen after the player or the stage is gone.
		/// </summary>
		private void deletePlayerUI(byte playerNetworkId) {
			MasterRoom.Element2dDestroy("spelerkleur" + playerNetworkId);
			MasterRoom.Element2dDestroy("speler" + playerNetworkId);
			MasterRoom.Element2dDestroy("button_changeTeam" + playerNetworkId);
			MasterRoom.Element2dDestroy("button_changeMap" + playerNetworkId);
			MasterRoom.Element2dDestroy("rect" + playerNetworkId);
		}
	}
}
