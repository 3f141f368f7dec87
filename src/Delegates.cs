using System;

/// <summary>
/// Raised when an observed value has changed.
/// </summary>
public delegate void ChangedEventHandler(object sender, EventArgs args);

/// <summary>
/// Raised when a gesture sequence has been recognised.
/// </summary>
public delegate void GestureSequenceHandler(string s, bool startedOnRight);
