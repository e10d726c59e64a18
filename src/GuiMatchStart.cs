/*
 * Runs the match start countdown whenever the object is enabled and raises static events as it
 * goes. The normal path shows 3, 2, 1 and GO!! about a second apart, spawns the local player
 * before GO!!, then ends the countdown and starts the game UI. When the tutorial is at step 0, a
 * shorter path only raises the start and end events one second apart. Listeners learn the
 * remaining seconds through the timer event, which reports 0 at GO!!.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GuiMatchStart : MonoBehaviour
{
	#region EVENTHANDLER
	
	/// <summary>
	/// Each event is checked for null before raising, so the countdown runs with no listeners
	/// attached.
	/// </summary>
	public static event OnMatchCountdownStartedHandler OnMatchCountdownStarted;
	public delegate void OnMatchCountdownStartedHandler();
	
	public static event OnMatchCountdownTimerChangedHandler OnMatchCountdownTimerChanged;
	public delegate void OnMatchCountdownTimerChangedHandler(int secondsToStartLeft);
	
	public static event OnMatchCountdownEndedHandler OnMatchCountdownEnded;
	public delegate void OnMatchCountdownEndedHandler();
	#endregion

	#region GAMEOBJEKTS
	[SerializeField]
	private Animator
	animator;
	[SerializeField]
	private Text
	TextCountdown;
	#endregion
	
	#region MONOBEHAVIOUR
    void OnEnable()
    {
        TextCountdown.text = string.Empty;

        // Coroutines were started by name, so stopping them by name ends any countdown left from
        // an earlier enable before a new one starts.
        StopCoroutine("Animate");
		StopCoroutine("AnimateTutorial");

		if (TutorialController.Instance.CurrentTutorialStep == 0)
			StartCoroutine("AnimateTutorial");
		else
			StartCoroutine("Animate");

		if (animator != null)
			animator.SetTrigger("Start");

    }
	#endregion
	
	#region ANIMATION
	/// <summary>
	/// Takes about four seconds: three one-second steps for 3, 2 and 1, then GO!! with another
	/// second before the end event and the game UI.
	/// </summary>
	private IEnumerator Animate()
	{
		if (OnMatchCountdownStarted != null)
		{
			OnMatchCountdownStarted();
		}

		TextCountdown.transform.localScale = Vector3.one;
		
		TextCountdown.text = "3";
		iTween.PunchScale(TextCountdown.gameObject, new Vector3(2, 1, 1), 0.95f);
		
		if (OnMatchCountdownTimerChanged != null)
		{
			OnMatchCountdownTimerChanged(3);
		}
		
		yield return new WaitForSeconds(1.0f);
		
		TextCountdown.text = "2";
		TextCountdown.transform.localScale = Vector3.one;
		// Stops the running punch and waits one frame before starting the next, so the new punch
		// begins from the scale just reset to one.
		iTween.Stop(TextCountdown.gameObject);
		yield return new WaitForEndOfFrame();
		iTween.PunchScale(TextCountdown.gameObject, new Vector3(2, 1, 1), 0.95f);
		
		if (OnMatchCountdownTimerChanged != null)
		{
			OnMatchCountdownTimerChanged(2);
		}
		
		yield return new WaitForSeconds(1.0f);
		
		TextCountdown.text = "1";
		TextCountdown.transform.localScale = Vector3.one;
		iTween.Stop(TextCountdown.gameObject);
		yield return new WaitForEndOfFrame();
		iTween.PunchScale(TextCountdown.gameObject, new Vector3(2, 1, 1), 0.95f);
		
		if (OnMatchCountdownTimerChanged != null)
		{
			OnMatchCountdownTimerChanged(1);
		}
		
		yield return new WaitForSeconds(1.0f);

        // In swarm mode the player respawns at the network controller's used slot; otherwise
        // UnitCreator creates the player.
        if (SwarmGroupController.Instance != null)
        {
            SwarmGroupController.Instance.Respawn(NetworkController.Instance.UsedSlot, false);
        }
        else
        {
            UnitCreator.Instance.StartCreatePlayer(true);
        }
		
		TextCountdown.text = "GO!!";
		TextCountdown.transform.localScale = Vector3.one;
		iTween.PunchScale(TextCountdown.gameObject, new Vector3(2, 1, 1), 0.95f);

        if (OnMatchCountdownTimerChanged != null)
        {
            OnMatchCountdownTimerChanged(0);
        }

        yield return new WaitForSeconds(1.0f);

        if (OnMatchCountdownEnded != null)
        {
            OnMatchCountdownEnded();
        }

        ShowGameUI();
	}

	/// <summary>
	/// The tutorial path shows no digits, spawns nothing and does not call ShowGameUI.
	/// </summary>
	private IEnumerator AnimateTutorial()
	{
		if (OnMatchCountdownStarted != null)
		{
			OnMatchCountdownStarted();
		}

		yield return new WaitForSeconds(1.0f);
		
		if (OnMatchCountdownEnded != null)
		{
			OnMatchCountdownEnded();
		}

	}

	private void ShowGameUI()
    {
        GUIController.Instance.StartGameUI();
    }

	#endregion
}
