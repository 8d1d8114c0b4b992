// Stand-in for the GDF game framework (see README.md): one hosted game in the lobby list, shown as
// a clickable row named "server:IP:PORT".
using GDF.Enums;

namespace GDF
{
	public class LobbyServer
	{
		public readonly string Name, IpAddress;
		public readonly int Port, Players, MaxPlayers;
		public LobbyServerStatus Status;
		Room uiRoom;

		public LobbyServer(string name, int port, string ipAddress, int players, LobbyServerStatus status, int maxPlayers)
		{
			Name = name;
			Port = port;
			IpAddress = ipAddress;
			Players = players;
			Status = status;
			MaxPlayers = maxPlayers;
		}

		string rowName => "server:" + IpAddress + ":" + Port;

		public bool UIClicked => uiRoom?.GetButton2d(rowName)?.IsClicked() == true;

		public void CreateUI(float x, float y, Color fillColor, Color textColor)
		{
			uiRoom = Game.CurrentRoom;
			Button2d row = uiRoom.Button2dCreate(rowName, "", x, y, 20, 1.2f, Depth.gui);
			row.SetColor(fillColor);
			row.GetText2d().SetText(Name + " (" + Players + "/" + MaxPlayers + ")");
			row.GetText2d().SetColor(textColor);
		}

		public void DeleteUI() => uiRoom?.Element2dDestroy(rowName);
	}
}
