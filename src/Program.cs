/*
 * Entry point. It sets lighting, shadow and quality options, a 60 FPS cap and the multiplayer
 * message interval and string length. It then starts the game at 1680 by 1024 with room_main as
 * the first room and waits for a console line.
 */
using System;
using Urho;
using GDF;
using GDF.Enums;

namespace GDF_BeatYourBuddy
{
    public class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            #region Settings
            Game.Settings.EnableLights = true;
            Game.Settings.EnableShadows = true;
            Game.Settings.AntiAliasing = Quality.Low;
            Game.Settings.ShadowQuality = Quality.Low;
            Game.Settings.MaterialQuality = Quality.Low;
            Game.Settings.MaxFPS = 60;

            Game.Settings.Multiplay.MessageInterval = 5;
            Game.Settings.Multiplay.StringLength = 32;
            #endregion

            Game.Run(1680, 1024, false, typeof(room_main), "startroom");
            Console.ReadLine();
        }
    }
}
