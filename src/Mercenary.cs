/*
 * Runs a pickup group of idle soldiers that a swarm can absorb. Awake builds a weighted picker of
 * group sizes, and each activation (OnEnable or the respawn timer) draws a size, shows that many
 * random groupMembers and enables the trigger. When a WholeSwarmCollider enters, the trigger is
 * switched off and this component is handed to the swarm controller.
 * DisableMercenaryAndReturnPositions deactivates the group and schedules Reenable. Camera
 * visibility callbacks toggle the sprite renderers separately from activation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Mercenary : Photon.MonoBehaviour {

    [SerializeField]
    private float respawnTimer = 10f;

    [SerializeField]
    private Animator animatorUI;

    [SerializeField]
    private GameObject goUICanvas;
    
    [SerializeField]
    private Text textBoidAmount;
    
    [SerializeField]
    private GameObject[] groupMembers;

    [SerializeField]
    private SphereCollider sphereCollider;

    [SerializeField]
    private SpriteRenderer[] spriteRenderers;

    [SerializeField]
    private Sprite[] sprites;

    private byte groupSize = 1;

    [SerializeField]
    private int[] probabilities = new int[] { 50, 30, 10, 5, 5 }; // Sum has to be 100%!

    [SerializeField]
    private float hideUITime = 2f;

    private bool isBusy = false;
    private bool isVisible = false;
    private bool activated = false;

    /// <summary>
    /// Item i carries value i+1, so draws range from 1 to groupMembers.Length, and the weight of
    /// size i+1 is probabilities[i].
    /// </summary>
    private WeightedRandom.WeightedRandomItem<int>[] weightedRandomItems;
    private WeightedRandom.WeightedRandom<int> weightedRandom;

    [ContextMenu("GetComponents")]
    private void GetSprites()
    {
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        sphereCollider = GetComponent<SphereCollider>();
    }

    public List<Vector3> DisableMercenaryAndReturnPositions()
    {
        // Positions are collected before Activate(false) deactivates the members; afterwards none
        // would be active in the hierarchy.
        List<Vector3> goList = new List<Vector3>();

        for (int i = 0; i < groupMembers.Length; i++)
            if (groupMembers[i].activeInHierarchy)
                goList.Add(groupMembers[i].transform.position);

        Activate(false, 0);

        return goList;
    }

    private void OnTriggerEnter(Collider collider)
    {
        var swc = collider.gameObject.GetComponent<WholeSwarmCollider>();

        if (swc == null) return;

        if (isBusy) return;

        // The collider is switched off before the handover, so further swarm contacts are ignored
        // until the next activation re-enables it.
        sphereCollider.enabled = false;
        isBusy = true;

        swc.CurrentSwarmController.AddBoidsFromMercenary(this);

        if (SwarmsController.Instance.ShowBoidPickupFeedback)
        {
            // Feedback is limited to a swarm that is both a player swarm and owned locally. The
            // canvas appears only while this object is on camera, but HideUI is scheduled by its
            // string name after hideUITime either way, so renaming HideUI breaks that call
            // silently.
            if (swc.CurrentSwarmController.IsPlayerSwarm() && swc.CurrentSwarmController.IsMine())
            {
                // If Mercenary is visible, show UI and play animation
                if (isVisible)
                {
                    goUICanvas.SetActive(true);

                    StartCoroutine(SetAnimatorTrigger("StartAppear"));
                }

                // Call InVoke on Game-Object to hide UI after certain amount of time
                Invoke("HideUI", hideUITime);
            }
        }

        isBusy = false;
    }

    private void HideUI()
    {
        if (goUICanvas != null)
            goUICanvas.SetActive(false);
    }

    private void Awake()
    {
        // Check array length
        if (groupMembers.Length != probabilities.Length)
        {
            DebugController.LogWarning("Probability-List must have the same Length as GroupMembers! - Using equal probability for random Group-Size!");

            // The fallback gives each member 100 / Length with integer division: 4 members get 25
            // each, and 3 members get 33 each, for a total of 99.
            probabilities = new int[groupMembers.Length];

            for (int i = 0; i < probabilities.Length; i++)
                probabilities[i] = 100 / groupMembers.Length;
        }

        weightedRandomItems = new WeightedRandom.WeightedRandomItem<int>[groupMembers.Length];

        for (int i = 0; i < groupMembers.Length; i++)
            weightedRandomItems[i] = new WeightedRandom.WeightedRandomItem<int>(i+1, probabilities[i]);

        weightedRandom = new WeightedRandom.WeightedRandom<int>(weightedRandomItems);

        // Awake runs before OnEnable, so weightedRandom exists by the first activation.
        UnitCreator.Instance.Mercenaries.Add(this);

        transform.SetParent(UnitCreator.Instance.transform);
    }

    private void OnEnable()
    {
        if (SwarmSpawnController.Instance != null)
            ++SwarmSpawnController.Instance.FreeSoldierCount;
        else
            DebugController.LogWarning("SwarmSpawnController is null!");

        Activate(true, (byte)weightedRandom.Next());
    }

    private void Activate(bool activate, byte count)
    {
        if (activate)
        {
            groupSize = count;
            // Only members listed in indexes stay active and animated; every other member is
            // stopped and deactivated in the loop below.
            int[] indexes = Helpers.GetIndexOfNRandomMembers(groupMembers.Length, groupSize, 1);

            textBoidAmount.text = "+" + groupSize;

            // All sprite renderers are enabled here regardless of isVisible; only
            // OnBecameInvisible hides them again.
            ShowSoldiers();

            for (int i = 0; i < groupMembers.Length; i++)
            {
                if (indexes.Contains(i))
                {
                    groupMembers[i].SetActive(true);
                    groupMembers[i].GetComponent<SingleBoidIdleAnimation>().StartAnimate();
                }
                else
                {
                    groupMembers[i].GetComponent<SingleBoidIdleAnimation>().StopAnimate();
                    groupMembers[i].SetActive(false);
                }
            }
        } 
        else
        {
            HideSoldiers();

            for (int i = 0; i < groupMembers.Length; i++)
            {
                groupMembers[i].GetComponent<SingleBoidIdleAnimation>().StopAnimate();
                groupMembers[i].SetActive(false);
            }
        }

        sphereCollider.enabled = activate;

        // Deactivation is the only path that schedules Reenable, which draws a new group size
        // after respawnTimer seconds.
        if (!activate)
            Invoke("Reenable", respawnTimer);

        activated = activate;
    }

    void ShowSoldiers()
    {
        if (spriteRenderers == null)
            return;

        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            spriteRenderers[i].enabled = true;
        }
    }

    void HideSoldiers()
    {
        if (spriteRenderers == null)
            return;

        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            spriteRenderers[i].enabled = false;
        }
    }

    void Reenable()
    {
        Activate(true, (byte)weightedRandom.Next());
    }

    void OnBecameVisible()
    {
        isVisible = true;

        ShowSoldiers();
    }

    void OnBecameInvisible()
    {
        isVisible = false;

        HideSoldiers();
    }

    private IEnumerator SetAnimatorTrigger(string trigger)
    {
        // Waits frame by frame until the Animator is initialized, since its canvas may have been
        // activated in this same frame.
        while (!animatorUI.isInitialized)
        {
            yield return new WaitForEndOfFrame();
        }

        animatorUI.SetTrigger(trigger);
    }
}
