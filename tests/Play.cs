using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GDF;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GDF_BeatYourBuddy.Tests
{
	/// <summary>Starts the game as Program does, in a fresh working folder, and feeds it input lines.</summary>
	static class Play
	{
		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "bybtest-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Directory.SetCurrentDirectory(folder);
			return folder;
		}

		/// <summary>Runs Program.Main, paced, on these input lines; returns what it printed.</summary>
		public static string RunProgram(string input)
		{
			StringWriter output = new StringWriter();
			Console.SetIn(new StringReader(input));
			Console.SetOut(output);
			Task main = Task.Run(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] }));
			Assert.True(main.Wait(20000), "the game did not end");
			return output.ToString();
		}

		/// <summary>What Program sets before Game.Run, then the main menu, driven frame by frame.</summary>
		public static void OpenMainMenu()
		{
			Game.Settings.MaxFPS = 60;
			Game.Settings.Multiplay.MessageInterval = 5;
			Game.Settings.Multiplay.StringLength = 32;
			Game.Open(1680, 1024, typeof(room_main), "startroom");
		}

		/// <summary>Queues the lines, then runs the frames.</summary>
		public static void Frames(int count, params string[] lines)
		{
			foreach (string line in lines) Game.Input.Lines.Enqueue(line);
			for (int i = 0; i < count; i++) Game.Frame();
		}

		public static T Room<T>() where T : Room => Assert.IsType<T>(Game.CurrentRoom);

		/// <summary>Runs one frame with a show line; returns what it printed.</summary>
		public static string Show()
		{
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try { Frames(1, "show"); }
			finally { Console.SetOut(console); }
			return output.ToString();
		}

		/// <summary>Clicks host in a fresh main menu and runs the lobby past frame 60, where the player is made.</summary>
		public static room_lobby Host()
		{
			NewFolder();
			OpenMainMenu();
			Frames(62, "click host");
			return Room<room_lobby>();
		}

		/// <summary>Runs frames until the lobby is in that stage.</summary>
		public static void UntilStage(room_lobby room, room_lobby.GameStages stage)
		{
			for (int i = 0; i < 200 && room.CurrentGameStage != stage; i++) Frames(1);
			Assert.Equal(stage, room.CurrentGameStage);
		}

		/// <summary>Clicks the button that goes on, and runs frames until the next stage has started.</summary>
		public static void NextStage(room_lobby room, string button)
		{
			room_lobby.GameStages next = room.CurrentGameStage + 1;
			Frames(1, "click " + button);
			UntilStage(room, next);
		}

		/// <summary>Moves the stage-3 selection to the type, then buys that many.</summary>
		public static void Buy(room_lobby room, Type type, int count)
		{
			int index = room.OwnPlayer.BoughtBlocks.Keys.ToList().IndexOf(type);
			for (int i = 0; i < 8; i++) Frames(2, "key Left");
			Frames(17);
			for (int i = 0; i < index; i++) Frames(2, "key Right");
			for (int i = 0; i < count; i++) Frames(2, "key Up");
			Assert.Equal(count, room.OwnPlayer.BoughtBlocks[type]);
		}

		/// <summary>Scrolls to the first bought type, then on until the preview is of the type; returns the preview.</summary>
		public static instance_block Pick(room_lobby room, Type type)
		{
			for (int i = 0; i < 10; i++) Frames(2, "scroll 1");
			for (int i = 0; i < 10; i++)
			{
				instance_block preview = (instance_block)room.GetInstancesByType(typeof(instance_block)).Last(b => ((instance_block)b).IsMaster);
				if (preview.GetType() == type) return preview;
				Frames(2, "scroll -1");
			}
			throw new Exception("no preview of " + type.Name);
		}

		public static void CloseNetwork() => (Game.CurrentRoom as RoomTCP)?.CloseNetworking();
	}
}
