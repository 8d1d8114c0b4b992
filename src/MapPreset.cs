/*
 * Base class for a map layout. Each subclass builds its level objects in MapCreate and supplies
 * the per-frame and start/stop hooks. The base keeps a frame counter that advances only between
 * GameStart and GameStop or GameReset. The Room and Host given at construction are shared with the
 * helpers: MapDestroy clears the room's game objects and blocks, MapPlayerWon tests a player
 * against the room's finish, and SpawnTeam and SpawnLocalPlayer place players at the room's spawn
 * point.
 */
using Urho;
using GDF;
using GDF.Enums;

namespace GDF_BeatYourBuddy
{
    public abstract class MapPreset
    {
        protected Room Room;
        protected instance_host Host;
        /// <summary>
        /// Counts frames while the game runs. GameStop only pauses it; GameReset sets it back to 0.
        /// </summary>
        protected int GameTime;
        bool gameRunning;

        public MapPreset(Room room, instance_host host)
        {
            Room = room;
            Host = host;
        }

        /// <summary>
        /// Only advances the counter. MapStep is a separate hook and is not called from here.
        /// </summary>
        public void Step()
        {
            if (gameRunning)
            {
                GameTime++;
            }
        }

        public abstract void MapCreate();
        public abstract void MapStep();

        public void GameStart()
        {
            gameRunning = true;
        }
        public abstract void MapGameStart();


        public void GameStop()
        {
            gameRunning = false;
        }
        public abstract void MapGameStop();

        /// <summary>
        /// Unlike GameStop, this also sets GameTime back to zero.
        /// </summary>
        public void GameReset()
        {
            gameRunning = false;
            GameTime = 0;
        }

        public virtual void MapDestroy()
        {
            // Game objects are removed first, then blocks in a second pass.
            foreach (instance_gameObject obj in Room.GetInstancesByType(typeof(instance_gameObject)))
            {
                obj.Destroy(true);
            }
            foreach (instance_block block in Room.GetInstancesByType(typeof(instance_block)))
            {
                block.Destroy(true);
            }
        }

        public virtual bool MapPlayerWon(instance_player player)
        {
            // If the room has no finish instance, this default never reports a win.
            instance_finish finish = (instance_finish)Room.GetInstanceByType(typeof(instance_finish));
            if (finish != null)
            {
                if (finish.DetectCollision(player))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void SpawnTeam(instance_player[] team)
        {
            instance_spawn spawn = (instance_spawn)Room.GetInstanceByType(typeof(instance_spawn));
            if (spawn != null)
            {
                // i is the player's index in the team and staggers the spawn of remote players:
                // index 2 lands at spawn.X + 0.2 and spawn.Y + 2.2.
                int i = 0;
                foreach (instance_player player in team)
                {
                    // The master player is simply placed at the spawn and its state is sent. Other
                    // players get a staggered SpawnInPosition, which is sent in the update first,
                    // then applied locally and reset to Vector3.Zero. Receivers treat Zero as "no
                    // pending spawn", so later updates don't move the player again.
                    if (player.IsMaster)
                    {
                        SpawnLocalPlayer(player);
                        player.SendUpdate();
                    }
                    else
                    {
                        player.SpawnInPosition = new Vector3(spawn.X + i * 0.1F, spawn.Y + i * 1.1F, 0);
                        player.SendUpdate();

                        SpawnLocalPlayer(player);
                        player.Position = player.SpawnInPosition;
                        player.SpawnInPosition = Vector3.Zero;
                    }
                    i++;
                }
            }
        }
        /// <summary>
        /// Resets a player at the spawn point: SetActive shows the model and collider, motion stops
        /// and Ready is cleared. SpawnTeam overwrites Position afterwards for remote players.
        /// </summary>
        public virtual void SpawnLocalPlayer(instance_player player)
        {
            instance_spawn spawn = (instance_spawn)Room.GetInstanceByType(typeof(instance_spawn));
            player.Position = spawn.Position;
            player.SetActive(true);
            player.Speed = Vector3.Zero;
            player.Ready = false;
        }
    }
}
