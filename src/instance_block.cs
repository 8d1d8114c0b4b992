/*
 * A networked level block. The master client controls its lifetime and sends Position and Rotation
 * on creation and update. Other clients can only request removal through the DestroyBlock flag.
 * Start deletes the model; the shared per-frame step rebuilds the model and collider when Display
 * turns on and applies the owner's colour. Subclasses hook in through StartBlock, StepBlock,
 * CollisionAction and OnPlacement, and IsAllowedToPlaceOnCurrentPosition decides whether the block
 * may be placed where it currently is.
 */
using System;
using System.Collections.Generic;
using Urho;
using GDF;
using GDF.Enums;

namespace GDF_BeatYourBuddy
{
    public class instance_block : InstanceMultiplay, ICollisionAction
    {
        //Synchronized Fields
        public float Rotation = 0;
        /// <summary>
        /// This is the only field in the slave-to-master list. When it arrives set in a
        /// MasterToSlaveUpdate message, the receiving block destroys itself.
        /// </summary>
        public bool DestroyBlock = false;


        protected bool Solid = true;
        /// <summary>
        /// A value of -1 means no countdown is running; any other value is the number of master
        /// frames left before destruction.
        /// </summary>
        int destroyCounter = -1;
        public int CreditCost = 10;
        public instance_player Owner;
        /// <summary>
        /// Controls model creation in step(): the model and collider exist only while Display is
        /// true. displayPrevious remembers the last value seen, so step() acts only when Display
        /// changes.
        /// </summary>
        public bool Display = false;
        bool displayPrevious = false;


        public instance_block(uint id) : base(id) { }


        //--------------------------------------------------
        //Settings
        public override NetworkSynchronisationMode SynchonisationMode
        {
            // Destruction mode. With the lists below, nothing is sent continually; Position and
            // Rotation are sent on creation and update.
            get { return NetworkSynchronisationMode.Destruction; }
        }
        public override List<string> SynchronizedFields_continually
        {
            get { return new List<string>() { }; }
        }
        public override List<string> SynchronizedFields_creation
        {
            get { return new List<string>() { "Position", "Rotation" }; }
        }
        public override List<string> SynchronizedFields_destruction
        {
            get { return new List<string>() { }; }
        }
        public override List<string> SynchronizedFields_update
        {
            get { return new List<string>() { "Position", "Rotation" }; }
        }
        public override List<string> SynchronizedFields_slaveToMasterUpdate
        {
            get { return new List<string>() { "DestroyBlock" }; }
        }

        public override void NetworkValuesReceived(NetworkMessageType messageType, Instance buffer)
        {
            // buffer carries the received values as an instance_block. They are copied
            // selectively, depending on the message type.
            instance_block bufferBlock = (instance_block)buffer;
            if (messageType == NetworkMessageType.Update || messageType == NetworkMessageType.Creation)
            {
                Position = bufferBlock.Position;
                Rotation = bufferBlock.Rotation;
            }
            if (messageType == NetworkMessageType.MasterToSlaveUpdate)
            {
                if(bufferBlock.DestroyBlock)
                {
                    Destroy(true);
                }
            }
        }
        
