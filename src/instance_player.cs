/*
 * A networked player ball. The owning client moves it from keyboard input, applying friction,
 * gravity, jumping, block collisions, bounces off other players and magnet attraction. It sends
 * Position and Speed continually. Other clients copy those values, run only the block collision
 * locally, and destroy their copy once the owner is no longer active. Update messages also carry
 * colour, credits, team, map, ready state, blocks left, and a one-time SpawnInPosition that moves
 * the player to a given point. SetActive shows or hides the model and collider, and switchColor
 * picks a colour that no other player is using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Urho;
using GDF;
using GDF.Enums;

namespace GDF_BeatYourBuddy
{
    public class instance_player : InstanceMultiplay
    {
        //Synchronized Fields
        public string Name;
        /// <summary>
        /// The vertical speed set by a jump. Gravity removes 0.01 per frame, so a jump rises for
        /// about 20 frames.
        /// </summary>
        public float JumpSpeed = 0.2F;
        public int Credits = 0;
        public byte Team = 1;
        public byte Map = 1;

        /// <summary>
        /// Vector3.Zero means no spawn is pending. A non-zero value arriving in an Update makes the
        /// receiver place the player at that point.
        /// </summary>
        public Vector3 SpawnInPosition = Vector3.Zero;

        public bool Active { get { return isActive; } }
        /// <summary>
        /// The palette that switchColor cycles through, skipping colours that are already taken.
        /// </summary>
        List<string> playerColors = new List<string>() { "FF0000", "00FF00", "0000FF", "FFFF00", "00FFFF", "FF00FF", "2FF200", "2F00FF" };
        public string PlayerColor = "FF0000";
        /// <summary>
        /// An index into the filtered list of free colours, not into playerColors.
        /// </summary>
        int previousColorPick = 0;
        /// <summary>
        /// Players this one has just bounced against, each mapped to the number of frames left
        /// before another bounce with them is allowed.
        /// </summary>
        private Dictionary<instance_player, int> collidingWith = new Dictionary<instance_player, int>();
        private bool isActive = false;

        public Dictionary<Type, int> BoughtBlocks = new Dictionary<Type, int>();
        public bool Ready = false;
        public int BlocksLeft = 0;
        public int Score = 0;
        
        
        public instance_player(uint id) : base(id) { }

        //--------------------------------------------------
        //Settings
        public override NetworkSynchronisationMode SynchonisationMode
        {
            get { return NetworkSynchronisationMode.Interval; }
        }
        public override List<string> SynchronizedFields_continually
        {
            get { return new List<string>() { "Position", "Speed" }; }
        }
        public override List<string> SynchronizedFields_creation
        {
            get { return new List<string>() { "Name", "PlayerColor" }; }
        }
        public override List<string> SynchronizedFields_destruction
        {
            get { return new List<string>() { }; }
        }
        public override List<string> SynchronizedFields_update
        {
            // These fields are sent by SendUpdate, for example after switchColor or during
            // SpawnTeam.
            get { return new List<string>() { "PlayerColor", "Credits", "Team", "Map", "Ready", "BlocksLeft", "SpawnInPosition" }; }
        }
        public override List<string> SynchronizedFields_slaveToMasterUpdate
        {
            // Team, Map and Score can also come from a client that does not own the player. Speed
            // is sent this way after a bounce changes another player's speed.
            get { return new List<string>() { "Speed", "Team", "Map", "Score"}; }
        }

        public override void NetworkValuesReceived(NetworkMessageType messageType, Instance buffer)
        {
            instance_player bufferPlayer = (instance_player)buffer;

            // Creation copies Position and Speed as well as Name and colour, so a newly received
            // player starts in the right place.
            if (messageType == NetworkMessageType.Continually || messageType == NetworkMessageType.Creation)
            {
                Position = bufferPlayer.Position;
                Speed = bufferPlayer.Speed;
            }
            if (messageType == NetworkMessageType.Creation)
            {
                Name = bufferPlayer.Name;
            }
            // Applying Speed here lets a bounce computed on another client change this player's
            // motion.
            if (messageType == NetworkMessageType.MasterToSlaveUpdate)
            {
                Speed = bufferPlayer.Speed;
                Team = bufferPlayer.Team;
                Map = bufferPlayer.Map;
                Score = bufferPlayer.Score;
            }

            if (messageType == NetworkMessageType.Update || messageType == NetworkMessageType.Creation)
            {
                PlayerColor = bufferPlayer.PlayerColor;
                // The model exists only while the player is active, so the colour is applied only
                // then.
                if (isActive)
                    Model.SetColor(Color.FromHex(PlayerColor));
            }
            if (messageType == NetworkMessageType.Update)
            {
                Credits = bufferPlayer.Credits;
                Team = bufferPlayer.Team;
                Map = bufferPlayer.Map;
                Ready = bufferPlayer.Ready;
                BlocksLeft = bufferPlayer.BlocksLeft;

                // A non-zero SpawnInPosition is a spawn request. The map's SpawnLocalPlayer resets
                // the player first, then the given point replaces the spawn position it set.
                if (bufferPlayer.SpawnInPosition != Vector3.Zero)
                {
                    room_lobby room = (room_lobby)Game.CurrentRoom;
                    room.MapPreset.SpawnLocalPlayer(this);
                    Position = bufferPlayer.SpawnInPosition;
                }
            }
        }

        protected override void Start()
        {
            Collider.SetSphere(1);
            SetActive(true);
            // The name comes from the local database entry "playerName", with surrounding
            // whitespace trimmed.
            Name = ((room_lobby)Game.CurrentRoom).DataBase.GetString("playerName").Trim();
        }
        protected override void Step_Master()
        {
            // A player hidden by SetActive(false) skips all movement.
            if (!isActive) return;
            if (FrameCount == 1)
            {
                // Picks a free colour on the first frame after Start.
                switchColor();
            }
            if (GetKey(Key.Left))
            {
                // Each arrow key adds 0.01 per frame; the friction below limits how fast speed
                // builds up.
                Speed.X -= 0.01F;
            }
            if (GetKey(Key.Right))
            {
                Speed.X += 0.01F;
            }


            // Block collision runs before friction and gravity, and also reports whether the
            // player is standing on a block.
            bool playerIsOnGround = collideWithBlocks();

            //Friction
            if (Math.Abs(Speed.X) > 0.05F)
                Speed.X = Speed.X * 0.95F;
            // Friction multiplies Speed.X by 0.95 when it is above 0.05, and again when on the
            // ground. On the ground, 0.2 therefore drops to 0.1805 in one frame (0.2 × 0.95 ×
            // 0.95).
            if (playerIsOnGround)
                Speed.X = Speed.X * 0.95F;

            //Gravity
            Speed.Y -= 0.01F;

            //Players collide
            //calculate direction change
            foreach (instance_player player in DetectCollisions(typeof(instance_player), true))
            {
                // Only the lower-Id player of a pair computes the bounce, so it is applied once.
                // The other player's new speed is sent with SendSlaveToMasterUpdate.
                if (Id < player.Id)
                {
                    // After a bounce the pair is locked for 5 frames, so players that still
                    // overlap don't bounce again at once.
                    if (collidingWith.ContainsKey(player) == true)
                        continue;

                    collidingWith.Add(player, 5);
                    float thisSpeed = Speed.LengthFast;
                    float otherSpeed = player.Speed.LengthFast;
                    // The direction between the two centres in the X/Y plane is passed as X/Z for
                    // the 2D helpers. The results below are mapped back from X/Z to X/Y.
                    float direction = Methods._2D_DirectionBetweenPoints(new Vector3(player.Position.X, 0, player.Position.Y), new Vector3(Position.X, 0, Position.Y));


                    // Each player is pushed along the line between their centres, in opposite
                    // directions. This player gets the other's speed × 1.1 plus its own speed; the
                    // other gets its own speed plus this player's speed × 1.1. Example: with
                    // speeds of 0.1 and 0.2, this player gains 0.32 and the other gains 0.31.
                    Vector3 newSpeedV = Methods._2D_PositionAdd(Vector3.Zero, direction, otherSpeed * 1.1F);
                    Vector3 newSpeed = new Vector3(newSpeedV.X, newSpeedV.Z, 0);

                    Vector3 otherNewSpeedV = Methods._2D_PositionAdd(Vector3.Zero, direction + 180, otherSpeed * 1.0F);
                    Vector3 otherNewSpeed = new Vector3(otherNewSpeedV.X, otherNewSpeedV.Z, 0);

                    Vector3 oldSpeedV = Methods._2D_PositionAdd(Vector3.Zero, direction, thisSpeed * 1.0F);
                    Vector3 oldSpeed = new Vector3(oldSpeedV.X, oldSpeedV.Z, 0);

                    Vector3 otherOldSpeedV = Methods._2D_PositionAdd(Vector3.Zero, direction + 180, thisSpeed * 1.1F);
                    Vector3 otherOldSpeed = new Vector3(otherOldSpeedV.X, otherOldSpeedV.Z, 0);

                    Speed += (newSpeed + oldSpeed);

                    //return player back to previous position
                    Position = Position_previous;

                    player.Speed += (otherNewSpeed + otherOldSpeed);

                    player.SendSlaveToMasterUpdate();
                }

                // Being above another player by more than half the collider height counts as
                // standing on them, which allows a jump.
                float dY = (Y - player.Y);
                if (dY > Collider.Size.Y * 0.5F)
                {
                    playerIsOnGround = true;
                }
            }


            // The keys are copied to an array first because entries are removed during the loop.
            foreach (instance_player p in collidingWith.Keys.ToArray())
            {
                collidingWith[p]--;
                if (collidingWith[p] <= 0)
                    collidingWith.Remove(p);
            }

            //jumping when on ground
            if (GetKey(Key.Up) && playerIsOnGround)
                Speed.Y = JumpSpeed;

            // The Return key moves to the next free colour.
            if (GetKeyPress(Key.Return))
            {
                switchColor();
            }

            if (GetKey(Key.Delete))
            {
                Destroy(true);
            }

            //Attracted to magnets
            foreach (instance_block_magnet magnet in Game.CurrentRoom.GetInstancesByType(typeof(instance_block_magnet)))
            {
                // Magnets within 10 units pull the player, more strongly when closer. The pull
                // length is (10 - distance) / 500, so at distance 5 it is 0.01, and its horizontal
                // part is then multiplied by 30.
                float distance = Methods._3D_DistanceBetweenPoints(Position, magnet.Position);
                if (distance < 10)
                {
                    float direction = Methods._2D_DirectionBetweenPoints(new Vector3(X, 0, Y), new Vector3(magnet.X, 0, magnet.Y));
                    Vector3 pointInDirection = Methods._2D_PointInDirection(Vector3.Zero, direction, (10 - distance) / 500);

                    Speed = Speed + new Vector3(pointInDirection.X * 30, pointInDirection.Z, 0);
                }
            }

            //end
            Z = 0;
        }
        protected override void Step_Slave()
        {
            // A remote copy only runs block collision, so collision actions still take effect on
            // it. It is destroyed once the owning client is no longer active.
            collideWithBlocks();
            if (OwnerIsActive == false)
            {
                Destroy(false);
            }
        }

        /// <summary>
        /// Gathers collisions with every block type and with walls, then handles each in turn. A
        /// CollisionAction that returns true ends the loop and reports not on the ground. Solid
        /// blocks push the player out vertically or bounce it back sideways.
        /// </summary>
        private bool collideWithBlocks()
        {
            bool onGround = false;
            List<Instance> detectedCollisions = new List<Instance>();

            detectedCollisions.AddRange(DetectCollisions(typeof(instance_block), false));
            detectedCollisions.AddRange(DetectCollisions(typeof(instance_wall), true));
            detectedCollisions.AddRange(DetectCollisions(typeof(instance_block_anchor), false));
            detectedCollisions.AddRange(DetectCollisions(typeof(instance_block_magnet), false));
            detectedCollisions.AddRange(DetectCollisions(typeof(instance_block_explosion), false));
            detectedCollisions.AddRange(DetectCollisions(typeof(instance_block_jump), false));
            detectedCollisions.AddRange(DetectCollisions(typeof(instance_block_jump_double), false));
            detectedCollisions.AddRange(DetectCollisions(typeof(instance_block_jump_tripple), false));

            foreach (Instance collision in detectedCollisions)
            {
                // Every collided instance is cast to ICollisionAction, so each type gathered above
                // must implement it.
                ICollisionAction collisionAction = (ICollisionAction)collision;
                if (collisionAction.CollisionAction(this) == true)
                {
                    onGround = false;
                    break;
                }
                if (collisionAction.IsSolid() == true)
                {
                    // dY compares the centres against a third of the collider height. With a
                    // height of 1, a player more than 0.33 above the block is resting on it, more
                    // than 0.33 below is hitting its underside, and anything in between is treated
                    // as hitting a side.
                    float dY = (Y - collision.Y);

                    //if moving up
                    if (dY > Collider.Size.Y / 3)
                    {
                        Speed.Y = 0;
                        // Moves up 0.01 at a time until no longer touching, leaving the player
                        // resting just above the block.
                        while (DetectCollision(collision) == true)
                        {
                            Y += 0.01F;
                        }
                        onGround = true;
                    }
                    //if moving down
                    else if (dY < -(Collider.Size.Y / 3))
                    {
                        Speed.Y = 0;
                        while (DetectCollision(collision) == true)
                        {
                            Y -= 0.01F;
                        }
                    }
                    //totaly in block
                    else
                    {
                        // Side hit: horizontal speed is reversed and halved (0.2 becomes -0.1),
                        // and the player returns to last frame's position.
                        Speed.X = -Speed.X * 0.5F;
                        Position = Position_previous;
                    }

                    // A probe 0.01 to the right (and 0.001 up) that touches this block nudges the
                    // player left; the mirror probe below nudges it right.
                    if (CollisionsAtPosition(new Vector3(0.01F, 0.001F, 0), collision, true))
                    {
                        Speed.X -= 0.01F;
                    }
                    if (CollisionsAtPosition(new Vector3(-0.01F, 0.001F, 0), collision, true))
                    {
                        Speed.X += 0.01F;
                    }
                }
            }
            return onGround;
        }


        void switchColor()
        {
            // Starts from the full palette and removes each colour that a player in the room is
            // currently using.
            List<string> availableColors = new List<string>(playerColors);
            foreach (instance_player player in Game.CurrentRoom.GetInstancesByType(typeof(instance_player)))
            {
                if (availableColors.Contains(player.PlayerColor)) availableColors.Remove(player.PlayerColor);
            }

            // If every colour is taken, nothing changes and no update is sent. The filtered list
            // can change size as players join, so the index wraps to 0 when the next one would run
            // past the end. Example: with 3 free colours and a previous pick of 2, the next pick
            // is index 0.
            if (availableColors.Count > 0)
            {
                if ((previousColorPick + 1) < availableColors.Count)
                {
                    PlayerColor = availableColors[previousColorPick + 1];
                    previousColorPick++;
                }
                else
                {
                    PlayerColor = availableColors[0];
                    previousColorPick = 0;
                }
                // The colour is applied locally, then sent through SendUpdate because PlayerColor
                // is an update field.
                Model.SetColor(Color.FromHex(PlayerColor));
                SendUpdate();
            }
        }




        /// <summary>
        /// Only a change of state builds or removes the sphere model and collider; calling it again
        /// with the same value does nothing.
        /// </summary>
        public void SetActive(bool active)
        {
            if (active == true && isActive == false)
            {
                Model.SetSphere();
                Model.SetColor(Color.FromHex(PlayerColor));
                Collider.SetSphere(1);

                isActive = true;
            }
            else if (active == false && isActive == true)
            {
                Model.Delete();
                Collider.Delete();

                isActive = false;
            }
        }
    }
}
