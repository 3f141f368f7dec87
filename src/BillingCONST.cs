using UnityEngine;

/// <summary>
/// Holds one static string that any code can read or reassign.
/// </summary>
public class BillingCONST{
	public static string PLUGIN_PKG = "com.WelreVel.Heritage";
}
