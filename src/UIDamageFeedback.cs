/*
 * Shows floating damage text for a fight between the two swarms set by Init. While enabled it
 * listens for the swarm controller's deal and receive damage events. The first event between those
 * two swarms, in either order, shows "+dmg" or "-dmg", plays that text's appear animation and
 * hides the canvas 2 seconds later. After that the object ignores further damage until it is
 * disabled and enabled again. When the global ShowFightDamageFeedback flag is off, each event just
 * hides the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDamageFeedback : MonoBehaviour
{
    [SerializeField]
    private GameObject goFeedbackCanvas;
    [SerializeField]
    private Animator animatorDamageDealed;
    [SerializeField]
    private Animator animatorDamageTaken;
    [SerializeField]
    private Text textDamgeDealed;
    [SerializeField]
    private Text textDamgeTaken;

    private int swarmID1;
    private int swarmID2;
    private bool playedOnce;

    /// <summary>
    /// The two ids form an unordered pair; events only match once Init has set them.
    /// </summary>
    public void Init(int swarm1, int swarm2)
    {
        swarmID1 = swarm1;
        swarmID2 = swarm2;
    }

    private void OnEnable()
    {
        playedOnce = false;
        SwarmGroupController.OnSwarmReceiveDamage += HandleOnSwarmReceiveDamage;
        SwarmGroupController.OnSwarmDealDamage += HandleOnSwarmDealDamage;
    }
    
    private void OnDisable()
    {
        SwarmGroupController.OnSwarmReceiveDamage -= HandleOnSwarmReceiveDamage;
        SwarmGroupController.OnSwarmDealDamage -= HandleOnSwarmDealDamage;

        playedOnce = false;
    }

    private void HandleOnSwarmDealDamage(SwarmController swarm, SwarmController otherSwarm, int dmg)
    {
        // The flag is checked before playedOnce, so switching feedback off hides the canvas even
        // after a number was shown.
        if (!SwarmsController.Instance.ShowFightDamageFeedback)
        {
            Deactivate();
            return;
        }

        if (playedOnce)
        {
            return;
        }

        int swarmId = swarm.GetSwarmId();
        int otherSwarmId = otherSwarm.GetSwarmId();

        // Either order matches, e.g. a pair set as (3, 7) accepts swarm 7 hitting swarm 3 as well
        // as 3 hitting 7.
        if ((swarmID1 == swarmId && swarmID2 == otherSwarmId) || (swarmID1 == otherSwarmId && swarmID2 == swarmId))
        {
            textDamgeDealed.text = "+" + dmg;
            // The canvas is activated before the coroutine starts, since the coroutine exits at
            // once if the animator is not active and enabled.
            goFeedbackCanvas.SetActive(true);

            StartCoroutine(SetAnimatorTrigger(animatorDamageDealed, "StartAppear"));

            // Dealt and taken damage share this flag, so only whichever event arrives first is
            // shown.
            playedOnce = true;
            Invoke("Deactivate", 2);
        }
    }

    private void HandleOnSwarmReceiveDamage(SwarmController swarm, SwarmController otherSwarm, int dmg)
    {
        if (!SwarmsController.Instance.ShowFightDamageFeedback)
        {
            Deactivate();
            return;
        }

        if(playedOnce) 
        {
            return;
        }

        int swarmId = swarm.GetSwarmId();
        int otherSwarmId = otherSwarm.GetSwarmId();

        if ((swarmID1 == swarmId && swarmID2 == otherSwarmId) || (swarmID1 == otherSwarmId && swarmID2 == swarmId))
        {
            textDamgeTaken.text = "-" + dmg;
            goFeedbackCanvas.SetActive(true);

            StartCoroutine(SetAnimatorTrigger(animatorDamageTaken, "StartAppear"));

            playedOnce = true;          
            Invoke("Deactivate", 2);
        }
    }

    private void Deactivate()
    {
        goFeedbackCanvas.SetActive(false);
    }

    private IEnumerator SetAnimatorTrigger(Animator animator, string trigger)
    {
        // Animators under an inactive object are skipped; otherwise the trigger waits one frame at
        // a time until the animator has initialized.
        if (!animator.isActiveAndEnabled)
        {
            yield break;
        }

        // this is to prevent animation bugs
        while (!animator.isInitialized)
        {
            yield return null;
        }
        animator.SetTrigger(trigger);
    }
}
