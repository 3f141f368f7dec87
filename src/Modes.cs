using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Modes matter to the automatic screen sliders: they're what will compel it to turn primarily towards the lobby or karateka.
/// </summary>
public enum Modes {
	/// <summary>
	/// No mode selected.
	/// </summary>
	Unselected,
	/// <summary>
	/// One fight against one opponent.
	/// </summary>
	OneFight,
	/// <summary>
	/// A fixed sequence of six fights.
	/// </summary>
	Tournament,
	/// <summary>
	/// Menus spelling out the story of the game.
	/// </summary>
	Story,
	/// <summary>
	/// Wi-Fi sparring with any other iOS user having one of these installed. User may choose their count of virtual coins, which is betting/wagering.
	/// </summary>
	WifiSparring,
	/// <summary>
	/// Two-player sparring, one device.
	/// </summary>
	OneScreenSparring
}
