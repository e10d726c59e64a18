/*
 * A floating energy indicator on a swarm. While enabled, it listens to the static SwarmEnergy
 * events and ignores any event whose group id differs from its parent SwarmController's. It plays
 * gain, loss, fight or low-energy triggers on two animators. Only one animation runs at a time,
 * guarded by isAnimationRunning. The animators stay disabled except while an animation coroutine
 * runs, and enabling the object resets the icons and flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISwarmEnergyFeedback : MonoBehaviour
{
    #region member data
   
    #region serialized members

    [SerializeField] private Animator animatorSwarmStrength;
    [SerializeField] private Animator animatorSwarmEnergy;
    [SerializeField] private Text textSwarmEnergy;
    [SerializeField] private RectTransform rectTransformIconRightBone;
    [SerializeField] private RectTransform rectTransformIconBone;

    #endregion

    #region private members

    private SwarmController currentSwarmController;
    /// <summary>
    /// True from the start of StartAnimation until its two-second wait ends; while set, new gain,
    /// loss and low-energy animations are dropped, not queued.
    /// </summary>
    private bool isAnimationRunning = false;
    #endregion

    #endregion

    #region monobehaviour methods

    void Awake()
    {
        // The parent SwarmController is cached once and its group id is compared against every
        // event.
        this.currentSwarmController = this.GetComponentInParent<SwarmController>();
    }

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the static events from calling
        // this object while it is inactive.
        SwarmEnergy.OnEnergyGain += this.HandleOnEnergyGain;
        SwarmEnergy.OnEnergyLose += this.HandleOnEnergyLose;

        SwarmEnergy.OnIsNoEnergyState += this.HandleOnIsNoEnergyState;

        // Unity halts coroutines when the object is deactivated, which can leave
        // isAnimationRunning true. ResetBones clears that flag and the icon transforms, so
        // animations can start again.
        ResetBones();
    }

    void OnDisable()
    {
        SwarmEnergy.OnEnergyGain -= this.HandleOnEnergyGain;
        SwarmEnergy.OnEnergyLose -= this.HandleOnEnergyLose;

        SwarmEnergy.OnIsNoEnergyState -= this.HandleOnIsNoEnergyState;
    }

    #endregion

    #region private methods

    private void ResetBones()
    {
        this.animatorSwarmStrength.enabled = false;
        this.animatorSwarmEnergy.enabled = false;

        StopAllCoroutines();
        this.isAnimationRunning = false;

        this.rectTransformIconRightBone.localEulerAngles = Vector3.zero;
        this.rectTransformIconBone.localEulerAngles = Vector3.zero;
        this.rectTransformIconRightBone.sizeDelta = Vector2.zero;
        this.rectTransformIconBone.sizeDelta = Vector2.zero;
        this.rectTransformIconRightBone.gameObject.SetActive(false);
        this.rectTransformIconBone.gameObject.SetActive(false);
    }

    /// <summary>
    /// Skipped when feedback is globally off or an animation is running. For this swarm's group it
    /// shows the amount with a minus sign, so 3 reads "-3", and plays the fight or the plain loss
    /// animation.
    /// </summary>
    private void HandleOnEnergyLose(int amount, bool fight, int groupID)
    {
        if (!SwarmsController.Instance.ShowSwarmEnergyFeedback || this.isAnimationRunning)
        {
            return;
        }

        if (this.currentSwarmController.GetGroupId() == groupID)
        {
            this.textSwarmEnergy.text = "-" + amount;
            if (fight)
            {
                this.StartCoroutine(StartAnimation("StartFight"));
            } else
            {
                this.StartCoroutine(StartAnimation("StartLose"));
            }
        }
    }

    /// <summary>
    /// Same gating as a loss; a gain of 5 reads "+5" and plays "StartGet".
    /// </summary>
    private void HandleOnEnergyGain(int amount, int groupID)
    {
        if(!SwarmsController.Instance.ShowSwarmEnergyFeedback || this.isAnimationRunning)
        {
            return;
        }

        if (this.currentSwarmController.GetGroupId() == groupID)
        {
            this.textSwarmEnergy.text = "+" + amount;
            this.StartCoroutine(StartAnimation("StartGet"));
        }
    }

    /// <summary>
    /// This handler does not check the global feedback flag. Entering no-energy plays "StartLow"
    /// unless an animation is running. Leaving it clears any "StartLow" trigger not yet consumed,
    /// so a pending one cannot fire later.
    /// </summary>
    private void HandleOnIsNoEnergyState(bool isNoEnergy, int groupID, bool isMine, bool isPlayerGroup)
    {
        if(this.currentSwarmController.GetGroupId() == groupID)
        {
            if(isNoEnergy)
            {
                if(this.isAnimationRunning)
                { 
                    return;
                }
                this.StartCoroutine(StartAnimation("StartLow"));
            } else
            {
                this.animatorSwarmStrength.ResetTrigger("StartLow");
                this.animatorSwarmEnergy.ResetTrigger("StartLow");
            }
        }
    }

    /// <summary>
    /// Enables both animators, sets the trigger once both are initialized, then after a fixed two
    /// seconds disables them and clears the running flag.
    /// </summary>
    IEnumerator StartAnimation(string trigger)
    {
        this.animatorSwarmEnergy.enabled = true;
        this.animatorSwarmStrength.enabled = true;
        this.isAnimationRunning = true;

        // Each loop polls once per frame end until its animator reports isInitialized, so the
        // triggers are set only on initialized animators.
        while(!this.animatorSwarmEnergy.isInitialized)
        {
            yield return new WaitForEndOfFrame();
        }
        while(!this.animatorSwarmStrength.isInitialized)
        {
            yield return new WaitForEndOfFrame();
        }
     
        this.animatorSwarmStrength.SetTrigger(trigger);
        this.animatorSwarmEnergy.SetTrigger(trigger);
        yield return new WaitForSeconds(2f);

        this.animatorSwarmStrength.enabled = false;
        this.animatorSwarmEnergy.enabled = false;
        this.isAnimationRunning = false;
    }

    #endregion
}
