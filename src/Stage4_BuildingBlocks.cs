/*
 * Runs the block-building phase of the lobby. Start sets up a fixed free camera, resets the host's
 * per-map turn counters on the server, marks the own player not ready, and creates the HUD texts,
 * the ready button and the map. Each Step reads shared state from the host instance and the own
 * player. It lets the player cycle through bought block types with the scroll wheel, moves a
 * preview block over the background grid, and places or rotates it. It also refreshes the turn,
 * timer and player-list texts, while the server counts down TimeLeft and starts the transition to
 * the playing stage. Destroy removes the HUD elements by name.
 */
using System;
using System.Linq;
using GDF;
using GDF.Enums;
using Urho;

namespace GDF_BeatYourBuddy
{
    public class Stage4_BuildingBlocks : RoomGameStage
    {
        /// <summary>
        /// Index into the own player's BoughtBlocks keys of the block type last picked with the
        /// scroll wheel; it can step past either end before the search loops pull it back to a type
        /// that still has stock.
        /// </summary>
        private int selectedBlockType = 0;
        /// <summary>
        /// Preview block that follows the cursor; it is created when a type is selected, handed to
        /// OnPlacement when placed, and destroyed when the type changes, stock runs out or the
        /// player becomes Ready.
        /// </summary>
        private instance_block blockToPlace = null;
        /// <summary>
        /// Step counters that debounce the mouse buttons: each action sets its counter to 10 and
        /// every Step lowers both, so a held button places or rotates at most once per 10 steps.
        /// </summary>
        private int blockPlaceTimeout = 0;
        private int blockRotateTimeout = 0;
        /// <summary>
        /// Set once the server starts the room transition, so BeginRoomTransition is not called
        /// again on later steps while this stage is still running.
        /// </summary>
        private bool transitioning = false;

        public Stage4_BuildingBlocks(room_lobby masterRoom)
            : base(masterRoom)
        { }

        /// <summary>
        /// Order matters: the HUD texts must exist before Step looks them up by name, and
        /// EndRoomTransition is called last, once the map is built.
        /// </summary>
        public override void Start()
        {
            MasterRoom.Cursor.Visible = true;
            MasterRoom.BackgroundColor = Color.FromHex("709FFF");
            MasterRoom.Camera.SetCameraMode_Free();
            MasterRoom.Camera.Position = new Vector3(0f, 25f, -200f);
            MasterRoom.Camera.FieldOfView = 5f;
            MasterRoom.Camera.Rotation = new Vector3(5f, 0f, 0f);

            instance_host host = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);
            // TimeLeft counts steps; only the server lowers it in Step, and reaching zero ends the
            // stage even if players are not ready.
            host.TimeLeft = 7200;
            // Only the server resets the turn counters and broadcasts the host, so clients take
            // these values from its update.
            if (MasterRoom.IsServer)
            {
                host.Map1PlayerTurn = 0;
                host.Map2PlayerTurn = 0;
                host.Map3PlayerTurn = 0;
                host.Map4PlayerTurn = 0;
                host.SendUpdate(NetworkMessageTime.now);
            }

            // Ready is cleared and sent at once so the server's all-ready check in Step does not
            // act on a Ready left over from the previous stage.
            MasterRoom.OwnPlayer.Ready = false;
            MasterRoom.OwnPlayer.SendUpdate(NetworkMessageTime.now);

            MasterRoom.Text2dCreate("info1", host.GameName, 16f, 0.7f, 20f, true, Enums.Depth.gui);

            MasterRoom.Text2dCreate("info2", "bouw blokken", 16f, 1.7f, 14f, true, Enums.Depth.gui);
            MasterRoom.GetText2d("info2").SetColor(Color.Gray);

            MasterRoom.Text2dCreate("info3", "10 blokken over", 16f, 2.4f, 14f, true, Enums.Depth.gui);
            MasterRoom.GetText2d("info3").SetColor(Color.White);