        protected override void Start()
        {
            //delete the model
            Model.Delete();
            // The default model is removed before the subclass start hook runs. A visible model
            // only returns through CreateModel once Display is set.
            StartBlock();
        }
        public virtual void CreateModel()
        {
            // Subclasses override this to change the block's look. step() calls it each time
            // Display changes from false to true.
            Model.SetBox();
            Model.SetTexture("blocks/block.png");
        }
        protected virtual void StartBlock()
        {
            //for overwrite
        }
        protected virtual void StepBlock()
        {
            //for overwrite
        }
        /// <summary>
        /// Returning true makes the player's collision loop stop handling further collisions this
        /// frame and report that the player is not on the ground.
        /// </summary>
        public virtual bool CollisionAction(instance_player player)
        {
            //for overwrite
            return false;
        }
        public virtual bool IsAllowedToPlaceOnCurrentPosition
        {
            get
            {
                // The rules are checked in order. The block must not overlap a block or wall, and
                // must be at least 5 units from the spawn. Anchors skip the next rule; every other
                // block must touch a block or wall in one of the eight neighbouring cells.
                if (DetectCollision(typeof(instance_block)) == true || DetectCollision(typeof(instance_wall)) == true)
                    return false;
                if (Game.CurrentRoom.InstanceExists(typeof(instance_spawn)) == true)
                {
                    // Example: a block at (-18, 5) is 4 units from a spawn at (-22, 5), so it is
                    // refused.
                    if (Methods._3D_DistanceBetweenPoints(Position, Game.CurrentRoom.GetInstanceByType(typeof(instance_spawn)).Position) < 5)
                        return false;
                }
                if (GetType() == typeof(instance_block_anchor)) return true;
                // Checks the eight one-unit offsets around the block (four sides and four
                // diagonals) for blocks, then the same offsets for walls. Any hit allows
                // placement.
                if (//behind block
                    CollisionsAtPosition(new Vector3(-1, 0, 0), typeof(instance_block)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(1, 0, 0), typeof(instance_block)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(0, -1, 0), typeof(instance_block)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(0, 1, 0), typeof(instance_block)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(-1, -1, 0), typeof(instance_block)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(-1, 1, 0), typeof(instance_block)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(1, -1, 0), typeof(instance_block)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(1, 1, 0), typeof(instance_block)).Length > 0 ||//behind wall
                    CollisionsAtPosition(new Vector3(-1, 0, 0), typeof(instance_wall)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(1, 0, 0), typeof(instance_wall)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(0, -1, 0), typeof(instance_wall)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(0, 1, 0), typeof(instance_wall)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(-1, -1, 0), typeof(instance_wall)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(-1, 1, 0), typeof(instance_wall)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(1, -1, 0), typeof(instance_wall)).Length > 0 ||
                    CollisionsAtPosition(new Vector3(1, 1, 0), typeof(instance_wall)).Length > 0
                    )
                    return true;
                return false;
            }
        }
        /// <summary>
        /// With frames = 0 the block is destroyed on the next master step. With frames = 2 the
        /// counter goes 2, then 1, then 0, and the block is destroyed on the third master step.
        /// </summary>
        public void DestroyAfterFrames(int frames)
        {
            destroyCounter = frames;
        }
        /// <summary>
        /// The colour is applied at once only if the model is already shown. Otherwise step()
        /// applies it when Display turns on.
        /// </summary>
        public void SetOwner(instance_player owner)
        {
            Owner = owner;
            if (Display == true)
            {
                Model.SetMaterial(Material.Shining, Color.FromHex(owner.PlayerColor));
            }
        }

        protected override void Step_Master()
        {
            // The counter is checked before it is decremented, so destruction happens on the step
            // where it is already 0.
            if (destroyCounter != -1)
            {
                if (destroyCounter <= 0)
                {
                    Destroy(true);
                }
                destroyCounter--;
            }
            StepBlock();

            // The master-only logic (the countdown, then StepBlock) runs first. The shared step()
            // runs on both the master and the slaves.
            step();
        }
        protected override void Step_Slave()
        {
            step();
        }

        void step()
        {
            // Horizontal speed decays by 0.1 per frame until Speed.X rounds to zero at one decimal
            // place. For example, 0.34 becomes 0.24, then 0.14, then 0.04, and stops there because
            // 0.4 rounds to 0.
            if (Math.Round(Speed.X * 10) * 0.1 > 0) Speed.X -= 0.1F;
            if (Math.Round(Speed.X * 10) * 0.1 < 0) Speed.X += 0.1F;


            // Only the change from hidden to shown builds the model and a box collider slightly
            // smaller than one unit (0.99).
            if (Display == true && displayPrevious == false)
            {
                displayPrevious = true;
                CreateModel();
                Collider.SetBox(Vector3.One * 0.99F);

                // Where Owner was never set, it is found by looking for the player instance with
                // the same OwnerNetworkId.
                if (Owner == null)
                {
                    foreach (instance_player player in Game.CurrentRoom.GetInstancesByType(typeof(instance_player), true))
                    {
                        if (player.OwnerNetworkId == OwnerNetworkId)
                        {
                            Owner = player;
                            break;
                        }
                    }
                }

                if (Owner != null)
                    Model.SetMaterial(Material.Shining, Color.FromHex(Owner.PlayerColor));
            }
            if (Display == false && displayPrevious == true)
            {
                displayPrevious = false;
                Model.Delete();
            }

            // Rotation is normalised every frame before it is applied to the model's Z rotation.
            Rotation = Methods.CorrectAngle(Rotation);

            Model.Rotation.Z = Rotation;
        }

        public bool IsSolid()
        {
            return Solid;
        }

        /// <summary>
        /// A hook for subclasses; it does nothing by default.
        /// </summary>
        public virtual void OnPlacement() { }
    }
}
