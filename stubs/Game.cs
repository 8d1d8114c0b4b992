// Stand-in for the GDF game framework (see README.md): the game loop, rooms, settings and the
// input, which comes as lines on standard input instead of a keyboard and mouse.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Urho;
using GDF.Enums;

namespace GDF
{
	public static class Game
	{
		public static GameSettings Settings = new GameSettings();
		public static string Title = "";
		public static Room CurrentRoom;
		public static readonly InputState Input = new InputState();
		internal static float Width = 1680, Height = 1024;
		static bool exiting;

		/// <summary>Starts the first room and runs frames at Settings.MaxFPS until Exit.</summary>
		public static void Run(int width, int height, bool fullscreen, Type roomType, string roomName)
		{
			Open(width, height, roomType, roomName);
			new Thread(() =>
			{
				string line;
				while (!exiting && (line = Console.ReadLine()) != null) Input.Lines.Enqueue(line);
			}) { IsBackground = true }.Start();

			Stopwatch clock = Stopwatch.StartNew();
			for (long frame = 1; Frame(); frame++)
			{
				long wait = frame * 1000 / Math.Max(1, Settings.MaxFPS) - clock.ElapsedMilliseconds;
				if (wait > 0) Thread.Sleep((int)wait);
			}
		}

		/// <summary>What Run does before its loop; tests then call Frame themselves.</summary>
		public static void Open(int width, int height, Type roomType, string roomName)
		{
			Width = width;
			Height = height;
			exiting = false;
			Input.Reset();
			GotoNewRoom(roomName, roomType);
		}

		/// <summary>One frame: the input lines that are due, then the current room. False once the game exits.</summary>
		public static bool Frame()
		{
			foreach (string line in Input.BeginFrame()) Apply(line);
			CurrentRoom?.RunFrame();
			return !exiting;
		}

		public static void Exit() => exiting = true;

		public static void GotoNewRoom(string name, Type roomType)
		{
			Room room = (Room)Activator.CreateInstance(roomType, name);
			CurrentRoom = room;
			room.RunStart();
		}

		public static void RoomDelete(Room room)
		{
			room.Deleted = true;
			if (CurrentRoom == room) CurrentRoom = null;
		}

		static void Apply(string line)
		{
			string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return;
			string rest = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
			switch (words[0])
			{
				case "key": Input.Press(rest, true); break;
				case "hold": Input.Press(rest, false); break;
				case "release": Input.Release(rest); break;
				case "scroll": Input.MouseScrollWheelChange = Number(rest); break;
				case "mouse": Input.MouseX = Number(words[1]); Input.MouseY = Number(words[2]); break;
				case "click": Input.Click(rest); break;
				case "wait": Input.Wait((int)Number(rest)); break;
				case "type":
					TextInput2d input = CurrentRoom?.GetElement(words[1]) as TextInput2d;
					if (input != null) input.GetText2d().SetText(words.Length > 2 ? words[2] : "");
					else Console.WriteLine("no text input " + words[1]);
					break;
				case "show": Show(); break;
				default: Console.WriteLine("unknown input: " + line); break;
			}
		}

		static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

		static void Show()
		{
			Console.WriteLine("title: " + Title);
			if (CurrentRoom == null) return;
			Console.WriteLine("room: " + CurrentRoom.Name + " (" + CurrentRoom.GetType().Name + "), frame " + CurrentRoom.FrameCount);
			foreach (Element2d element in CurrentRoom.Elements.Values) Console.WriteLine("  " + element.Describe());
			foreach (Instance instance in CurrentRoom.Instances) Console.WriteLine("  " + instance.Describe());
		}
	}

	public class GameSettings
	{
		public bool EnableLights, EnableShadows;
		public Quality AntiAliasing, ShadowQuality, MaterialQuality;
		public int MaxFPS = 60;
		public MultiplaySettings Multiplay = new MultiplaySettings();
	}

	public class MultiplaySettings
	{
		public int MessageInterval = 5;
		public int StringLength = 32;
	}

	/// <summary>Keys, mouse and clicks as the input lines set them.</summary>
	public class InputState
	{
		public float MouseScrollWheelChange;
		public bool MouseButtonLeft => down.Contains("MouseLeft");
		public bool MouseButtonRight => down.Contains("MouseRight");
		internal float MouseX, MouseY;
		internal readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
		readonly HashSet<string> down = new HashSet<string>(), pressed = new HashSet<string>(), oneFrame = new HashSet<string>(), clicked = new HashSet<string>();
		int waitFrames;

		internal void Reset()
		{
			Lines.Clear();
			down.Clear();
			BeginFrame();
			waitFrames = 0;
		}

		/// <summary>Ends the one-frame input of the last frame and hands out the lines due now.</summary>
		internal List<string> BeginFrame()
		{
			foreach (string key in oneFrame) down.Remove(key);
			oneFrame.Clear();
			pressed.Clear();
			clicked.Clear();
			MouseScrollWheelChange = 0;

			List<string> due = new List<string>();
			if (waitFrames > 0) waitFrames--;
			while (waitFrames == 0 && Lines.TryDequeue(out string line))
			{
				due.Add(line);
				if (line.Trim().StartsWith("wait ")) break;
			}
			return due;
		}

		internal void Wait(int frames) => waitFrames = frames;

		internal void Press(string key, bool oneFrameOnly)
		{
			if (down.Add(key)) pressed.Add(key);
			if (oneFrameOnly) oneFrame.Add(key);
		}

		internal void Release(string key) => down.Remove(key);
		internal void Click(string name) => clicked.Add(name);
		internal bool Clicked(string name) => clicked.Contains(name);
		internal bool IsDown(Key key) => down.Contains(key.ToString());
		internal bool IsPressed(Key key) => pressed.Contains(key.ToString());
	}
}
