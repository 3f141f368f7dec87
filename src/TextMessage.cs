using UnityEngine;

/// <summary>
/// A message shown for a while (its child holds the TextMesh); removes its object once duration
/// seconds have passed.
/// </summary>
public class TextMessage : DeleteCountdown {
}
