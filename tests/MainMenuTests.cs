/*
 * Runs Program.Main whole on scripted input in a fresh folder. It checks what the program prints,
 * the names it saves to settings.txt, and that Esc ends the game.
 */
using System.IO;
using GDF;
using Xunit;

namespace GDF_BeatYourBuddy.Tests
{
	public class MainMenuTests
	{
		[Fact]
		public void StartShowsTitleVersionMacAndTheMainMenu()
		{
			Play.NewFolder();
			string output = Play.RunProgram("show\nwait 25\nshow\nkey Esc\n");

			Assert.StartsWith("Beat Your Buddy\nVersie: 108\n" + Methods.DefaultMacAddress(), output);
			// Splitting on the room title gives the text before the first show plus one piece per
			// show, three in all.
			string[] shows = output.Split("title: Beat Your Buddy");
			Assert.Equal(3, shows.Length);
			Assert.Contains("TextInput2d nameInput \"Henk\"", shows[1]);
			Assert.Contains("TextInput2d spelnaamInput \"Henk spelletje\"", shows[1]);
			Assert.Contains("Button2d host", shows[1]);
			// The localhost:1111 row is absent in the first show and present in the one after wait
			// 25.
			Assert.DoesNotContain("server:localhost:1111", shows[1]);
			Assert.Contains("Button2d server:localhost:1111 \"localhost (1/8)\"", shows[2]);
		}

		[Fact]
		public void TypedNamesAreSavedAndShownOnTheNextStart()
		{
			Play.NewFolder();
			Play.RunProgram("type nameInput Piet\ntype spelnaamInput Piets spel\nwait 2\nkey Esc\n");
			Assert.Contains("playerName=Piet", File.ReadAllText("settings.txt"));

			string output = Play.RunProgram("show\nkey Esc\n");
			Assert.Contains("TextInput2d nameInput \"Piet\"", output);
			Assert.Contains("TextInput2d spelnaamInput \"Piets spel\"", output);
		}

		[Fact]
		public void EscEndsTheGame()
		{
			Play.NewFolder();
			Play.RunProgram("wait 3\nkey Esc\n");
			// Once Esc has ended the game, a further frame returns false.
			Assert.False(Game.Frame());
		}
	}
}
