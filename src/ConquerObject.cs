/*
 * Base behaviour for map objects that swarms capture by staying inside a trigger, cycling through
 * Open, Conquering and CoolDown. Trigger enter and exit update the list of swarms inside on every
 * client, but only the master client picks the owner from those events and restarts captures.
 * SetLastTime stamps the state start from the server clock in whole seconds, and on the master it
 * broadcasts state, time and owner by RPC to all clients. FixedUpdate runs on every client and
 * compares the server clock with LastTime plus TimeToConquer or TimeCoolDown to finish a capture
 * or end the cooldown. Subclasses add rewards by overriding FinishConquer, UseObjectEffect,
 * StartCoolDown and EndCoolDown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ConquerObject : Photon.MonoBehaviour
{
    /// <summary>
    /// Raised on every client whenever a swarm collider enters the area, with that swarm's group
    /// id, this object's type and its position.
    /// </summary>
    public delegate void OnConquerAreaEnteredHandler(int conquererId, Type objectType, Vector3 origin);
    public static event OnConquerAreaEnteredHandler OnConquerAreaEntered;

    /// <summary>
    /// Raised from FinishConquer with the owning group id once a capture completes.
    /// </summary>
    public delegate void OnObjectSuccessfulConqueredHandler(int conquererId, Type objectType, Vector3 origin);
    public static event OnObjectSuccessfulConqueredHandler OnObjectSuccessfulConquered;

    /// <summary>
    /// MercenaryCamp, PowerUp, RuneStone and Treasure each set their value in Awake.
    /// </summary>
    public enum Type
    {
        Unknown = 0,
        MercenaryCamp = 1,
        RuneStone = 2,
        Treasure = 3,
        PowerUp = 4
    }

    [SerializeField]
    private Animator animator;
    [SerializeField]
    protected float TimeCoolDown = 20f;
    [SerializeField]
    protected float TimeToConquer = 5f;

    /// <summary>
    /// Swarms currently inside the trigger, without duplicates; CheckConquer picks the owner from
    /// this list.
    /// </summary>
    [SerializeField]
    protected List<SwarmController> CurrentSwarms = new List<SwarmController>();
    [SerializeField]
    protected Type ObjectType;
    [SerializeField]
    private UIConquerObject uiConquerObject;

    /// <summary>
    /// Server time in whole seconds at which the current state began; the master sets it and the
    /// RPC copies it to the other clients.
    /// </summary>
    protected int LastTime;
    /// <summary>
    /// Group id of the swarm capturing or holding the object; it is zero until the first owner is
    /// set.
    /// </summary>
    protected int CurrentOwner;

    public ConquerState ConquerState
    {
        get
        {
            return conquerState;
        }
        protected set
        {
            // Assigning the current state again does nothing, so the graphics update only on a
            // real change.
            if (value == conquerState)
            {
                return;
            }
            conquerState = value;
            SetGraphicsByState(conquerState);
        }
    }

    [SerializeField]
    private ConquerState conquerState;

    [SerializeField]
    protected GameObject openFx;
    [SerializeField]
    protected GameObject conqueringFx;

    /// <summary>
    /// Kept so that a newer trigger request can stop an older coroutine that is still waiting for
    /// the animator.
    /// </summary>
    private IEnumerator setTriggerTask;
    /// <summary>
    /// Set by the renderer visibility callbacks; while false, progress and timer UI updates are
    /// skipped.
    /// </summary>
    private bool isVisible;

    private void OnEnable()
    {
        if (animator != null)
        {
            // The animator stays off until the object becomes visible.
            animator.enabled = false;
        }

        SwarmGroupController.OnSwarmDestroyWithID += HandleOnSwarmDestroyWithID;
    }

    private void OnDisable()
    {
        SwarmGroupController.OnSwarmDestroyWithID -= HandleOnSwarmDestroyWithID;
    }

    /// <summary>
    /// Removes only the first swarm with that id, so a destroyed swarm no longer counts in
    /// CheckConquer.
    /// </summary>
    void HandleOnSwarmDestroyWithID(int swarmID)
    {
        for (int i = 0; i < CurrentSwarms.Count; i++)
        {
            if (CurrentSwarms[i].GetSwarmId() == swarmID)
            {
                CurrentSwarms.RemoveAt(i);
                break;
            }
        }
    }

    private void SetGraphicsByState(ConquerState state)
    {
        uiConquerObject.SetGraphicsByState(state);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
        {
            return;
        }

        WholeSwarmCollider swarmCollider = other.gameObject.GetComponent<WholeSwarmCollider>();
        if (swarmCollider == null)
        {
            return;
        }

        // A swarm that enters again is not added a second time.
        if (!CurrentSwarms.Contains(swarmCollider.CurrentSwarmController))
        {
            CurrentSwarms.Add(swarmCollider.CurrentSwarmController);
        }

        // The event fires on every client before the master-only check below.
        if (OnConquerAreaEntered != null)
        {
            OnConquerAreaEntered(swarmCollider.CurrentSwarmController.GetGroupId(), ObjectType, transform.position);
        }

        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // Open makes the entering swarm the owner at once. Conquering by a swarm of another group
        // picks the owner again by boid count. CoolDown ignores the entry.
        switch (ConquerState)
        {
            case ConquerState.Open:
                {
                    CurrentOwner = swarmCollider.CurrentSwarmController.GetGroupId();
                    StartConquer();
                    break;
                }
            case ConquerState.Conquering:
                {
                    if (CurrentOwner != swarmCollider.CurrentSwarmController.GetGroupId())
                    {
                        CheckConquer();
                    }
                    break;
                }
            case ConquerState.CoolDown:
                {
                }
                break;
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
        {
            return;
        }

        WholeSwarmCollider swarmCollider = collider.gameObject.GetComponent<WholeSwarmCollider>();
        if (swarmCollider == null)
        {
            return;
        }

        // Removed on all clients so their lists match the master's.
        CurrentSwarms.Remove(swarmCollider.CurrentSwarmController);

        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // Only the owner's departure matters, and other swarms leaving do not interrupt a capture.
        if (swarmCollider.CurrentSwarmController.GetGroupId() != CurrentOwner)
        {
            return;
        }

        // An interrupted capture reopens the object and restarts its timer; in CoolDown state and
        // timer stay, and CheckConquer below returns at once.
        if (ConquerState != ConquerState.CoolDown)
        {
            ConquerState = ConquerState.Open;
            SetLastTime();
            SetFxConquering(false);
        }
        SetConquerProgress(0f);
        CheckConquer(true);
    }


    /// <summary>
    /// Picks the swarm with the most boids, keeping the earlier one on ties. If its group differs
    /// from the owner, that group becomes owner and the capture restarts; for example, group 1 with
    /// 12 boids and group 2 with 20 boids while group 1 owns gives the capture to group 2. With
    /// reconquer set and the owner unchanged, the capture also restarts. It does nothing during
    /// cooldown or when no swarm is inside.
    /// </summary>
    private void CheckConquer(bool reconquer = false)
    {
        if (ConquerState == ConquerState.CoolDown)
        {
            return;
        }
        if (CurrentSwarms.Count > 0)
        {
            SwarmController newConqueror = CurrentSwarms[0];
            for (int i = 1; i < CurrentSwarms.Count; i++)
            {
                if (CurrentSwarms[i].BoidCount > newConqueror.BoidCount)
                {
                    newConqueror = CurrentSwarms[i];
                }
            }
            if (CurrentOwner != newConqueror.GetGroupId())
            {
                CurrentOwner = newConqueror.GetGroupId();
                StartConquer();
            }
            else
            {
                if (reconquer)
                {
                    for (int i = 0; i < CurrentSwarms.Count; i++)
                    {
                        if (CurrentSwarms[i].GetGroupId() == CurrentOwner)
                        {
                            StartConquer();
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets progress, enters Conquering and stamps the start time, which also broadcasts the
    /// state when this client is master.
    /// </summary>
    private void StartConquer()
    {
        SetConquerProgress(0f);
        ConquerState = ConquerState.Conquering;
        SetLastTime();
        SetFxConquering(true);
    }

    /// <summary>
    /// Reached on each client from FixedUpdate when the capture timer runs out; the effect runs
    /// before the conquered graphics are set.
    /// </summary>
    protected virtual void FinishConquer()
    {
        if (OnObjectSuccessfulConquered != null)
        {
            OnObjectSuccessfulConquered(CurrentOwner, ObjectType, transform.position);
        }
        UseObjectEffect();
        SetFxConquered();
    }

    /// <summary>
    /// The default effect only enters cooldown; the overrides call this first and then add their
    /// rewards.
    /// </summary>
    protected virtual void UseObjectEffect()
    {
        SetConquerProgress(0f);
        StartCoolDown();
    }

    private void SetLastTime()
    {
        // Integer division drops the milliseconds, so a server timestamp of 12345678 gives 12345
        // and the stored value can be up to almost one second early.
        LastTime = PhotonNetwork.ServerTimestamp / 1000;
        SendStateUpdate();
    }

    private void SetConquerProgress(float progress)
    {
        if (!isVisible)
        {
            return;
        }

        uiConquerObject.SetConquerProgress(progress);
    }

    void FixedUpdate()
    {
        // Float seconds, so time minus LastTime gives a fractional progress value.
        float time = PhotonNetwork.ServerTimestamp / 1000f;

        if (CurrentSwarms != null)
        {
            switch (ConquerState)
            {
                case ConquerState.Open:
                    break;
                case ConquerState.Conquering:
                    {
                        // For example, with LastTime 100 and TimeToConquer 5, time 102.5 shows
                        // progress 0.5 and from 105 on the capture finishes.
                        if (time >= (LastTime + TimeToConquer))
                        {
                            FinishConquer();
                        }
                        else
                        {
                            SetConquerProgress((time - LastTime) / TimeToConquer);
                        }

                        break;
                    }
                case ConquerState.CoolDown:
                    {
                        if (time >= (LastTime + TimeCoolDown))
                        {
                            EndCoolDown();
                        }
                        else
                        {
                            if (isVisible)
                            {
                                // Shows the seconds left until LastTime plus TimeCoolDown.
                                uiConquerObject.SetTime(LastTime + TimeCoolDown - time);
                            }
                        }
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Returns zero in Open; in any other state it counts down from LastTime plus TimeCoolDown to
    /// the current server time.
    /// </summary>
    public float GetTimeLeftInCooldown()
    {
        if (ConquerState == ConquerState.Open)
        {
            return 0f;
        }
        return LastTime + TimeCoolDown - (PhotonNetwork.ServerTimestamp / 1000f);
    }

    /// <summary>
    /// Returns the highest strength among swarms inside, skipping null entries; the result is zero
    /// when the list is empty or no strength is above zero.
    /// </summary>
    public float GetBiggestSwarmStrengthOfOwners()
    {
        if (CurrentSwarms.Count == 0)
        {
            return 0;
        }
        int currentBiggestSwarmStrength = 0;
        for (int i = 0, iMax = CurrentSwarms.Count; i < iMax; i++)
        {
            if (CurrentSwarms[i] == null)
            {
                continue;
            }
            int currentStrength = CurrentSwarms[i].GetSwarmStrength();
            if (currentStrength > currentBiggestSwarmStrength)
            {
                currentBiggestSwarmStrength = currentStrength;
            }
        }
        return currentBiggestSwarmStrength;
    }

    /// <summary>
    /// Returns the first swarm with the highest strength, or null when the list is empty or no
    /// strength is above zero.
    /// </summary>
    public SwarmController GetBiggestSwarmInZone()
    {
        if (CurrentSwarms.Count == 0)
        {
            return null;
        }
        int currentBiggestSwarmStrength = 0;
        SwarmController biggestSwarm = null;
        for (int i = 0, iMax = CurrentSwarms.Count; i < iMax; i++)
        {
            if (CurrentSwarms[i] == null)
            {
                continue;
            }
            int currentStrength = CurrentSwarms[i].GetSwarmStrength();
            if (currentStrength > currentBiggestSwarmStrength)
            {
                currentBiggestSwarmStrength = currentStrength;
                biggestSwarm = CurrentSwarms[i];
            }
        }
        return biggestSwarm;
    }

    /// <summary>
    /// PowerUp and Treasure set TimeCoolDown before calling this, so FixedUpdate measures the new
    /// length from the stamp made here.
    /// </summary>
    protected virtual void StartCoolDown()
    {
        ConquerState = ConquerState.CoolDown;
        SetLastTime();
        DisableFx(conqueringFx);
        SetConquerProgress(0f);
    }

    /// <summary>
    /// Reopens the object and runs CheckConquer at once, so a swarm still inside can restart a
    /// capture.
    /// </summary>
    protected virtual void EndCoolDown()
    {
        ConquerState = ConquerState.Open;
        SetLastTime();
        SetConquerProgress(0f);
        SetFxCooldownOver();
        CheckConquer(true);
    }

    /// <summary>
    /// Both branches turn off the open effect; only the conquering branch turns the conquering
    /// effect on.
    /// </summary>
    private void SetFxConquering(bool isConquering)
    {
        DisableFx(openFx);
        if (isConquering)
        {
            ActivateFxAndSetAnimatorTrigger(conqueringFx, "StartConquering");
        }
        else
        {
            ActivateFxAndSetAnimatorTrigger(null, "StartActive");
            DisableFx(conqueringFx);
        }
    }

    private void SetFxConquered()
    {
        DisableFx(conqueringFx);
        ActivateFxAndSetAnimatorTrigger(openFx, "StartConquered");
        if (openFx != null)
        {
            openFx.SetActive(true);
        }
    }

    private void SetFxCooldownOver()
    {
        DisableFx(conqueringFx);
        DisableFx(openFx);
        ActivateFxAndSetAnimatorTrigger(null, "StartActive");
    }

    /// <summary>
    /// Stops any coroutine still waiting, so only the latest trigger reaches the animator once it
    /// is initialized.
    /// </summary>
    private void ActivateFxAndSetAnimatorTrigger(GameObject fx, string trigger)
    {
        if (fx != null)
        {
            fx.SetActive(true);
        }
        if (animator != null)
        {
            if (setTriggerTask != null)
            {
                StopCoroutine(setTriggerTask);
            }
            setTriggerTask = SetAnimatorTrigger(trigger);
            StartCoroutine(setTriggerTask);
        }
    }

    private IEnumerator SetAnimatorTrigger(string trigger)
    {
        while (!animator.isInitialized)
        {
            yield return null;
        }
        animator.SetTrigger(trigger);
    }

    private void DisableFx(GameObject fx)
    {
        if (fx != null)
        {
            fx.SetActive(false);
        }
    }

    /// <summary>
    /// When a player joins, the master sends its state to everyone unless the object is Open.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (ConquerState == ConquerState.Open)
        {
            return;
        }

        SendStateUpdate();
    }

    void SendStateUpdate()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // Sends view id, state, start time and owner to all targets, including the sending client.
        PhotonNetwork.RPC(photonView, "ReceiveStateUpdate", PhotonTargets.All, true, new object[] { photonView.viewID, (byte)ConquerState, LastTime, CurrentOwner });
    }

    [PunRPC]
    protected virtual void ReceiveStateUpdate(int id, byte state, int time, int owner)
    {
        // Ignores updates that carry another view's id.
        if (photonView.viewID != id)
        {
            return;
        }
        // Set through the property so the UI follows the received state.
        ConquerState = (ConquerState)state;
        LastTime = time;
        CurrentOwner = owner;
    }

    void OnBecameVisible()
    {
        // The animator runs only while this object is visible to a camera.
        isVisible = true;
        if (animator != null)
        {
            animator.enabled = isVisible;
        }
    }

    void OnBecameInvisible()
    {
        isVisible = false;
        if (animator != null)
        {
            animator.enabled = isVisible;
        }
    }
    public int GetCurrentOwnerId()
    {
        return CurrentOwner;
    }

    public int GetNumberOfSwarmsInZone()
    {
        return CurrentSwarms.Count;
    }
}
