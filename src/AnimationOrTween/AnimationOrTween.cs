namespace AnimationOrTween {
	/// <summary>
	/// Direction in which a tween or animation plays.
	/// </summary>
	public enum Direction {
		/// <summary>
		/// Values are signed so a direction can multiply a playback rate, -1 running it backward.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// Whether the object is disabled once playing has finished.
	/// </summary>
	public enum DisableCondition {
		/// <summary>
		/// These values match Direction, so a finished direction can be compared with the condition
		/// directly.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// What to do with a disabled object when asked to play.
	/// </summary>
	public enum EnableCondition {
		DoNothing = 0,
		EnableThenPlay = 1,
	}

	/// <summary>
	/// Input event that starts playing.
	/// </summary>
	public enum Trigger {
		OnClick = 0,
		OnHover = 1,
		OnPress = 2,
		OnHoverTrue = 3,
		OnHoverFalse = 4,
		OnPressTrue = 5,
		OnPressFalse = 6,
	}
}
