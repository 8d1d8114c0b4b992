/*
 * Defines the placeable blocks, map markers and the networked match controller for a multiplayer
 * building game. instance_gameObject is the shared base: Start runs CreateModel and then
 * StartGameObject, and each frame it calls StepGameObject on both master and slave. It also
 * handles the Position and Size sync and the delayed destruction countdown. The block subclasses
 * reshape the model and collider and react to a player through CollisionAction. instance_host
 * rebuilds the per-map and per-team player lists every frame. On the master, during the
 * block-building stage, it compares each player's remaining blocks with a one-frame-old snapshot
 * and rotates the per-map turn index, sending updates so slaves follow.
 */
namespace GDF_BeatYourBuddy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GDF;
    using Urho;

    public class instance_block_explosion : instance_block
    {
        public instance_block_explosion(uint id) : base(id) {}
        /// <summary>
        /// Sets the cost only; the sphere model and slightly shrunken sphere collider come from
        /// CreateModel.
        /// </summary>
        protected override void StartBlock()
        {
            CreditCost = 400;
        }
        public override void CreateModel()
        {
            Model.SetSphere();
            Collider.SetSphere(0.99f);
            Model.SetTexture("blocks/explosion.png", 1.0f, 1.0f);
        }
        /// <summary>
        /// Adds a unit-length push to the player's speed. The angle between the block's and the
        /// player's positions is taken in the XZ plane, so the game's X and Y are passed as X and
        /// Z. The resulting direction's X and Z are written back into speed X and Y. The player is
        /// also moved back to last frame's position, so the push starts from outside the sphere.
        /// </summary>
        public override bool CollisionAction(instance_player player)
        {
            float angle = Methods._2D_DirectionBetweenPoints(new Vector3(X, 0, Y), new Vector3(player.X, 0, player.Y));
            Vector3 direction = Methods._2D_PointInDirection(Vector3.Zero, angle, 1f);
            player.Speed += new Vector3(direction.X, direction.Z, 0);
            player.Position = player.Position_previous;
            return true;
        }
    }

    public class instance_block_delete : instance_block
    {
        /// <summary>
        /// Placement is refused on any wall overlap and allowed only when at least one block
        /// overlaps, so placing it on empty ground is refused too.
        /// </summary>
        public override bool IsAllowedToPlaceOnCurrentPosition { get { if(DetectCollision(typeof(instance_wall), true)) return false; else if(DetectCollision(typeof(instance_block), true)) return true; else return false; } }
        public instance_block_delete(uint id) : base(id) {}
        protected override void StartBlock()
        {
            CreditCost = 400;
        }
        public override void CreateModel()
        {
            Model.SetBox();
            Model.SetTexture("blocks/garbage.png", 1.0f, 1.0f);
        }
        protected override void StepBlock()
        {
        }
        public override bool CollisionAction(instance_player player)
        {
            return false;
        }
        /// <summary>
        /// Blocks this instance masters are destroyed at once. Any other overlapping block is
        /// flagged with DestroyBlock and sent through SendSlaveToMasterUpdate. The self-destruct
        /// timer is set inside the loop, so the delete block only removes itself when it hit at
        /// least one block; repeated calls just reset the count to 30.
        /// </summary>
        public override void OnPlacement()
        {
            base.OnPlacement();
            foreach(instance_block c in DetectCollisions(typeof(instance_block), true)) {
                if (c.IsMaster) {
                    c.Destroy(true);
                } else {
                    c.DestroyBlock = true;
                    c.SendSlaveToMasterUpdate();
                }
                DestroyAfterFrames(30);
            }
        }
    }

    public class instance_block_magnet : instance_block
    {
        /// <summary>
        /// Refuses placement when the nearest magnet is closer than 6 units. For example, 5.9 is
        /// refused, while exactly 6.0 falls through to the base rule.
        /// </summary>
        public override bool IsAllowedToPlaceOnCurrentPosition
        {
            get
            {
                Instance magnet = InstanceNearest(typeof(instance_block_magnet), true);
                if (magnet != null && Methods._3D_DistanceBetweenPoints(Position, magnet.Position) < 6) return false;
                return base.IsAllowedToPlaceOnCurrentPosition;
            }
        }
        public instance_block_magnet(uint id) : base(id) {}
        protected override void StartBlock()
        {
            CreditCost = 200;
        }
        public override void CreateModel()
        {
            Model.SetBox();
            Model.SetTexture("blocks/magnet.png", 1.0f, 1.0f);
        }
        public override bool CollisionAction(instance_player player)
        {
            return false;
        }
    }

    public class instance_block_anchor : instance_block
    {
        public instance_block_anchor(uint id) : base(id) {}
        protected override void StartBlock()
        {
            CreditCost = 100;
        }
        public override void CreateModel()
        {
            Model.SetBox();
            Model.SetTexture("blocks/anchor.png", 1.0f, 1.0f);
        }
        public override bool CollisionAction(instance_player player)
        {
            return false;
        }
    }

    /// <summary>
    /// Reuses instance_block_jump's CollisionAction unchanged; only JumpSpeed, cost and texture
    /// differ.
    /// </summary>
    public class instance_block_jump_tripple : instance_block_jump
    {
        public instance_block_jump_tripple(uint id) : base(id) {}
        /// <summary>
        /// Does not call the base StartBlock, so both values here replace the single jump's 0.3 and
        /// 50.
        /// </summary>
        protected override void StartBlock()
        {
            JumpSpeed = 0.5f;
            CreditCost = 150;
        }
        public override void CreateModel()
        {
            Model.SetBox();
            Model.SetTexture("blocks/chevron_tripple.png", 1.0f, 1.0f);
        }
    }

    public class instance_block_jump_double : instance_block_jump
    {
        public instance_block_jump_double(uint id) : base(id) {}
        protected override void StartBlock()
        {
            JumpSpeed = 0.4f;
            CreditCost = 100;
        }
        public override void CreateModel()
        {
            Model.SetBox();
            Model.SetTexture("blocks/chevron_double.png", 1.0f, 1.0f);
        }
    }

    public class instance_block_jump : instance_block
    {
        /// <summary>
        /// Field initializer default; StartBlock in each subclass overwrites it before use.
        /// </summary>
        public float JumpSpeed = 0.3f;
        public instance_block_jump(uint id) : base(id) {}
        protected override void StartBlock()
        {
            CreditCost = 50;
        }
        public override void CreateModel()
        {
            Model.SetBox();
            Model.SetTexture("blocks/chevron_single.png", 1.0f, 1.0f);
        }
        /// <summary>
        /// The branches test above, then below, then right, then left. A player whose centre is
        /// past both a vertical and a horizontal edge is therefore handled as above or below. A
        /// centre inside both extents matches no branch and leaves the speed untouched, yet the
        /// method still returns true.
        /// </summary>
        public override bool CollisionAction(instance_player player)
        {
            // Only exact rounded values of 0, 90, 180 and 270 select a behaviour. For example,
            // 89.6 rounds to 90, while 45, -90 or 360 match none of them. Those rotations change
            // no speed, but the push-out loop still runs.
            double sideAngledBase90 = Math.Round(Rotation);

            //above the block
            if (player.Y > Y + Collider.Size.Y / 2) {
                if (sideAngledBase90 == 0) {
                    player.Speed.Y = JumpSpeed;
                }
                if (sideAngledBase90 == 90) {
                    player.Speed.X = -JumpSpeed;
                    player.Speed.Y = 0;
                    // While the key is held, the player's own JumpSpeed is added on top of the
                    // zeroed vertical speed, so it can still jump while being pushed sideways.
                    if (player.GetKey(Key.Up)) {
                        player.Speed.Y += player.JumpSpeed;
                    }
                }
                if (sideAngledBase90 == 270) {
                    player.Speed.X = JumpSpeed;
                    player.Speed.Y = 0;
                    if (player.GetKey(Key.Up)) {
                        player.Speed.Y += player.JumpSpeed;
                    }
                }
                if (sideAngledBase90 == 180) {
                    player.Speed.Y = 0;
                }

                //fix collision while pushed into block
                while (player.DetectCollision(this)) player.Y += 0.01f;
            }
            //below the block
            else if (player.Y < Y - Collider.Size.Y / 2) {
                if (sideAngledBase90 == 0) {
                    player.Speed.Y = 0;
                }
                if (sideAngledBase90 == 90) {
                    player.Speed.X = -JumpSpeed;
                    player.Speed.Y = 0;
                }
                if (sideAngledBase90 == 270) {
                    player.Speed.X = JumpSpeed;
                    player.Speed.Y = 0;
                }
                if (sideAngledBase90 == 180) {
                    player.Speed.Y = -JumpSpeed;
                }

                //fix collision while pushed into block
                while (player.DetectCollision(this)) player.Y -= 0.01f;
            }
            //at right of block
            else if (player.X > X + Collider.Size.X / 2) {
                if (sideAngledBase90 == 0) {
                    player.Speed.X = 0;
                    player.Speed.Y = JumpSpeed;
                }
                if (sideAngledBase90 == 90) {
                    player.Speed.X = 0;
                }
                if (sideAngledBase90 == 270) {
                    player.Speed.X = JumpSpeed;
                }
                if (sideAngledBase90 == 180) {
                    player.Speed.X = 0;
                    player.Speed.Y = -JumpSpeed;
                }

                //fix collision while pushed into block
                while (player.DetectCollision(this)) player.X += 0.01f;
            }
            //at left of block
            else if (player.X < X - Collider.Size.X / 2) {
                if (sideAngledBase90 == 0) {
                    player.Speed.X = 0;
                    player.Speed.Y = JumpSpeed;
                    // Only this case also restores the previous position, unlike the mirrored
                    // right-side case at rotation 0.
                    player.Position = player.Position_previous;
                }
                if (sideAngledBase90 == 90) {
                    player.Speed.X = -JumpSpeed;
                }
                if (sideAngledBase90 == 270) {
                    player.Speed.X = 0;
                }
                if (sideAngledBase90 == 180) {
                    player.Speed.X = 0;
                    player.Speed.Y = -JumpSpeed;
                }

                //fix collision while pushed into block
                while (player.DetectCollision(this)) player.X -= 0.01f;
            }

            // Always true here, whichever branch ran.
            return true;
        }
    }

    public class instance_finish : instance_gameObject
    {
        public instance_finish(uint id) : base(id) {}
        public override void CreateModel()
        {
            Model.SetSphere();
            Model.SetTexture("stars.png", 1, 1);
            Model.SetMaterial(Enums.Material.TechsOnly, Color.Green);
            FacingDirectionSpeed.Y = 0.5f;
        }
        /// <summary>
        /// Runs after CreateModel, so this size and sphere collider replace whatever CreateModel
        /// set up.
        /// </summary>
        protected override void StartGameObject()
        {
            Model.Size = Vector3.One * 3f;
            Collider.SetSphere(Model.Size.X);
        }
        protected override void StepGameObject()
        {
            
        }
        public override bool CollisionAction(instance_player player)
        {
            return false;
        }
    }

    /// <summary>
    /// The only type in this file that reports itself solid through ICollisionAction; touching it
    /// triggers no action.
    /// </summary>
    public class instance_wall : instance_gameObject, ICollisionAction
    {
        public instance_wall(uint id) : base(id) {}
        public override void CreateModel()
        {
            Model.SetBox();
            // The texture repeats 4 times along one axis and once along the other.
            Model.SetTexture("crate.jpg", 4, 1);
            Collider.SetBox(Vector3.One * 0.99f);
        }
        protected override void StartGameObject()
        {
        }
        protected override void StepGameObject()
        {
        }
        public override bool CollisionAction(instance_player player)
        {
            return false;
        }
        public bool IsSolid() { return true; }
    }

    public class instance_spawn : instance_gameObject
    {
        public instance_spawn(uint id) : base(id) {}
        /// <summary>
        /// The 1.6 size and box collider set here are overwritten by StartGameObject, which runs
        /// right after. The final size is 3 with a sphere collider of 3.
        /// </summary>
        public override void CreateModel()
        {
            Model.SetSphere();
            Model.Size = Vector3.One * 1.6f;
            Model.SetTexture("stars.png", 1, 1);
            Model.SetMaterial(Enums.Material.TechsOnly, Color.Yellow);
            Collider.SetBox(Vector3.One * 0.99f);
            FacingDirectionSpeed.Y = 0.5f;
        }
        protected override void StartGameObject()
        {
            Model.Size = Vector3.One * 3f;
            Collider.SetSphere(Model.Size.X);
        }
        protected override void StepGameObject()
        {
        }
        public override bool CollisionAction(instance_player player)
        {
            return false;
        }
    }

    /// <summary>
    /// Field sync is declared by name strings: creation and update messages carry Position and
    /// Size, and the other categories carry nothing.
    /// </summary>
    public class instance_gameObject : InstanceMultiplay
    {
        public instance_player Owner;
        /// <summary>
        /// -1 means no countdown is pending; any other value is the number of master steps left
        /// before destruction.
        /// </summary>
        private int destroyCounter = -1;
        /// <summary>
        /// Zero is treated as "not set" when received, so a zero size never overwrites the local
        /// one.
        /// </summary>
        public Vector3 Size;
        public bool Solid = false;

        public override Enums.NetworkSynchronisationMode SynchonisationMode => Enums.NetworkSynchronisationMode.Continually;
        public override List<String> SynchronizedFields_continually => new List<String>() {};
        public override List<String> SynchronizedFields_creation => new List<String>() { "Position", "Size" };
        public override List<String> SynchronizedFields_destruction => new List<string>() {};
        public override List<String> SynchronizedFields_update => new List<String>() { "Position", "Size"};
        public override List<String> SynchronizedFields_slaveToMasterUpdate => new List<string>() { };
        /// <summary>
        /// The buffer is cast without a check, so it must be an instance_gameObject. Size goes
        /// through SetSize so the model and collider follow, and that call only sends an update
        /// back out when this side is master.
        /// </summary>
        public override void NetworkValuesReceived(Enums.NetworkMessageType messageType, Instance buffer)
        {
            instance_gameObject bufferGameObject = (instance_gameObject)buffer;

            if(messageType == Enums.NetworkMessageType.Update || messageType == Enums.NetworkMessageType.Creation) {
                Position = bufferGameObject.Position;
                if (bufferGameObject.Size != Vector3.Zero) {
                    SetSize(bufferGameObject.Size);
                }
            }
        }

        public instance_gameObject(uint id) : base(id) { }

        /// <summary>
        /// The order matters: subclasses build their shape in CreateModel and then adjust it in
        /// StartGameObject.
        /// </summary>
        protected override void Start() {
            CreateModel();
            StartGameObject();
        }
        public virtual void CreateModel()
        {
            Model.SetBox();
            Model.SetTexture("crate.jpg", 1, 1);
            Collider.SetBox(Vector3.One * 0.99f);
        }
        protected virtual void StartGameObject()
        {
        }
        protected virtual void StepGameObject()
        {
        }
        public virtual bool CollisionAction(instance_player player)
        {
            return false;
        }
        /// <summary>
        /// The count is only advanced in Step_Master, so a slave calling this never destroys
        /// anything itself.
        /// </summary>
        public void DestroyAfterFrames(int frames)
        {
            destroyCounter = frames;
        }

        /// <summary>
        /// The counter is checked before it is decremented. With DestroyAfterFrames(30), steps 1 to
        /// 30 count 30 down to 1, and step 31 sees 0 and destroys. A value of 0 destroys on the
        /// next master step.
        /// </summary>
        protected override void Step_Master() {
            if (destroyCounter != -1) {
                if (destroyCounter <= 0) {
                    Destroy(true);
                }
                destroyCounter--;
            }
            StepGameObject();
            step();
        }
        protected override void Step_Slave() {
            StepGameObject();
            step();
        }
        private void step() { }
        /// <summary>
        /// The collider is kept at 99% of the size, the same margin CreateModel uses.
        /// </summary>
        public void SetSize(Vector3 size)
        {
            Size = size;
            Model.Size = size;
            Collider.SetBox(size * 0.99f);
            if (IsMaster) SendUpdate();
        }
    }
    public class instance_background : instance_gameObject
    {
        public instance_background(uint id) : base(id) {}
        /// <summary>
        /// Replaces the base Start entirely, so neither CreateModel nor StartGameObject runs. The
        /// collider is matched to the model's current size.
        /// </summary>
        protected override void Start() {
            Model.SetBox();
            Model.SetTexture("background0.png", 1, 1);
            Model.SetMaterial(Enums.Material.Unlit);
            Collider.SetBox(Model.Size);
        }
    }

    /// <summary>
    /// Holds the shared match state. The master drives the build-turn rotation, and slaves receive
    /// stage, credits, map, team and turn values through the network lists.
    /// </summary>
    public class instance_host : InstanceMultiplay
    {
        /// <summary>
        /// Per-map turn index into the values of MapBuilders for that map, which are ordered by
        /// network id; 0 is the lowest id.
        /// </summary>
        public byte Map1PlayerTurn = 0, Map2PlayerTurn = 0, Map3PlayerTurn = 0, Map4PlayerTurn = 0;

        byte gameStage = (int)room_lobby.GameStages._1_WaitingForPlayers;
        private int buildBlockTime = 600; //How long does a player have to build a block if another player built one
        /// <summary>
        /// Every assignment on the master pushes a full update, including assignments made while
        /// handling received values.
        /// </summary>
        public byte GameStage { get { return gameStage; } set { gameStage = value; if (IsMaster) { SendUpdate(); } } }

        public string GameName = "verbinden...";
        public int Credits = 1000;
        public byte MapPreset = 1;
        public int TimeLeft = 7200;
        public byte MapPlaying = 1; //Current map being played on 1-4
        public byte TeamPlaying = 1; //Current team playing on 1-4
        public int BuildBlockTimeLeft = 1000;//while no one builds a block, this decrements
        public int BuildersBlocksLeft = 100;//All builder's blocks combined left to build with

        public byte RoundsPerTeamPerMap = 3;
        public byte CurrentRound = 1;

        public SortedList<int, SortedList<byte, instance_player>> MapBuilders = new SortedList<int, SortedList<byte, instance_player>>();//players per map, keyed by map number, each sorted by network id
        public SortedList<byte, int> PlayerBlocksLeft = new SortedList<byte, int>(); //used to keep track of how many blocks a player has left
        public SortedList<int, SortedList<byte, instance_player>> TeamPlayers = new SortedList<int, SortedList<byte, instance_player>>();//players per team, keyed by team number, each sorted by network id

        public instance_host(uint id) : base(id) {

        }
        /// <summary>
        /// The mode combines the SlaveToMaster and Continually flags, although the slave-to-master
        /// field list is empty.
        /// </summary>
        public override Enums.NetworkSynchronisationMode SynchonisationMode => Enums.NetworkSynchronisationMode.SlaveToMaster | Enums.NetworkSynchronisationMode.Continually;
        public override List<String> SynchronizedFields_continually => new List<String>() { "TimeLeft", "BuildBlockTimeLeft", "CurrentRound" };
        public override List<String> SynchronizedFields_creation => new List<String>() { "GameName", "Credits", "GameStage", "MapPreset" };
        public override List<String> SynchronizedFields_destruction => new List<string>() { };
        public override List<String> SynchronizedFields_update => new List<String>() { "Credits", "GameStage", "MapPreset", "Map1PlayerTurn", "Map2PlayerTurn", "Map3PlayerTurn", "Map4PlayerTurn", "MapPlaying", "TeamPlaying" };
        public override List<String> SynchronizedFields_slaveToMasterUpdate => new List<string>() { };
        /// <summary>
        /// Each message type copies only its own group of fields. Creation sets GameName once, and
        /// the turn indices, MapPlaying and TeamPlaying arrive only with Update. The buffer must be
        /// an instance_host.
        /// </summary>
        public override void NetworkValuesReceived(Enums.NetworkMessageType messageType, Instance buffer)
        {
            instance_host bufferHost = (instance_host)buffer;

            if (messageType == Enums.NetworkMessageType.Creation) {
                GameName = bufferHost.GameName;
            }
            if (messageType == Enums.NetworkMessageType.Update || messageType == Enums.NetworkMessageType.Creation) {
                Credits = bufferHost.Credits;
                GameStage = bufferHost.GameStage;
                MapPreset = bufferHost.MapPreset;
            }
            // The continual fields arrive as Continually, not under Update or Creation, so they
            // are copied only in this branch.
            if (messageType == Enums.NetworkMessageType.Continually) {
                TimeLeft = bufferHost.TimeLeft;
                BuildBlockTimeLeft = bufferHost.BuildBlockTimeLeft;
                CurrentRound = bufferHost.CurrentRound;
            }
            if (messageType == Enums.NetworkMessageType.Update) {
                Map1PlayerTurn = bufferHost.Map1PlayerTurn;
                Map2PlayerTurn = bufferHost.Map2PlayerTurn;
                Map3PlayerTurn = bufferHost.Map3PlayerTurn;
                Map4PlayerTurn = bufferHost.Map4PlayerTurn;
                MapPlaying = bufferHost.MapPlaying;
                TeamPlaying = bufferHost.TeamPlaying;
            }
        }
        /// <summary>
        /// Deletes the model so the controller is invisible. The key check runs only once, at
        /// start.
        /// </summary>
        protected override void Start() {
            Model.Delete();
            if (GetKeyPress(Key.Q)) {
                GameName += ".";
                SendUpdate();
            }
        }

        /// <summary>
        /// The player lists are rebuilt before the building logic, so MapBuilders and the turn
        /// lookups reflect this frame's players.
        /// </summary>
        protected override void Step_Master() {
            updateMapAndTeamPlayers();

            if (GameStage < (int)room_lobby.GameStages._4_BuildingBlocks) {
                BuildersBlocksLeft = 0;
            }

            // Three separate passes over the players per frame: seed and sum, then check turns,
            // then refresh the snapshot.
            if (GameStage == (int)room_lobby.GameStages._4_BuildingBlocks) {
                int builderCount = 0;
                BuildersBlocksLeft = 0;
                foreach (instance_player player in GDF.Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true)) {
                    // A player seen for the first time is seeded with its current count. That
                    // makes its first frame look unchanged instead of counting as a built block.
                    if (!PlayerBlocksLeft.ContainsKey(player.OwnerNetworkId)) PlayerBlocksLeft.Add(player.OwnerNetworkId, player.BlocksLeft);

                    // Ready players are left out of both the remaining-block total and the count
                    // of active builders.
                    if (!player.Ready) {
                        BuildersBlocksLeft += PlayerBlocksLeft[player.OwnerNetworkId];
                        if (PlayerBlocksLeft[player.OwnerNetworkId] > 0) builderCount++;
                    }
                }
                foreach (instance_player player in GDF.Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true)) {
                    // A turn is treated as spent when this player's block count differs from the
                    // last frame's snapshot, when the build timer has run out, or when the player
                    // on turn has no blocks left while another builder on its map still has some;
                    // the snapshot is refreshed only after this loop, so the order of the three
                    // loops matters.
                    if (!(PlayerBlocksLeft[player.OwnerNetworkId] == player.BlocksLeft && BuildBlockTimeLeft > 0) || (PlayerBlocksLeft[player.OwnerNetworkId] == 0 && GetPlayerOnTurnObject(player.Map) == player && MapBuilders[player.Map].Values.Any(p => p.BlocksLeft > 0))) { //If a block was just built (ie, the blocksLeft has changed for the player)
                        // The turn advances while any player still has blocks, so a player without
                        // blocks on turn passes it on even when only one builder is left.
                        if(builderCount > 0) {
                            // Advances the turn on the acting player's own map only.
                            IncrementPlayerTurn(player.Map);
                        }
                        // The reset happens inside the loop. After a timeout, the first player
                        // checked resets the timer to 600, so later players in the same frame see
                        // time left and advance only if their own count changed.
                        BuildBlockTimeLeft = buildBlockTime;
                    }
                }
                foreach (instance_player player in GDF.Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true)) {
                    PlayerBlocksLeft[player.OwnerNetworkId] = player.BlocksLeft;
                }
                // One tick per master frame, so buildBlockTime is counted in frames.
                BuildBlockTimeLeft--;
            }
        }
        protected override void Step_Slave() {
            updateMapAndTeamPlayers();
        }

        /// <summary>
        /// Rebuilt from scratch on master and slave every frame, so departed players disappear at
        /// once. Each OwnerNetworkId must be unique within a map and within a team, because
        /// SortedList.Add throws ArgumentException on a duplicate key.
        /// </summary>
        private void updateMapAndTeamPlayers()
        {
            MapBuilders.Clear();
            TeamPlayers.Clear();

            foreach (instance_player player in GDF.Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true)) {
                if (!MapBuilders.ContainsKey(player.Map)) MapBuilders.Add(player.Map, new SortedList<byte, instance_player>());
                MapBuilders[player.Map].Add(player.OwnerNetworkId, player);

                if (!TeamPlayers.ContainsKey(player.Team)) TeamPlayers.Add(player.Team, new SortedList<byte, instance_player>());
                TeamPlayers[player.Team].Add(player.OwnerNetworkId, player);
            }
        }

        /// <summary>
        /// If the stored index has run past the end, for example after a player left, that map's
        /// index is reset to 0 locally and the first player is returned. This reset is not sent as
        /// an update.
        /// </summary>
        public instance_player GetPlayerOnTurnObject(byte map)
        {
            if (MapBuilders[map].Values.Count > GetPlayerTurn(map)) {
                return MapBuilders[map].Values.ElementAt(GetPlayerTurn(map));
            } else {
                if (map == 1) Map1PlayerTurn = 0;
                if (map == 2) Map2PlayerTurn = 0;
                if (map == 3) Map3PlayerTurn = 0;
                if (map == 4) Map4PlayerTurn = 0;
                return MapBuilders[map].Values.ElementAt(GetPlayerTurn(map));
            }

        }
        /// <summary>
        /// Maps outside 1 to 4 always yield turn 0.
        /// </summary>
        public int GetPlayerTurn(byte map)
        {
            if (map == 1) return Map1PlayerTurn;
            else if (map == 2) return Map2PlayerTurn;
            else if (map == 3) return Map3PlayerTurn;
            else if (map == 4) return Map4PlayerTurn;
            else return 0;
        }
        /// <summary>
        /// Wraps around the current builder count. For example, with 3 players on map 2 and turn 2,
        /// the increment gives 3, which is ≥ 3, so the turn becomes 0. The update is sent even when
        /// the map number matches none of the four.
        /// </summary>
        public void IncrementPlayerTurn(int map)
        {
            if(map == 1) { Map1PlayerTurn++; if (Map1PlayerTurn >= MapBuilders[map].Count) Map1PlayerTurn = 0; }
            if(map == 2) { Map2PlayerTurn++; if (Map2PlayerTurn >= MapBuilders[map].Count) Map2PlayerTurn = 0; }
            if(map == 3) { Map3PlayerTurn++; if (Map3PlayerTurn >= MapBuilders[map].Count) Map3PlayerTurn = 0; }
            if(map == 4) { Map4PlayerTurn++; if (Map4PlayerTurn >= MapBuilders[map].Count) Map4PlayerTurn = 0; }
            SendUpdate();
        }
        
    }
    
}
