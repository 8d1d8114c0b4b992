// Stand-in for the GDF game framework (see README.md): the enums the game uses.
using System;

namespace GDF.Enums
{
	public enum Quality { Low }

	public enum Depth { Background, gui_1, gui, gui_panel_1, text, HPDRTX, interactEye, FullscreenOverlay }

	public enum Material { TechsOnly, Unlit, Shining }

	[Flags]
	public enum NetworkSynchronisationMode { Continually = 1, SlaveToMaster = 2, Interval = 4, Destruction = 8 }

	public enum NetworkMessageType { Creation, Update, Continually, MasterToSlaveUpdate }

	public enum NetworkMessageTime { now, delayed, Slow1 }

	public enum LobbyServerStatus { Online }
}
