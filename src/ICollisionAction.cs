/*
 * Declares what a solid or interactive object does when a player collides.
 */
using GDF;

namespace GDF_BeatYourBuddy
{
    public interface ICollisionAction
    {
        bool CollisionAction( instance_player player );
        bool IsSolid();
    }
}
