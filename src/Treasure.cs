/*
 * Capturable treasure that pays GoldAmount to the local player if they own it when a capture ends,
 * then hides for a seeded random cooldown. Outside the tutorial the first cooldown starts two
 * seconds after the object is enabled. In the tutorial it waits for dialog 24 to close and then
 * opens at once. EnableTreasure switches model, GUI, collider and map indicator together and
 * raises OnTreasureEnabled.
 */
using UnityEngine;
using System.Collections;
using System;
using Valkyrie;

public class Treasure : ConquerObject 
{
    [SerializeField]
    private GameObject goTreasure;
    [SerializeField]
    private GameObject goTreasureGui;
    [SerializeField]
    private SphereCollider collider;
    [SerializeField]
    private GameObject goldCanvas;
    [SerializeField]
    private Animator coinsPopUpAnimator;

    [SerializeField]
    private int GoldAmount;

    private bool isActive;

    private IndicatorPositionReporter indicatorPositionReporter;

    [SerializeField]
    private float maxCoolDown = 180f;

    [SerializeField]
    private float minCoolDown = 120f;

    public delegate void TreasureEnabledHandler(bool isEnabled);
    public static event TreasureEnabledHandler OnTreasureEnabled;

    void Awake()
    {
        ObjectType = Type.Treasure;
        indicatorPositionReporter = gameObject.AddComponent<IndicatorPositionReporter>();
        if (indicatorPositionReporter)
        {
            indicatorPositionReporter.IndiciatorType = SwarmIndicatorController.IndicatorType.Treasure;
            indicatorPositionReporter.enabled = false;
        }

        if (NetworkController.Instance.UseOfflineMode)
        {
            // In offline mode the gold is scaled and clamped between 1 and the original amount;
            // for example, 100 gold with a factor of 0.25 gives 25.
            int newGoldAmount = Mathf.RoundToInt(GoldAmount * Balancing.Instance.GoldOfflineCollectFactor);
            GoldAmount = Mathf.Clamp(newGoldAmount, 1, GoldAmount);
        }
    }

    void OnEnable()
    {
        collider.enabled = false;
        goTreasure.SetActive(false);
        goTreasureGui.SetActive(false);
        if (!TutorialController.Instance.IsInTutorial)
        {
            Invoke("StartCoolDown", 2f);
        }
        else
        {
            TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
        }
    }

    void OnDisable()
    {
        // Unsubscribes only while in the tutorial, the only case in which OnEnable subscribed.
        if (TutorialController.Instance.IsInTutorial)
        {
            TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
        }
    }

    void OnTutorialDialogClosed(int dialogIndex)
    {
        // Dialog 24 opens the treasure by ending a cooldown that never started, which also
        // broadcasts the Open state.
        if (dialogIndex == 24)
        {
            EndCoolDown();
        }
    }

    protected override void FinishConquer()
    {
        base.FinishConquer();
        if (CurrentOwner == PhotonNetwork.player.ID)
        {
            if (MissionController.Instance != null)
            {
                MissionController.Instance.CheckMission(MissionType.Conquer, MissionTarget.Treasure, 1);
            }
        }
        // The coin pop-up plays on every client, not only the owner's.
        StartCoroutine(StartCoinPopUpTask());
    }

    private IEnumerator StartCoinPopUpTask()
    {
        goldCanvas.SetActive(true);
        // Waits in fixed steps until the animator is ready, shows the pop-up for two seconds, then
        // hides the canvas.
        while(!coinsPopUpAnimator.isInitialized)
        {
            yield return new WaitForFixedUpdate();
        }
        coinsPopUpAnimator.SetTrigger("StartAppear");
        yield return new WaitForSeconds(2f);
        goldCanvas.SetActive(false);
    }

    protected override void UseObjectEffect()
    {
        base.UseObjectEffect();
        // Gold and the collect mission count only on the owner's client.
        if (CurrentOwner == PhotonNetwork.player.ID)
        {
            GameController.Instance.RegisterAndGiveCollectedGold(GoldAmount);
            if (MissionController.Instance != null)
            {
                MissionController.Instance.CheckMission(MissionType.Collect, MissionTarget.Gold, GoldAmount);
            }
        }
    }

    private void EnableTreasure(bool active)
    {
        if (isActive == active)
        {
            return;
        }
        // The model hides two seconds later, while GUI, collider and indicator switch off at once.
        if (!active)
        {
            Invoke("DelayedDeactivation", 2f);
        }
        else
        {
            goTreasure.SetActive(active);
        }
        goTreasureGui.SetActive(active);
        collider.enabled = active;
        isActive = active;

        indicatorPositionReporter.enabled = active;
        if (OnTreasureEnabled != null)
        {
            OnTreasureEnabled(active);
        }
    }

    private void DelayedDeactivation()
    {
        goTreasure.SetActive(false);
    }

    protected override void StartCoolDown()
    {

        // Seeded only by the view id, so each cooldown of this treasure has the same length on
        // every client and in every cycle; with the defaults it lies between 120 and 180 seconds.
        UnityEngine.Random.seed = photonView.viewID;
        TimeCoolDown = UnityEngine.Random.Range(minCoolDown, maxCoolDown);
        base.StartCoolDown();
        // Empties the swarm list so no swarm from before the cooldown counts when the treasure
        // returns.
        CurrentSwarms.Clear();
        EnableTreasure(false);
    }

    protected override void EndCoolDown()
    {
        base.EndCoolDown();
        EnableTreasure(true);
    }

}
