/*
 * Builds the lobby level. It uses the same background and walls as the bridge map, but puts the
 * spawn at x = -22 and the finish at x = 22 on opposite sides. Between them are a staircase of
 * double jump blocks, a rotated jump pad, a magnet and a diagonal row of plain blocks. The hooks
 * are empty, so the layout never changes during play.
 */
using Urho;
using GDF;

namespace GDF_BeatYourBuddy
{
    public class MapPreset_lobby : MapPreset
    {
        public MapPreset_lobby(Room room, instance_host host) : base(room, host) { }

        public override void MapCreate()
        {
            instance_background background = (instance_background)Room.InstanceCreate(0, 8, 1, typeof(instance_background));
            background.SetSize(new Vector3(57, 32, 1));

            var leftWall = (instance_gameObject)Room.InstanceCreate(-20, 0, 0, typeof(instance_wall));
            leftWall.SetSize(new Vector3(11, 1, 1));
            var rightWall = (instance_gameObject)Room.InstanceCreate(20, 0, 0, typeof(instance_wall));
            rightWall.SetSize(new Vector3(11, 1, 1));

            Room.InstanceCreate(-22, 5, 0, typeof(instance_spawn));

            Room.InstanceCreate(22, 5, 0, typeof(instance_finish));





            // Four jump blocks rise from left to right, from (-11, -4) to (-1, 2), moving 3 to 4
            // units across and 2 up per step.
            Room.InstanceCreate(-11, -4, 0, typeof(instance_block_jump_double));
            Room.InstanceCreate(-7, -2, 0, typeof(instance_block_jump_double));
            Room.InstanceCreate(-4, 0, 0, typeof(instance_block_jump_double));
            Room.InstanceCreate(-1, 2, 0, typeof(instance_block_jump_double));

            instance_block jumpPad = (instance_block)Room.InstanceCreate(0, 5, 0, typeof(instance_block_jump_tripple));
            // Rotation is a creation and update field of instance_block, so other clients receive
            // it. Each step applies it to the model's Z rotation.
            jumpPad.Rotation = 270;

            Room.InstanceCreate(-15, 8, 0, typeof(instance_block_magnet));

            Room.InstanceCreate(-11, 8, 0, typeof(instance_block));
            Room.InstanceCreate(-10, 9, 0, typeof(instance_block));
            Room.InstanceCreate(-9, 10, 0, typeof(instance_block));
            Room.InstanceCreate(-8, 11, 0, typeof(instance_block));
        }



        public override void MapGameStart() { }
        public override void MapGameStop() { }

        public override void MapStep() { }
    }
}
