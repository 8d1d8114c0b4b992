/*
 * Runs the playing phase, where one team at a time tries to reach the finish on a map built by
 * other players. Start sets up the camera and HUD, and on the server picks the first map and team
 * keys from the host and broadcasts them. Each Step compares the host's MapPlaying and TeamPlaying
 * with the values last applied. On a change it shows only that map's blocks, or activates and
 * respawns that team. It then refreshes the texts, drives the own player's camera, win, fall and
 * give-up handling, and on the server counts time and advances rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GDF;
using Urho;

namespace GDF_BeatYourBuddy
{
    public class Stage5_PlayingMaps : RoomGameStage
    {
        /// <summary>
        /// Map and team last applied by SwitchToMap and SwitchToTeam; Step calls those methods only
        /// when the host's values differ from these.
        /// </summary>
        byte currentMapPlaying = 0, currentTeamPlaying = 0;

        public Stage5_PlayingMaps(room_lobby masterRoom)
            : base(masterRoom)
        { }

        public override void Start()
        {
            MasterRoom.Cursor.Visible = true;
            MasterRoom.BackgroundColor = Color.FromHex("709FFF");
            MasterRoom.Camera.SetCameraMode_Free();
            MasterRoom.Camera.Position = new Vector3(0f, 7f, -200f);
            MasterRoom.Camera.FieldOfView = 5f;
            MasterRoom.Camera.Rotation = new Vector3(0f, 0f, 0f);

            instance_host host = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);
            // TimeLeft counts steps and is shown divided by 60 and floored, so 7200 shows as 120.
            host.TimeLeft = 7200;
            if (MasterRoom.IsServer)
            {
                // Play starts on the first map and team that have players, as nobody may have
                // picked map 1 or team 1.
                host.MapPlaying = (byte)host.MapBuilders.Keys.First();
                host.TeamPlaying = (byte)host.TeamPlayers.Keys.First();
                host.SendUpdate(Enums.NetworkMessageTime.now);
            }

            // Ready here means finished or given up; unlike the build stage, this reset is not
            // sent to the network at once.
            MasterRoom.OwnPlayer.Ready = false;

            MasterRoom.Text2dCreate("info1", host.GameName, 16f, 0.7f, 20f, true, Enums.Depth.gui);

            MasterRoom.Text2dCreate("info2", "bereik de finish", 16f, 1.7f, 14f, true, Enums.Depth.gui);
            MasterRoom.GetText2d("info2").SetColor(Color.Gray);

            MasterRoom.Text2dCreate("info3", "ga er helemaal voor, let's go!", 16f, 2.4f, 14f, true, Enums.Depth.gui);
            MasterRoom.GetText2d("info3").SetColor(Color.White);

            Button2d readyButton = MasterRoom.Button2dCreate("button_ready", "button.png", 27f, 1f, 4f, 1.1f, Enums.Depth.interactEye);
            readyButton.GetText2d().SetText("opgeven");
            readyButton.SetColor(Color.FromHex("3075FF"));

            // Eight player-list rows, filled by Step and blanked where no player exists.
            for (int c = 0; c < 8; c++)
                MasterRoom.Text2dCreate("speler" + c, "-", 0.5f, 0.5f + 0.7f * c, 14f, false, Enums.Depth.gui);

            MasterRoom.MapPreset.MapCreate();

            EndRoomTransition();
        }

        protected override void Step()
        {
            // On disconnect the stage goes back to the start room and stops this step.
            if (!MasterRoom.Connected)
            {
                Game.GotoNewRoom("startroom", typeof(room_main));
                Game.RoomDelete(MasterRoom);
                return;
            }

            instance_host host = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);

            if (host.MapPlaying != currentMapPlaying)
            {
                currentMapPlaying = host.MapPlaying;
                SwitchToMap(host.MapPlaying);
            }

            if (host.TeamPlaying != currentTeamPlaying)
            {
                currentTeamPlaying = host.TeamPlaying;
                SwitchToTeam(host.TeamPlaying);
            }

            // Both lookups use the host's current values, which the checks above have just
            // applied.
            SortedList<byte, instance_player> mapBuilders = host.MapBuilders[host.MapPlaying];
            SortedList<byte, instance_player> playerTeam = host.TeamPlayers[host.TeamPlaying];

            string teamText = "Team " + host.TeamPlaying + ": ";
            foreach (instance_player p in playerTeam.Values)
                teamText += p.Name + " - ";
            // Strips the trailing " - ", so "Team 2: Ann - Bob - " becomes "Team 2: Ann - Bob";
            // the time in whole units of 60 steps is added after that.
            teamText = teamText.Substring(0, teamText.Length - 3);
            teamText += " (" + Math.Floor(host.TimeLeft / 60f) + ")";
            MasterRoom.GetText2d("info2").SetText(teamText);

            string mapText = "Map " + host.MapPlaying + ": ";
            foreach (instance_player p in mapBuilders.Values)
                mapText += p.Name + " - ";
            mapText = mapText.Substring(0, mapText.Length - 3);
            MasterRoom.GetText2d("info3").SetText(mapText);

            MasterRoom.GetText2d("info1").SetText("Ronde " + host.CurrentRound);

            Instance[] players_array = Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true);
            for (int n = 0; n < 8; n++)
            {
                if (players_array.Length > n)
                {
                    instance_player currentPlayer = (instance_player)players_array[n];
                    string s = currentPlayer.Name;
                    // Team members get a label showing whether they are active. Their active state
                    // is then set from Ready, so a finished or given-up member is deactivated on
                    // every client.
                    if (playerTeam.ContainsKey(currentPlayer.OwnerNetworkId))
                    {
                        if (currentPlayer.Active)
                            s += " (playing)";
                        else
                            s += " (...)";
                        currentPlayer.SetActive(!currentPlayer.Ready);
                    }
                    Text2d textPlayer = MasterRoom.GetText2d("speler" + n);
                    textPlayer.SetText(s);
                    textPlayer.SetColor(Color.FromHex(currentPlayer.PlayerColor));
                }
                else
                    MasterRoom.GetText2d("speler" + n).SetText("");
            }

            //if self is on team
            if (playerTeam.ContainsKey(MasterRoom.OwnPlayer.OwnerNetworkId))
            {
                // Backspace respawns the own player through the map preset.
                if (MasterRoom.GetKeyPress(Key.Backspace))
                    MasterRoom.MapPreset.SpawnLocalPlayer(MasterRoom.OwnPlayer);

                // An active player is followed by the camera at a fixed depth; otherwise WASD pans
                // the camera by 0.2 per step.
                if (MasterRoom.OwnPlayer.Active)
                    MasterRoom.Camera.Position = new Vector3(MasterRoom.OwnPlayer.X, MasterRoom.OwnPlayer.Y, -200f);
                else
                {
                    if (MasterRoom.GetKey(Key.A))
                        MasterRoom.Camera.X -= 0.2f;
                    if (MasterRoom.GetKey(Key.D))
                        MasterRoom.Camera.X += 0.2f;
                    if (MasterRoom.GetKey(Key.W))
                        MasterRoom.Camera.Y += 0.2f;
                    if (MasterRoom.GetKey(Key.S))
                        MasterRoom.Camera.Y -= 0.2f;
                }

                // Winning adds the remaining TimeLeft to Score, so finishing with 3000 steps left
                // adds 3000. The Active check makes this count once, because the player is
                // deactivated in the same step.
                if (MasterRoom.MapPreset.MapPlayerWon(MasterRoom.OwnPlayer))
                    if (MasterRoom.OwnPlayer.Active)
                    {
                        MasterRoom.OwnPlayer.SetActive(false);
                        MasterRoom.OwnPlayer.Score += host.TimeLeft;
                        MasterRoom.OwnPlayer.Ready = true;
                        MasterRoom.OwnPlayer.SendUpdate(Enums.NetworkMessageTime.now);
                    }

                // Falling below Y -30 while active respawns the player.
                if (MasterRoom.OwnPlayer.Y < -30f)
                    if (MasterRoom.OwnPlayer.Active)
                        MasterRoom.MapPreset.SpawnLocalPlayer(MasterRoom.OwnPlayer);

                // Giving up marks the player Ready and deactivates them without adding any score.
                if (MasterRoom.GetButton2d("button_ready").IsClicked())
                {
                    MasterRoom.OwnPlayer.SetActive(false);
                    MasterRoom.OwnPlayer.Ready = true;
                    MasterRoom.OwnPlayer.SendUpdate(Enums.NetworkMessageTime.now);
                }
            }

            if (MasterRoom.IsServer)
            {
                host.TimeLeft--;
                // Counts team members who are not yet Ready. Zero means everyone finished or gave
                // up.
                int notReady = 0;
                foreach (instance_player p in playerTeam.Values)
                    if (!p.Ready)
                        notReady++;
                // When every team member is Ready or time is up, the round counter advances and
                // wraps to 1 after RoundsPerTeamPerMap; with 3 rounds it runs 1, 2, 3, 1. The team
                // is then respawned and TimeLeft is set to 3600.
                if (notReady == 0 || host.TimeLeft <= 0)
                {
                    host.CurrentRound++;
                    if (host.CurrentRound > host.RoundsPerTeamPerMap)
                    {
                        host.CurrentRound = 1;
                    }
                    MasterRoom.MapPreset.SpawnTeam(playerTeam.Values.ToArray());
                    host.TimeLeft = 3600;
                }
            }
        }

        public override void Destroy()
        {
            MasterRoom.Element2dDestroy("info1");
            MasterRoom.Element2dDestroy("info2");
            MasterRoom.Element2dDestroy("info3");

            if (MasterRoom.IsServer)
            {
                MasterRoom.Element2dDestroy("button_nextStage");
            }

            MasterRoom.Element2dDestroy("button_ready");

            for (int n = 0; n < 8; n++)
                MasterRoom.Element2dDestroy("speler" + n);
        }

        /// <summary>
        /// Shows only blocks whose owner builds on the given map and hides all others.
        /// </summary>
        private void SwitchToMap(byte map)
        {
            instance_host host = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);
            SortedList<byte, instance_player> mapBuilders = host.MapBuilders[map];

            Instance[] blocks = MasterRoom.GetInstancesByType(typeof(instance_block), true);
            foreach (instance_block block in blocks)
            {
                if (mapBuilders.ContainsKey(block.OwnerNetworkId))
                    block.Display = true;
                else
                    block.Display = false;
            }
        }
        /// <summary>
        /// Activates only members of the given team, deactivates everyone else, and then spawns the
        /// team through the map preset.
        /// </summary>
        private void SwitchToTeam(byte team)
        {
            instance_host host = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);
            SortedList<byte, instance_player> playerTeam = host.TeamPlayers[team];

            Instance[] players = MasterRoom.GetInstancesByType(typeof(instance_player), true);
            foreach (instance_player player in players)
            {
                if (playerTeam.ContainsKey(player.OwnerNetworkId))
                    player.SetActive(true);
                else
                    player.SetActive(false);
            }

            MasterRoom.MapPreset.SpawnTeam(playerTeam.Values.ToArray());
        }
    }
}
