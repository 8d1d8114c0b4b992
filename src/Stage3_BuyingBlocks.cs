/*
 * Runs the third lobby stage, a timed shop where each player spends the credits from stage 2 on
 * block types. Start finds every type in the assembly whose name contains instance_block and
 * numbers them in blockList. It also zeroes this player's BoughtBlocks entry for each type, and on
 * the server it spawns one sample of each type in a row. In Step, Left and Right move the
 * selection along that row, Up and Down buy or sell the selected type, and the ready button locks
 * the choice. The server counts down the host timer and starts stage 4 once every player is ready
 * or time runs out.
 */
using System;
using System.Collections.Generic;
using Urho;
using Urho.Gui;
using GDF;
using GDF.Enums;

namespace GDF_BeatYourBuddy {
	public class Stage3_BuyingBlocks : RoomGameStage {
		/// <summary>
		/// Index into blockList, kept between 0 and blockList.Count - 1 by the key checks in Step.
		/// </summary>
		int selectedBlock = 0;
		/// <summary>
		/// Set once the server starts the move to stage 4, so BeginRoomTransition is not called
		/// again on later frames while the start condition stays true.
		/// </summary>
		bool transitioning = false;
		Dictionary<int, Type> blockList = new Dictionary<int, Type>();

		public Stage3_BuyingBlocks (room_lobby masterRoom) : base(masterRoom) {

		}
		public override void Start () {
			MasterRoom.Cursor.Visible = true;

			MasterRoom.BackgroundColor = Color.FromHex("709FFF");

			MasterRoom.Camera.SetCameraMode_Free();
			MasterRoom.Camera.Position = new Vector3(0, 7, -200);
			MasterRoom.Camera.FieldOfView = 2.5f;

			instance_host hostInstance = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);
			// The timer starts at 7200 ticks, shown as 7200 / 60 = 120 in the stage title; the
			// server lowers it by one per Step.
			hostInstance.TimeLeft = 7200;

			MasterRoom.Text2dCreate("info1", hostInstance.GameName, 16, 0.7f, 20, true, Depth.text);
			MasterRoom.Text2dCreate("info2", "koop blokken", 16, 1.7f, 14, true, Depth.text);
				MasterRoom.GetText2d("info2").SetColor(Color.Gray);
			MasterRoom.Text2dCreate("info3", "credits: 1000", 16, 2.4f, 14, true, Depth.text);
				MasterRoom.GetText2d("info3").SetColor(Color.White);

			MasterRoom.OwnPlayer.BoughtBlocks.Clear();

			// Sample blocks are placed 1.5 units apart by index, so the block with index k sits at
			// x = 1.5k. For example, the third type found is at x = 3.
			int blockNmbr = 0;
			foreach (Type t in this.GetType().Assembly.GetTypes()) {
				if (t.Name.Contains("instance_block")) {
					if (MasterRoom.IsServer) {
						// Only the server creates the samples; Step finds them by type.
						MasterRoom.InstanceCreate(blockNmbr * 1.5f, 7.5f, 0, t);
					}
					// Every block type gets a zero entry, so the BoughtBlocks lookups in Step
					// always find their key.
					MasterRoom.OwnPlayer.BoughtBlocks.Add(t, 0);
					blockList.Add(blockNmbr, t);
					blockNmbr ++;
				}
			}

			Image2d up = MasterRoom.Image2dCreate("pijl_omhoog", "chevron_up.png", 14.5f, 3.5f, 3, 3, Depth.gui_panel_1);
				up.SetColor(Color.Blue);
			// The down arrow reuses the up image turned by 180 degrees.
			Image2d down = MasterRoom.Image2dCreate("pijl_omlaag", "chevron_up.png", 14.5f, 11, 3, 3, Depth.gui_panel_1);
				down.SetColor(Color.Blue);
				down.Rotation = 180;

			Text2d costText = MasterRoom.Text2dCreate("text_cost", "9", 16, 6, 30, true, Depth.text);
				costText.SetColor(Color.Red);
			MasterRoom.Text2dCreate("text_amount", "12", 16, 10, 30, true, Depth.text);

