/*
 * Plays one sound, the Button sound by default, each time the Button on the same object is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PlaySoundOnButtonClick : MonoBehaviour
{
	// Public Member
	public SoundId sound = SoundId.Button;

	// Private Member
	private Button button;

	// --------------------------------------------------------------

	void OnEnable()
	{
		button = GetComponent<Button>();
		// The listener is added on enable and removed on disable, so toggling the object does not
		// register it twice.
		button.onClick.AddListener(OnClick);
	}

	void OnDisable()
	{

		if (button)
			button.onClick.RemoveListener(OnClick);
	}

	// ------------- Event Methods ---------------

	private void OnClick()
	{
		Audio audio = AudioLocator.GetAudio();
		audio.PlaySound(sound);
	}
}
