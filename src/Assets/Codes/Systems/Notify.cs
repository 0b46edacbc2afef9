using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a notification component to show up with animation descriptions.
/// </summary>
public class Notify : MonoBehaviour
{
	/// <summary>
	/// Singleton instance.
	/// </summary>
	public static Notify instance = null;

	/// <summary>
	/// The animation component.
	/// </summary>
	[SerializeField]
	private Animation animations;

	/// <summary>
	/// The notification label text.
	/// </summary>
	[SerializeField]
	private Text notificationLabel;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// Each Awake replaces the instance, so the last one created wins.
		instance = this;
	}
	
	/// <summary>
	/// Show the notification dialog based on the description.
	/// </summary>
	/// <param name="notification">The notification text to show.</param>
	public void ShowNotification(string notification)
    {
		notificationLabel.text = notification;

		// The animation is stopped first so every new message replays the clip from the beginning.
		if (animations.isPlaying)
			animations.Stop();

		animations.Play("Notification");
	}
}
