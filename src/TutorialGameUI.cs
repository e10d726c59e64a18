/*
 * Shows and hides tutorial pointer graphics during the match: dialog closings reveal a pointer,
 * and mission completions hide it. Progress on mission 1 moves the move pointer between three
 * fixed positions. Completing mission 8 swaps the first range-attack pointer for the second.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialGameUI : MonoBehaviour
{
	[SerializeField]
	private GameObject PointerMove;
	[SerializeField]
	private GameObject PointerSplit;
	[SerializeField]
	private GameObject PointerRangeAttack1;
	[SerializeField]
	private GameObject PointerRangeAttack2;

	private int oldValue;

	void OnEnable()
	{
		MissionController.OnMissionComplete += OnMissionComplete;
		MissionController.OnMissionUpdate += OnMissionUpdate;
		TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
	}

	void OnDisable()
	{
		MissionController.OnMissionComplete -= OnMissionComplete;
		MissionController.OnMissionUpdate -= OnMissionUpdate;
		TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
	}

	void OnMissionUpdate(Mission mission)
	{
		switch (mission.MissionID)
		{
		case "1":
			// oldValue makes repeated updates with the same progress do nothing; it starts at 0
			// and is never reset. Progress 2 moves the pointer to (-275, -75), and values outside
			// 1 to 3 keep its last position.
			if (oldValue != mission.CurrentValue)
			{
                if (mission.CurrentValue == 1)
                {
                    PointerMove.transform.localPosition = new Vector3(250f, 150f, 0f);
                }
                if (mission.CurrentValue == 2)
                {
                    PointerMove.transform.localPosition = new Vector3(-275f, -75f, 0f);
                }
                if (mission.CurrentValue == 3)
                {
                    PointerMove.transform.localPosition = new Vector3(100f, 45f, 0f);
                }
				// Deactivated and then reactivated, so the pointer is re-enabled at its new
				// position even if it was already showing.
				PointerMove.SetActive(false);
				PointerMove.SetActive(true);
				oldValue = mission.CurrentValue;
			}
			break;
		}
	}

	void OnMissionComplete(bool wasDailyMission, Mission mission)
	{
		switch (mission.MissionID)
		{
		case "1":
			PointerMove.SetActive(false);
			break;
		case "4":
			PointerSplit.SetActive(false);
			break;
		case "8":
			PointerRangeAttack1.SetActive(false);
			PointerRangeAttack2.SetActive(true);
			break;
		case "9":
			PointerRangeAttack2.SetActive(false);
			break;
		}
	}

	void OnTutorialDialogClosed(int dialogIndex)
	{
		switch (dialogIndex)
		{
		case 2:
			PointerMove.SetActive(true);
			break;
		case 6:
			PointerSplit.SetActive(true);
			break;
		case 18:
			PointerRangeAttack1.SetActive(true);
			break;
		}
	}  
}
