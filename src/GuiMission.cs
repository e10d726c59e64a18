/*
 * Shows a mission card with title, description, progress and reward, and animates a completion
 * fill for a mission that is done. On enable it shows the current mission unless the tutorial is
 * running; a result screen instance shows it even during the tutorial. Only non-result instances
 * subscribe to MissionController's update, complete and created events, which refresh the card or
 * trigger animator states. Every display of a mission ends by calling CheckFinishMission on the
 * controller.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class GuiMission : MonoBehaviour
{
    [SerializeField]
    private Text 
	TextTitle;
    [SerializeField]
    private Text 
	TextDescription;
    [SerializeField]
    private Text 
	TextMissionCount;
    [SerializeField]
    private Text
	TextRewardValue;
    [SerializeField]
    private Image 
	ImageReward;
	[SerializeField]
	private Image 
	MissionDone;
	[SerializeField]
	private GameObject
	dailyMissionBanner;
	[SerializeField]
	private Sprite
    spriteRewardGold;
    [SerializeField]
    private Sprite
    spriteRewardRubies;
    [SerializeField]
    private Animator
    missionAnimator;
    [SerializeField]
    private bool
    isResultScreen = false;

    void OnEnable()
    {
        if (missionAnimator != null)
            missionAnimator.enabled = true;

        // During the tutorial only a result screen shows the mission and plays its show trigger.
        if (!TutorialController.Instance.IsInTutorial || isResultScreen)
        {
            ShowMission(MissionController.Instance.GetCurrentMission());

            if (missionAnimator != null)
            {
                missionAnimator.SetTrigger("StartShow");
            }
        }

		// The subscriptions depend on isResultScreen, and OnDisable checks the same flag, so the
		// adds and removals stay paired.
		if (!isResultScreen)
		{
			MissionController.OnMissionUpdate += OnMissionUpdate;
			MissionController.OnMissionComplete += OnMissionComplete;
			MissionController.OnMissionCreated += OnMissionCreated;
		}
    }

    void OnDisable()
    {
		if (!isResultScreen)
		{
			MissionController.OnMissionUpdate -= OnMissionUpdate;
			MissionController.OnMissionComplete -= OnMissionComplete;
			MissionController.OnMissionCreated -= OnMissionCreated;
		}
    }

    private void OnMissionComplete(bool wasDailyMission, Mission mission)
    {
        if (missionAnimator != null)
            missionAnimator.SetTrigger("StartWin");
    }

    private void OnMissionUpdate(Mission mission)
    {
        ShowMission(mission);
    }

    private void OnMissionCreated(Mission mission)
    {
        ShowMission(mission);

        // The mission text is always updated, and the show trigger is set only when there is an
        // animator and the new mission is not done.
        if (missionAnimator == null)
            return;

        if (!mission.IsDone() && missionAnimator != null)
        {
            missionAnimator.enabled = true;
            missionAnimator.SetTrigger("StartShow");
        }
    }

    private void ShowCurrentMission()
    {
        ShowMission(MissionController.Instance.GetCurrentMission());

        if (missionAnimator != null)
        {
            missionAnimator.enabled = true;
            missionAnimator.SetTrigger("StartShow");
        }
    }

    private void ShowMission(Mission mission)
    {
        // A null mission leaves the card as it was and skips CheckFinishMission.
        if (mission == null)
            return;

        if (dailyMissionBanner)
        {
            dailyMissionBanner.SetActive(mission.IsDailyMission);
        }
		
        // The title uses the description key with ".Title" appended; the description uses the key
        // alone.
        TextTitle.text = ScriptLocalization.Get(mission.DescriptionKey + ".Title");
		TextDescription.text = ScriptLocalization.Get(mission.DescriptionKey);
		// Progress is shown as current over target, for example 3/10.
		TextMissionCount.text = mission.CurrentValue + "/" + mission.TargetValue;

		// A reward of 0 hides both the reward text and its icon; any other value shows them with a
		// plus sign, for example +50.
		if (mission.GetRewardValue() == 0)
		{
			TextRewardValue.gameObject.SetActive(false);
			ImageReward.gameObject.SetActive(false);
		}
		else
		{
			TextRewardValue.gameObject.SetActive(true);
			ImageReward.gameObject.SetActive(true);

			TextRewardValue.text = "+" + mission.GetRewardValue();

			// Reward types other than gold or rubies show no sprite.
			switch (mission.GetRewardType())
			{
			case RewardType.Gold:
				ImageReward.sprite = spriteRewardGold;
				break;
			case RewardType.Rubies:
				ImageReward.sprite = spriteRewardRubies;
				break;
			default:
				ImageReward.sprite = null;
				break;
			}
		}

		if (MissionDone != null)
		{
			// The fill resets to empty on every display, and a done mission starts the fill
			// animation after one second; Invoke finds Animate by its name.
			MissionDone.fillAmount = 0;

			if (mission.IsDone())
			{
				Invoke("Animate", 1.0f);
			}
		}

		MissionController.Instance.CheckFinishMission();
    }
	private void Animate()
	{
		MissionDone.fillAmount = 0;
		iTween.Stop(MissionDone.gameObject);
		// Tweens a value from 0 to 1 over half a second, and iTween calls SetFillAmount by name on
		// this object with each value.
		iTween.ValueTo(MissionDone.gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.5f, "onupdatetarget", gameObject, "onupdate", "SetFillAmount"));
	}
	
	private void SetFillAmount(float value)
	{
		MissionDone.fillAmount = value;
	}
}