            Button2d readyButton = MasterRoom.Button2dCreate("button_ready", "button.png", 27f, 1f, 4f, 1.1f, Enums.Depth.interactEye);
            readyButton.GetText2d().SetText("klaar");
            readyButton.SetColor(Color.FromHex("3075FF"));

            // Eight player-list rows spaced 0.7 units apart vertically; Step fills them and blanks
            // rows that have no player.
            for (int c = 0; c < 8; c++)
                MasterRoom.Text2dCreate("speler" + c, "-", 0.5f, 0.5f + 0.7f * c, 14f, false, Enums.Depth.gui);

            MasterRoom.MapPreset.MapCreate();

            EndRoomTransition();
        }

        protected override void Step()
        {
            // When the connection drops, the stage leaves for the start room and deletes the lobby
            // room, skipping all other per-step work.
            if (!MasterRoom.Connected)
            {
                Game.GotoNewRoom("startroom", typeof(room_main));
                Game.RoomDelete(MasterRoom);
            }
            else
            {
                instance_host host = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host), false);

                // Sums the remaining counts of all bought block types, e.g. 3 of one type and 2 of
                // another shows "5 blokken over".
                int blocksLeft = 0;
                foreach (Type t in MasterRoom.OwnPlayer.BoughtBlocks.Keys)
                    blocksLeft += MasterRoom.OwnPlayer.BoughtBlocks[t];
                MasterRoom.GetText2d("info3").SetText(blocksLeft + " blokken over");

