/*
 * Base class for one stage of the lobby room's game flow. Every stage shares a full-screen overlay
 * that is used as a wipe between stages. The room calls StageStep each frame, which animates the
 * overlay and then runs the subclass Step. BeginRoomTransition slides the overlay in from above;
 * once it covers the screen, the host's GameStage is set to the requested stage. EndRoomTransition
 * slides the overlay down and off the screen.
 */
using GDF;
using Urho;
using GDF.Enums;

namespace GDF_BeatYourBuddy
{
    public abstract class RoomGameStage
    {
        public room_lobby MasterRoom;

        public bool HasInitialized = false;
        public bool RoomTransitionReady = true;
        public bool RoomIsTransitioning = false;
        /// <summary>
        /// The stage written to the host when the incoming wipe finishes; it is set by
        /// BeginRoomTransition.
        /// </summary>
        room_lobby.GameStages transitionToStage = room_lobby.GameStages._1_WaitingForPlayers;

        public RoomGameStage(room_lobby masterRoom)
        {
            MasterRoom = masterRoom;
            // The overlay elements are created once per room and reused by later stages, which
            // only look them up by name.
            if (MasterRoom.Element2dExists("roomtransition") == false)
            {
                // The overlay is created at Y = 0, covering the UI. This matches the starting
                // state, where RoomTransitionReady is true and no transition is running.
                Rectangle2d transitionScreenBG = MasterRoom.Rectangle2dCreate("roomtransition", 0, 0, 32, MasterRoom.UIHeight, Depth.FullscreenOverlay);
                transitionScreenBG.BorderSize = 0;
                transitionScreenBG.FillColor = Color.FromByteFormat(0, 0, 0, 50);
                MasterRoom.Text2dCreate("transitiontext", "laden...", 16, 8, 20, true, Depth.FullscreenOverlay + 3);
            }
        }

        public abstract void Start();


        protected abstract void Step();


        public abstract void Destroy();


        public void StageStep()
        {
            Rectangle2d transitionScreenBG = MasterRoom.GetRectangle2d("roomtransition");
            if (RoomIsTransitioning == true && transitionScreenBG != null)
            {
                // Outgoing wipe: the overlay moves down one unit per frame until it reaches
                // UIHeight. It is then parked above the screen at -UIHeight, ready for the next
                // incoming wipe. For example, with a UIHeight of 600 this takes 600 frames.
                if (RoomTransitionReady == true)
                {
                    if (transitionScreenBG.Y < MasterRoom.UIHeight)
                    {
                        transitionScreenBG.Y++;
                    }
                    else
                    {
                        transitionScreenBG.Y = -MasterRoom.UIHeight;
                        RoomTransitionReady = false;
                        RoomIsTransitioning = false;
                    }
                }
                else
                {
                    // Incoming wipe: starting from -UIHeight, the overlay climbs one unit per
                    // frame. Past -1 it snaps to 0, and only then is the host's stage switched, so
                    // the new stage begins while the screen is fully covered.
                    if (transitionScreenBG.Y < -1)
                    {
                        transitionScreenBG.Y++;
                    }
                    else
                    {
                        transitionScreenBG.Y = 0;
                        RoomTransitionReady = true;
                        RoomIsTransitioning = false;

                        instance_host host = (instance_host)MasterRoom.GetInstanceByType(typeof(instance_host));
                        // The host stores GameStage as a byte, so the enum value is narrowed here.
                        host.GameStage = (byte)transitionToStage;
                    }
                }

                Text2d transitionScreenText = MasterRoom.GetText2d("transitiontext");
                // The text is shown only while its Y lies strictly inside the overlay's vertical
                // span, so it travels in and out with the wipe.
                if (transitionScreenText.Y > transitionScreenBG.Y && transitionScreenText.Y < transitionScreenBG.Y + MasterRoom.UIHeight)
                {
                    transitionScreenText.Visible = true;
                }
                else
                {
                    transitionScreenText.Visible = false;
                }
            }
            // Subclass logic runs every frame, including during a transition.
            Step();
        }

        public void BeginRoomTransition(room_lobby.GameStages toStage, string displayText)
        {
            // Setting Ready to false selects the incoming branch in StageStep.
            RoomTransitionReady = false;
            RoomIsTransitioning = true;
            transitionToStage = toStage;
            MasterRoom.GetText2d("transitiontext").SetText(displayText);
        }

        /// <summary>
        /// Starts the outgoing wipe. StageStep clears RoomIsTransitioning once the overlay has left
        /// the screen.
        /// </summary>
        protected void EndRoomTransition()
        {
            RoomTransitionReady = true;
            RoomIsTransitioning = true;
        }
    }
}