			Button2d readyButton = MasterRoom.Button2dCreate("button_ready", "button.png", 14, 16, 4, 1.1f, Depth.gui_panel_1);
				readyButton.GetText2d().SetText("klaar");
				readyButton.SetColor(Color.FromHex("3075FF"));

			for (int i = 0; i < 8; i ++) {
				MasterRoom.Text2dCreate("speler" + i, "-", 0.5f, 0.5f + 0.7f * i, 14, false, Depth.text);
			}

			EndRoomTransition();
		}
		protected override void Step () {
			if (!MasterRoom.Connected) {
				Game.GotoNewRoom("startroom", typeof(room_main));
				Game.RoomDelete(MasterRoom);
			} else {
			instance_host hostInstance = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);
			foreach (instance_block block in MasterRoom.GetInstancesByType(typeof(instance_block), true)) {
				block.Display = true;
			}

			//timer text
			MasterRoom.GetText2d("info2").SetText("koop blokken ( " + Math.Floor(hostInstance.TimeLeft / 60f) + "s )");

			//credits text
			MasterRoom.GetText2d("info3").SetText("credits: " + MasterRoom.OwnPlayer.Credits);

			//get key press
			if ((MasterRoom.GetKeyPress(Key.Left))) {
				if (selectedBlock > 0) {
					foreach (instance_block block in MasterRoom.GetInstancesByType(typeof(instance_block), true)) {
						// Only blocks whose X speed rounds to zero after scaling by ten get a
						// push, which means speeds of at most about 0.05 in size. Blocks still
						// moving keep their current speed.
						if (Math.Round(block.Speed.X * 10) == 0) {
							block.Speed.X = 0.5f;
					}
				}
				selectedBlock --;
				}
			}
			if (MasterRoom.GetKeyPress(Key.Right)) {
				if (selectedBlock < blockList.Count-1) {
					foreach (instance_block block in MasterRoom.GetInstancesByType(typeof(instance_block), true)) {
						if (Math.Round(block.Speed.X * 10) == 0) {
							block.Speed.X = -0.5f;
					}
				}
				selectedBlock ++;
				}
			}

			//get selected block
			instance_block selBlock = (instance_block)MasterRoom.GetInstanceByType(blockList[selectedBlock], false);

			if (selBlock != null && !MasterRoom.OwnPlayer.Ready) {

			//arrow colors
			MasterRoom.GetImage2d("pijl_omhoog").SetColor(Color.Blue);
			MasterRoom.GetImage2d("pijl_omlaag").SetColor(Color.Blue);

			//add blocks
			if (MasterRoom.GetKeyPress(Key.Up)) {
				// Holding left Shift tries to buy five per press, and each purchase is checked
				// separately. For example, with 1000 credits and a cost of 300, three are bought
				// and 100 credits remain.
				int amount = 1;
				if (MasterRoom.GetKey(Key.LShift))
					amount = 5;
				//delete or place block
				for (int i = 0; i < amount; i ++) {
					if (MasterRoom.OwnPlayer.Credits >= selBlock.CreditCost) {
						MasterRoom.OwnPlayer.Credits -= selBlock.CreditCost;
						MasterRoom.OwnPlayer.BoughtBlocks[blockList[selectedBlock]] += 1;
						MasterRoom.GetImage2d("pijl_omhoog").SetColor(Color.Cyan);
						// BlocksLeft and the BoughtBlocks count change together, and each purchase
						// is sent to the other peers at once.
						MasterRoom.OwnPlayer.BlocksLeft ++;
						MasterRoom.OwnPlayer.SendUpdate(NetworkMessageTime.Slow1);
					}
				}
			}

			//remove blocks
			if (MasterRoom.GetKeyPress(Key.Down)) {
				// Selling refunds the full cost and stops once the count for the type reaches
				// zero, so the count never goes negative.
				int amount = 1;
				if (MasterRoom.GetKey(Key.LShift))
					amount = 5;
				//delete or place block
				for (int i = 0; i < amount; i ++) {
					if (MasterRoom.OwnPlayer.BoughtBlocks[blockList[selectedBlock]] > 0) {
						MasterRoom.OwnPlayer.Credits += selBlock.CreditCost;
						MasterRoom.OwnPlayer.BoughtBlocks[blockList[selectedBlock]] -= 1;
						MasterRoom.GetImage2d("pijl_omlaag").SetColor(Color.Cyan);
						MasterRoom.OwnPlayer.BlocksLeft --;
						MasterRoom.OwnPlayer.SendUpdate(NetworkMessageTime.Slow1);
					}
				}
			}

			//edit text
			MasterRoom.GetText2d("text_amount").SetText(MasterRoom.OwnPlayer.BoughtBlocks[blockList[selectedBlock]].ToString());
			MasterRoom.GetText2d("text_cost").SetText(selBlock.CreditCost.ToString());
			}
			//ready button pressed
			if (MasterRoom.GetButton2d("button_ready").IsClicked()) {
				// The arrows and the cost text are destroyed here, and with Ready set the shop
				// block above no longer runs, so the choice stays fixed for the rest of the stage.
				MasterRoom.GetButton2d("button_ready").Active = false;
				MasterRoom.OwnPlayer.Ready = true;
				MasterRoom.OwnPlayer.SendUpdate(NetworkMessageTime.Slow1);
				MasterRoom.Element2dDestroy("pijl_omhoog");
				MasterRoom.Element2dDestroy("pijl_omlaag");
				MasterRoom.Element2dDestroy("text_cost");
			}


			if (MasterRoom.IsServer) {
				//go to stage 4 when everyone is ready or the time is up
				bool allReady = true;
				foreach (instance_player player in MasterRoom.GetInstancesByType(typeof(instance_player), true)) {
					if (player.Ready != true)
						allReady = false;
				}
				if ((allReady == true || hostInstance.TimeLeft <= 0) && !transitioning) {
					BeginRoomTransition(room_lobby.GameStages._4_BuildingBlocks, "laden...");
					transitioning = true;
				}
				// The timer keeps dropping after the transition has begun; the transitioning flag
				// is what prevents a second call.
				hostInstance.TimeLeft --;
			}

			Instance[] PlayerInstances = Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true);
			// Same eight-slot list as in stage 1, but names turn green when the player is ready
			// and red otherwise, and empty slots are blanked.
			for (int i = 0; i < 8; i++) {
				if (PlayerInstances.Length > i) {
					instance_player player = (instance_player)PlayerInstances[i];
					Text2d text = MasterRoom.GetText2d("speler" + i);
						text.SetText(player.Name);
					if (player.Ready)
						text.SetColor(Color.Green);
					else
						text.SetColor(Color.Red);
				} else {
						MasterRoom.GetText2d("speler" + i).SetText("");
				}
			}
			}
		}
		public override void Destroy () {
			MasterRoom.Element2dDestroy("info1");
			MasterRoom.Element2dDestroy("info2");
			MasterRoom.Element2dDestroy("info3");
			// Only the server created the sample blocks, so only it destroys them, passing
			// IsServer on to each block's Destroy.
			if (MasterRoom.IsServer) {
				MasterRoom.Element2dDestroy("button_nextStage");
					foreach (Instance instance in MasterRoom.GetInstancesByType(typeof(instance_block), true)) {
						instance.Destroy(MasterRoom.IsServer);
					}
			}
			for (int i = 0; i < 8; i++) {
				MasterRoom.Element2dDestroy("speler" + i);
			}
			// These are destroyed again here for the case where the ready button was never
			// clicked.
			MasterRoom.Element2dDestroy("pijl_omhoog");
			MasterRoom.Element2dDestroy("pijl_omlaag");
			MasterRoom.Element2dDestroy("text_cost");
			MasterRoom.Element2dDestroy("text_amount");
			MasterRoom.Element2dDestroy("button_ready");
		}
	}
}
