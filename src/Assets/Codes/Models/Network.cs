using UnityEngine;
using System;

/// <summary>
/// Represents the network handler class to checking the internet connection.
/// </summary>
public class Network : MonoBehaviour
{
	/// <summary>
	/// The address that the internet check asks.
	/// </summary>
	[SerializeField]
	private string url = "https://www.google.com";

	/// <summary>
	/// Checking the internet connection.
	/// </summary>
    /// <param name="hasConnected">The action parameter to goes here.</param>
	public void CheckInternetConnection(Action hasConnected)
	{
		StartCoroutine(InternetChecking(hasConnected));
	}

	/// <summary>
	/// Coroutine to call the connection internet server WWW.
	/// </summary>
	/// <returns>The frameworks goes here.</returns>
	private System.Collections.IEnumerator InternetChecking(Action hasConnected)
    {
		WWW www = new WWW(url);
		yield return www;

		// A non-null error means the request failed. The callback runs only on success; on failure
		// the player gets a notification and sound.
		if (www.error != null)
		{
			// if there is no internet connection
			Notify.instance.ShowNotification("No internet connection.");
			Sound.instance.Play("Notification");
		}
		else
			hasConnected.Invoke();
	}
}
