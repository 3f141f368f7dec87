using System;

using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Per ActionInstance flags.
/// </summary>
public enum ActionInstanceFlags {
	/// <summary>
	/// No flags set
	/// </summary>
	None,
	/// <summary>
	/// Last step we took was toward the opponent.
	/// </summary>
	Instepping,
	/// <summary>
	/// Last step we took was away from the opponent.
	/// </summary>
	Backstepping
}

/// <summary>
/// Allows a list of actions to effectively filter on one another.
/// </summary>
public enum RelationalRule {
	/// <summary>
	/// Precludes makes only the first action it finds active in an array of actions.
	/// </summary>
	Preclude
}

/// <summary>
/// The types of effects that may be enacted using the ActionEffect struct.
/// </summary>
public enum ActionEffectType {
	/// <summary>
	/// Hurt.
	/// </summary>
	Hurt,
	/// <summary>
	/// Heal.
	/// </summary>
	Heal,
	/// <summary>
	/// Block.
	/// </summary>
	Block,
	/// <summary>
	/// Intercept.
	/// </summary>
	Intercept,
	/// <summary>
	/// Dodge.
	/// </summary>
	Dodge,
	/// <summary>
	/// End dodge.
	/// </summary>
	EndDodge,
	/// <summary>
	/// Tap special.
	/// </summary>
	TapSpecial,
	/// <summary>
	/// Start action.
	/// </summary>
	StartAction,
	/// <summary>
	/// Induce action.
	/// </summary>
	InduceAction,
	/// <summary>
	/// Induce reaction.
	/// </summary>
	InduceReaction,
	/// <summary>
	/// Spend currency.
	/// </summary>
	SpendCurrency,
	/// <summary>
	/// Grant currency.
	/// </summary>
	GrantCurrency,
	/// <summary>
	/// Spend currency from opponent.
	/// </summary>
	SpendCurrencyOther,
	/// <summary>
	/// Throw.
	/// </summary>
	Throw,
	/// <summary>
	/// Induce poison.
	/// </summary>
	InducePoison,
	/// <summary>
	/// Boost a skill, e.g., to boost fists and compensate for poison or to boost all skills to compensate for opponent's poison.
	/// </summary>
	SkillBoost
}

/// <summary>
/// Grouped fields describe a single effect; which of Value, Chance and StringParameter matter
/// depends on Type.
/// </summary>
public struct ActionEffect {
	/// <summary>
	/// The type of effect to use, i.e., heal, hurt, etc.
	/// </summary>
	public ActionEffectType Type;
	
	/// <summary>
	/// Whether the protagonist may perform this action. Some actions may be requested by play or passed to play automatically by the machine.
	/// </summary>
	public bool protagonistMayPerform;
	
	/// <summary>
	/// Whether the antagonist may perform this action. Some actions may be requested by play or passed to play automatically by the machine.
	/// </summary>
	public bool antagonistMayPerform;
	
	/// <summary>
	/// Value of the effect (e.g., amount of damage)
	/// </summary>
	public float Value;
	
	/// <summary>
	/// Amount by which the chi of the initiator is increased.
	/// </summary>
	public float ChiFactor;
	
	/// <summary>
	/// Chance of this effect taking place (relevant only to poison applications).
	/// </summary>
	public float Chance;
	
	/// <summary>
	/// String parameter: relevant to some action types (e.g., NextAction).
	/// </summary>
	public string StringParameter;
}
