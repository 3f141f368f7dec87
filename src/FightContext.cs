using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// In play, current game state.
/// </summary>
public enum GameStates {
	/// <summary>
	/// No information to support state diagram.
	/// </summary>
	Invalid,
	/// <summary>
	/// Waiting for round to begin.
	/// </summary>
	RoundPending,
	/// <summary>
	/// Round in play.
	/// </summary>
	Ongoing,
	/// <summary>
	/// At least one player has scored, waiting for remaining actions to play out. May pass to Win or Loss.
	/// </summary>
	Finishing,
	/// <summary>
	/// Victory recognised.
	/// </summary>
	Win,
	/// <summary>
	/// Loss recognised.
	/// </summary>
	Lose
}

/// <summary>
/// Either the player won in battle or failed.
/// </summary>
public enum FightResults {
	/// <summary>
	/// Player has not contested the selected enemy at all.
	/// </summary>
	DidNotFight,
	/// <summary>
	/// Player has won against the selected enemy.
	/// </summary>
	Won,
	/// <summary>
	/// Player has failed against the selected enemy.
	/// </summary>
	Failed
}
