/*
 * Hosts the lobby room and drives its sequence of stages. Start loads the settings, begins stage 1
 * and sets the room size. Every Step first follows the stage number published by the host
 * instance, then hands the frame to the current stage. The enum values also serve as the byte kept
 * in that instance, so they are numbered explicitly.
 */
using Urho;
using Urho.Gui;
using GDF;

namespace GDF_BeatYourBuddy {
	//Room: Lobby
	public class room_lobby : RoomTCP {
		public DataBase DataBase;
		public instance_player OwnPlayer;	//player object from this client
											//nodig voor settings in latere stages
		public MapPreset MapPreset;			//map object from lobby

		public RoomGameStage GameStage = null;
		public GameStages CurrentGameStage = GameStages._1_WaitingForPlayers;

		public room_lobby (string name) : base(name) {
		}
		protected override void Start () {
			//laad instellingen
			DataBase = new DataBase("settings");
			if (DataBase.ExistsOnHD())
				DataBase.Load();

			GameStage = new Stage1_WaitingForPlayers(this);
			GameStage.Start();
			CurrentGameStage = GameStages._1_WaitingForPlayers;

			Size = Vector3.One * 1000;	//lobby boundaries
		}
		protected override void Step () {
			if (GetKeyPress(Key.Esc)) {
				CloseNetworking();
			}

			//get game stage from host
			instance_host hostInstance = (instance_host)GetInstanceByType(typeof(instance_host), false);
			if (hostInstance != null) {
				// When the host's stage differs, the current stage first runs its transition, and
				// the switch is made only once RoomTransitionReady is set.
				if ((byte)CurrentGameStage != hostInstance.GameStage) {
					//go to next stage
					if (GameStage.RoomTransitionReady) {
						SwitchGameStageTo((GameStages)hostInstance.GameStage);
					} else {
						GameStage.BeginRoomTransition((GameStages)hostInstance.GameStage, "laden...");
					}
				}
			}

			GameStage.StageStep();
		}

		public void SwitchGameStageTo (GameStages newGameStage) {
			// A call with the current stage does nothing. Otherwise the old stage's Destroy runs
			// before the new stage's Start, so element names such as info1 can be created again.
			if (CurrentGameStage != newGameStage) {
				GameStage.Destroy();
				if (newGameStage == GameStages._1_WaitingForPlayers)
					GameStage = new Stage1_WaitingForPlayers(this);
				if (newGameStage == GameStages._2_ConfiguringGame)
					GameStage = new Stage2_ConfiguringGame(this);
				if (newGameStage == GameStages._3_BuyingBlocks)
					GameStage = new Stage3_BuyingBlocks(this);
				if (newGameStage == GameStages._4_BuildingBlocks)
					GameStage = new Stage4_BuildingBlocks(this);
				if (newGameStage == GameStages._5_PlayingMaps)
					GameStage = new Stage5_PlayingMaps(this);

				GameStage.Start();
				CurrentGameStage = newGameStage;
			}
		}

		public enum GameStages {
			_1_WaitingForPlayers = 1,
			_2_ConfiguringGame = 2,
			_3_BuyingBlocks = 3,
			_4_BuildingBlocks = 4,
			_5_PlayingMaps = 5,
			_6_ShowingScores = 6
		}
	}
}
