/*
 * Builds a compact map: a background, two wall segments at x = -20 and x = 20, and the spawn and
 * finish placed three units apart on the left. The start, stop and per-frame hooks do nothing.
 */
using Urho;
using GDF;

namespace GDF_BeatYourBuddy
{
    public class MapPreset_bridge : MapPreset
    {
        public MapPreset_bridge(Room room, instance_host host) : base(room, host) { }

        public override void MapCreate()
        {
            // The background sits at z = 1, behind the gameplay plane at z = 0.
            instance_background background = (instance_background)Room.InstanceCreate(0, 8, 1, typeof(instance_background));
            background.SetSize(new Vector3(57, 32, 1));

            var leftWall = (instance_gameObject)Room.InstanceCreate(-20, 0, 0, typeof(instance_wall));
            leftWall.SetSize(new Vector3(11, 1, 1));
            var rightWall = (instance_gameObject)Room.InstanceCreate(20, 0, 0, typeof(instance_wall));
            rightWall.SetSize(new Vector3(11, 1, 1));

            Room.InstanceCreate(-22, 5, 0, typeof(instance_spawn));

            Room.InstanceCreate(-19, 5, 0, typeof(instance_finish));
        }



        public override void MapGameStart() { }
        public override void MapGameStop() { }

        public override void MapStep() { }
    }
}