                byte currentMap = MasterRoom.OwnPlayer.Map;
                // The host decides whose turn it is on the own player's map; that player's name
                // and colour are shown in info2.
                instance_player currentPlayer = host.GetPlayerOnTurnObject(currentMap);
                string info2 = currentPlayer.Name + " mag een blok plaatsen";
                // The turn timer is only appended while more than one player still has blocks;
                // BuildBlockTimeLeft is divided by 60 and floored, so 150 shows as 2s.
                int playersLeft = 0;
                foreach (instance_player p in Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true))
                    if (p.BlocksLeft > 0)
                        playersLeft++;
                if (playersLeft > 1)
                    info2 += " (" + Math.Floor(host.BuildBlockTimeLeft / 60f) + "s)";
                MasterRoom.GetText2d("info2").SetText(info2);
                MasterRoom.GetText2d("info2").SetColor(Color.FromHex(currentPlayer.PlayerColor));

                if (!MasterRoom.OwnPlayer.Ready)
                {
                    #region blok ophalen
                    // Scrolling up (positive change) searches towards lower indices for a type
                    // with stock, and scrolling down searches towards higher ones; if nothing is
                    // found in that direction, the search falls back to the first such type from
                    // the other end. Example: stock [0, 2, 0, 1] at index 3, scrolling up tries
                    // index 2, then index 1, and selects index 1.
                    if (Game.Input.MouseScrollWheelChange != 0f)
                    {
                        Type selectType = null;

                        if (Game.Input.MouseScrollWheelChange > 0f && selectedBlockType >= 0)
                        {
                            selectedBlockType--;
                            for (int n = selectedBlockType; n >= 0; --n)
                            {
                                selectType = MasterRoom.OwnPlayer.BoughtBlocks.Keys.ElementAt(n);
                                if (MasterRoom.OwnPlayer.BoughtBlocks[selectType] > 0)
                                {
                                    selectedBlockType = n;
                                    break;
                                }
                                else
                                    selectType = null;
                            }
                            // Nothing with stock at or below the start index, so take the lowest
                            // index with stock; if every count is zero, selectType stays null.
                            if (selectType == null)
                            {
                                for (int n = 0; n < MasterRoom.OwnPlayer.BoughtBlocks.Count; n++)
                                {
                                    selectType = MasterRoom.OwnPlayer.BoughtBlocks.Keys.ElementAt(n);
                                    if (MasterRoom.OwnPlayer.BoughtBlocks[selectType] > 0)
                                    {
                                        selectedBlockType = n;
                                        break;
                                    }
                                    else
                                        selectType = null;
                                }
                            }
                        }
                        if (Game.Input.MouseScrollWheelChange < 0f && selectedBlockType < MasterRoom.OwnPlayer.BoughtBlocks.Count)
                        {
                            selectedBlockType++;
                            for (int n = selectedBlockType; n < MasterRoom.OwnPlayer.BoughtBlocks.Count; ++n)
                            {
                                selectType = MasterRoom.OwnPlayer.BoughtBlocks.Keys.ElementAt(n);
                                if (MasterRoom.OwnPlayer.BoughtBlocks[selectType] > 0)
                                {
                                    selectedBlockType = n;
                                    break;
                                }
                                else
                                    selectType = null;
                            }
                            // Fallback for scrolling down: take the highest index that still has
                            // stock.
                            if (selectType == null)
                            {
                                for (int n = MasterRoom.OwnPlayer.BoughtBlocks.Count - 1; n >= 0; n--)
                                {
                                    selectType = MasterRoom.OwnPlayer.BoughtBlocks.Keys.ElementAt(n);
                                    if (MasterRoom.OwnPlayer.BoughtBlocks[selectType] > 0)
                                    {
                                        selectedBlockType = n;
                                        break;
                                    }
                                    else
                                        selectType = null;
                                }
                            }
                        }

                        // A new preview is only created when the type actually changes, so
                        // scrolling onto the same type keeps the existing block and its rotation.
                        if (selectType != null)
                        {
                            if (blockToPlace != null && blockToPlace.GetType().FullName != selectType.FullName)
                            {
                                blockToPlace.Destroy(true);
                                blockToPlace = null;
                            }
                            if (blockToPlace == null)
                            {
                                blockToPlace = (instance_block)MasterRoom.InstanceCreate(new Vector3(0.0f, 5f, 10f), selectType);
                            }
                        }
                        else if (blockToPlace != null)
                        {
                            // No type with stock remains, so the preview is removed.
                            blockToPlace.Destroy(true);
                            blockToPlace = null;
                        }
                    }
                    #endregion

                    #region blok plaatsen
                    if (blockToPlace != null)
                    {
                        Vector3 pos;
                        // The preview snaps to the whole-number X and Y of the cursor's hit on the
                        // background, with Z fixed at 0; a hit at (3.6, -1.2) puts it at (4, -1).
                        // If the cursor hits no background, the block keeps its last position.
                        if (MasterRoom.DetectNearestRaycastIntersection_cursorToWorld(typeof(instance_background), out pos, 10000f, true) != null)
                        {
                            blockToPlace.Position = new Vector3((float)Math.Round(pos.X), (float)Math.Round(pos.Y), 0f);
                            // Moving the preview uses delayed messages, while placement and
                            // rotation are sent at once.
                            blockToPlace.SendUpdate(NetworkMessageTime.delayed);
                        }

                        #region plaatsen
                        // Placing is only allowed on the own player's turn; moving and rotating
                        // the preview are not limited by turn.
                        if (currentPlayer == MasterRoom.OwnPlayer)
                        {
                            if (Game.Input.MouseButtonLeft && blockPlaceTimeout <= 0 && blockToPlace.IsAllowedToPlaceOnCurrentPosition)
                            {
                                // Both the per-type stock and the overall BlocksLeft are lowered
                                // before OnPlacement, and the player update is sent at once so
                                // others see the new count.
                                MasterRoom.OwnPlayer.BoughtBlocks[blockToPlace.GetType()]--;
                                MasterRoom.OwnPlayer.BlocksLeft--;
                                MasterRoom.OwnPlayer.SendUpdate(NetworkMessageTime.now);
                                blockToPlace.OnPlacement();
                                // The placed instance stays in the room. A fresh preview of the
                                // same type is created if stock remains; otherwise nothing is held
                                // until the next scroll.
                                if (MasterRoom.OwnPlayer.BoughtBlocks[blockToPlace.GetType()] > 0)
                                {
                                    blockToPlace = (instance_block)MasterRoom.InstanceCreate(new Vector3(0.0f, 5f, 10f), blockToPlace.GetType());
                                }
                                else
                                {
                                    blockToPlace = null;
                                }

                                blockPlaceTimeout = 10;
                            }
                        }
                        #endregion

                        #region draaien
                        if (blockToPlace != null && Game.Input.MouseButtonRight && blockRotateTimeout <= 0)
                        {
                            // Each right click turns the preview a quarter turn; Rotation is only
                            // added to here, without wrapping at 360.
                            blockToPlace.Rotation += 90f;
                            blockToPlace.SendUpdate(NetworkMessageTime.now);
                            blockRotateTimeout = 10;
                        }
                        #endregion
                    }
                    #endregion
                }
                else if (blockToPlace != null)
                {
                    // A Ready player no longer builds, so any leftover preview is destroyed.
                    blockToPlace.Destroy(true);
                    blockToPlace = null;
                }
                // Both counters are lowered every step and go negative while idle, which is why
                // the checks use <= 0.
                blockPlaceTimeout--;
                blockRotateTimeout--;

                // Blocks whose owners build on the own player's map are made visible; this loop
                // does not hide any other blocks.
                foreach (instance_block block in MasterRoom.GetInstancesByType(typeof(instance_block), true))
                    if (host.MapBuilders[MasterRoom.OwnPlayer.Map].ContainsKey(block.OwnerNetworkId))
                        block.Display = true;

                if (MasterRoom.GetButton2d("button_ready").IsClicked())
                {
                    // Disabling the button means the Ready update is sent only once; the named 2D
                    // elements are removed at the same time.
                    MasterRoom.GetButton2d("button_ready").Active = false;
                    MasterRoom.OwnPlayer.Ready = true;
                    MasterRoom.OwnPlayer.SendUpdate(NetworkMessageTime.now);
                    MasterRoom.Element2dDestroy("pijl_omhoog");
                    MasterRoom.Element2dDestroy("pijl_omlaag");
                    MasterRoom.Element2dDestroy("text_cost");
                }

                if (MasterRoom.IsServer)
                {
                    // Server only: the stage ends when all players are Ready or TimeLeft reaches
                    // zero, and TimeLeft keeps counting down after that.
                    bool allPlayersReady = true;
                    foreach (instance_player p in MasterRoom.GetInstancesByType(typeof(instance_player), true))
                        if (!p.Ready)
                            allPlayersReady = false;
                    if ((allPlayersReady || host.TimeLeft <= 0) && !transitioning)
                    {
                        BeginRoomTransition(room_lobby.GameStages._5_PlayingMaps, "laden...");
                        transitioning = true;
                    }
                    host.TimeLeft--;
                }

                Instance[] players_array = Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true);
                // Rows follow the order GetInstancesByType returns. Each row shows "(klaar)" for a
                // Ready player, or the remaining BlocksLeft otherwise, in that player's colour.
                for (int n = 0; n < 8; n++)
                {
                    if (players_array.Length > n)
                    {
                        instance_player p = (instance_player)players_array[n];
                        Text2d textPlayer = MasterRoom.GetText2d("speler" + n);
                        string s = p.Name;
                        if (p.Ready)
                        {
                            s += " (klaar)";
                        }
                        else
                        {
                            s += " (" + p.BlocksLeft + " blokken)";
                        }
                        textPlayer.SetText(s);
                        textPlayer.SetColor(Color.FromHex(p.PlayerColor));
                    }
                    else
                        MasterRoom.GetText2d("speler" + n).SetText("");
                }

                // WASD pans the free camera by 0.2 units per step.
                if (MasterRoom.GetKey(Key.A))
                    MasterRoom.Camera.X -= 0.2f;
                if (MasterRoom.GetKey(Key.D))
                    MasterRoom.Camera.X += 0.2f;
                if (MasterRoom.GetKey(Key.W))
                    MasterRoom.Camera.Y += 0.2f;
                if (MasterRoom.GetKey(Key.S))
                    MasterRoom.Camera.Y -= 0.2f;
            }
        }

        /// <summary>
        /// Removes the elements by the names Start created, plus a next-stage button name on the
        /// server only.
        /// </summary>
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
    }
}
