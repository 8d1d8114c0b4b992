using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace GDF_BeatYourBuddy.Tests
{
	/// <summary>A second start of the built game, in its own folder, that hosts; the test joins it.</summary>
	sealed class HostProcess : IDisposable
	{
		readonly Process process;
		readonly StringBuilder output = new StringBuilder();

		public HostProcess(string playerName, string hostName)
		{
			string folder = Path.Combine(Path.GetTempPath(), "bybhost-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			File.WriteAllLines(Path.Combine(folder, "settings.txt"), new[] { "playerName=" + playerName, "hostName=" + hostName });
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\"")
			{
				WorkingDirectory = folder,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			process = Process.Start(start);
			process.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
			process.BeginOutputReadLine();
			Send("click host");
			WaitFor("Button2d button_nextStage");
		}

		public void Send(params string[] lines)
		{
			foreach (string line in lines) process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		/// <summary>Asks the host to show until its show holds the text, running the joined game meanwhile; returns that show.</summary>
		public string WaitFor(string text, int milliseconds = 15000)
		{
			string show = "";
			for (Stopwatch clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < milliseconds;)
			{
				int mark;
				lock (output) mark = output.Length;
				Send("show");
				Joined.Pace(200);
				lock (output) show = output.ToString(mark, output.Length - mark);
				if (show.Contains(text)) return show;
			}
			Assert.Fail("the host never showed " + text + "; its last show:\n" + show);
			return show;
		}

		public void Dispose()
		{
			try
			{
				Send("key Esc", "wait 5", "key Esc");
				process.StandardInput.Close();
				if (!process.WaitForExit(5000)) process.Kill();
			}
			catch (Exception e) when (e is IOException || e is InvalidOperationException) { }
		}
	}

	/// <summary>The test's own start of the game, run frame by frame at the game's pace.</summary>
	static class Joined
	{
		public static void Pace(int milliseconds)
		{
			for (Stopwatch clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < milliseconds;)
			{
				GDF.Game.Frame();
				Thread.Sleep(16);
			}
		}

		public static void Until(Func<bool> done, string what, int milliseconds = 15000)
		{
			for (Stopwatch clock = Stopwatch.StartNew(); !done(); Pace(16))
				Assert.True(clock.ElapsedMilliseconds < milliseconds, "the joined game never reached: " + what);
		}

		/// <summary>A main menu in a fresh folder with that player name, which clicks the row once it is listed.</summary>
		public static room_lobby Join(string playerName, string row)
		{
			Play.NewFolder();
			File.WriteAllLines("settings.txt", new[] { "playerName=" + playerName, "hostName=x" });
			Play.OpenMainMenu();
			Until(() => GDF.Game.CurrentRoom.Element2dExists(row), "the row " + row);
			Play.Frames(1, "click " + row);
			return Play.Room<room_lobby>();
		}
	}
}
