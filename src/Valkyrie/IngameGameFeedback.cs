/*
 * Shows one in-game feedback message at a time, such as range-attack aiming, low energy,
 * invisibility, invulnerability or a hero ability, by setting a localized text and firing an
 * Animator trigger. With a SwarmController above it, found in Awake or given through
 * RegisterSwarm, it reacts only to events about that swarm or its group. With none, it serves as
 * tutorial feedback and reacts to events about the local player's own group. Register subscribes
 * to the static events and OnDestroy removes them, while SetFeedback and ResetFeedback share
 * lastIngameFeedback and isAnyTriggerActive to decide what may replace or clear the current
 * message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valkyrie
{
    public class IngameGameFeedback : MonoBehaviour
    {
        [SerializeField]
        Animator animatorFeedback;
        [SerializeField]
        Text TextFeedback;
        /// <summary>
        /// The feedback kind currently on screen; ResetFeedback clears only when asked for this
        /// same kind.
        /// </summary>
        [SerializeField]
        Enums.UIIngameFeedback lastIngameFeedback = Enums.UIIngameFeedback.Idle;
        private SwarmController currentSwarmController;
        /// <summary>
        /// True from the moment a trigger fires until a reset returns to idle; while true,
        /// SetFeedback drops feedback that ranks no higher than the shown one.
        /// </summary>
        private bool isAnyTriggerActive;

        /// <summary>
        /// Binds this feedback to the given swarm and subscribes to the events, restarting from
        /// idle.
        /// </summary>
        public void RegisterSwarm(SwarmController swarmController)
        {
            currentSwarmController = swarmController;
            Register();
        }

        private void Awake()
        {
            currentSwarmController = GetComponentInParent<SwarmController>();
            lastIngameFeedback = Enums.UIIngameFeedback.Idle;
            // With a parent swarm, subscribing waits until RegisterSwarm or HandleOnSwarmCreated
            // names that swarm; without one, tutorial mode subscribes at once.
            if (currentSwarmController == null)
            {
                Register();
            }
        }

        private void HandleOnSwarmCreated(SwarmController swarmController, UnitValues unitvalues)
        {
            // Compared by reference, so only the creation of this component's own swarm triggers
            // subscription.
            if (swarmController == this.currentSwarmController)
                Register();
        }
       
        private void Register()
        {
            SwarmGroupController.OnRangeAttackAborted += HandleOnRangeAttackAborted;
            SwarmGroupController.OnRangeAttackInitialized += HandleOnRangeAttackInitialized;
            SwarmGroupController.OnRangeAttackFired += HandleOnRangeAttackFired;

            SwarmGroupController.OnHeroRangeAttackAborted += HandleOnHeroRangeAttackAborted;
            SwarmGroupController.OnHeroRangeAttackInitialized += HandleOnHeroRangeAttackInitialized;
            SwarmGroupController.OnHeroRangeAttackFired += HandleOnHeroRangeAttackFired;
            SwarmGroupController.OnHeroAbilityUsed += HandleOnHeroAbilityUsed;

            SwarmEnergy.OnIsNoEnergyState += HandleOnIsNoEnergyState;

            SwarmController.OnInvincibleSwarm += HandleOnInvulnerable;
            SwarmController.OnShowHideSwarm += HandleOnShowHideSwarm;
            // Reset the state so a priority left from earlier feedback cannot block the first new
            // one.
            lastIngameFeedback = Enums.UIIngameFeedback.Idle;
            isAnyTriggerActive = false;


            if (currentSwarmController == null)
            {
                if (SwarmGroupController.Instance != null)
                {
                    //its only the tutorial feedback
                    List<SwarmController> sw = SwarmGroupController.Instance.GetSwarms();
                    // Tutorial mode shows Invulnerable if any swarm returned by the group
                    // controller is already invincible; one match is enough, so the loop stops
                    // there.
                    foreach (SwarmController swarmController in sw)
                    {
                        if (swarmController.CurrentSubSwarmState == SwarmController.SubSwarmState.Invincible)
                        {
                            SetFeedback(Enums.UIIngameFeedback.Invulnerable);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Starts the message from the swarm's current state instead of waiting for the
                // next invincible event.
                if (currentSwarmController.CurrentSubSwarmState == SwarmController.SubSwarmState.Invincible)
                {
                    SetFeedback(Enums.UIIngameFeedback.Invulnerable);
                }
            }
        }

        void OnDestroy()
        {
            // Unsubscribes from every event Register added; removing a handler that was never
            // added is harmless for C# events, so this also works when Register never ran.
            SwarmGroupController.OnRangeAttackAborted -= HandleOnRangeAttackAborted;
            SwarmGroupController.OnRangeAttackInitialized -= HandleOnRangeAttackInitialized;
            SwarmGroupController.OnRangeAttackFired -= HandleOnRangeAttackFired;

            SwarmGroupController.OnHeroRangeAttackAborted -= HandleOnHeroRangeAttackAborted;
            SwarmGroupController.OnHeroRangeAttackInitialized -= HandleOnHeroRangeAttackInitialized;
            SwarmGroupController.OnHeroRangeAttackFired -= HandleOnHeroRangeAttackFired;
            SwarmGroupController.OnHeroAbilityUsed -= HandleOnHeroAbilityUsed;

            SwarmEnergy.OnIsNoEnergyState -= HandleOnIsNoEnergyState;

            SwarmController.OnInvincibleSwarm -= HandleOnInvulnerable;
            SwarmController.OnShowHideSwarm -= HandleOnShowHideSwarm;
        }

        private void HandleOnShowHideSwarm(SwarmController swarm, bool isHidden)
        {
            // Swarms are matched by id, not by reference, and tutorial mode ignores hide and show
            // events.
            if(currentSwarmController != null && currentSwarmController.GetSwarmId() == swarm.GetSwarmId())
            {
                if(isHidden)
                    SetFeedback(Enums.UIIngameFeedback.Invisible);
                else
                    ResetFeedback(Enums.UIIngameFeedback.Invisible);
            }
        }

        private void HandleOnInvulnerable(SwarmController swarm, bool isInvicible)
        {
            if (currentSwarmController == null)
            {
                // Tutorial mode follows only swarms that are both local and the player's own.
                if (swarm.IsMine() && swarm.IsPlayerSwarm())
                {
                    if (isInvicible)
                        SetFeedback(Enums.UIIngameFeedback.Invulnerable);
                    else
                        ResetFeedback(Enums.UIIngameFeedback.Invulnerable);
                }
            }
            else
            {
                if (currentSwarmController.GetSwarmId() == swarm.GetSwarmId())
                {
                    if (isInvicible)
                        SetFeedback(Enums.UIIngameFeedback.Invulnerable);
                    else
                        ResetFeedback(Enums.UIIngameFeedback.Invulnerable);
                }

            }
        }

        private void HandleOnHeroAbilityUsed(Enums.EffectType ability, int groupID, bool isMine, bool isPlayerGroup)
        {
            if (currentSwarmController == null)
            {
                //its only the tutorial feedback
                if (isMine && isPlayerGroup)
                {
                    SetFeedback(Enums.UIIngameFeedback.HeroAbility, ability);
                    // Invoke calls the method by name after 2 seconds, so renaming
                    // ResetHeroAbilityFeedback breaks it; the reset clears only if HeroAbility is
                    // still the last shown kind.
                    Invoke("ResetHeroAbilityFeedback", 2);
                }

            }
            else
            {
                if (currentSwarmController.GetGroupId() == groupID)
                {
                    SetFeedback(Enums.UIIngameFeedback.HeroAbility, ability);
                    Invoke("ResetHeroAbilityFeedback", 2);
                }
            }
        }

        private void ResetHeroAbilityFeedback()
        {
            ResetFeedback(Enums.UIIngameFeedback.HeroAbility);
        }

        private void HandleOnHeroRangeAttackInitialized(Vector3 origin, bool isMine, bool isPlayerGroup)
        {
            if (currentSwarmController == null)
            {
                //its only the tutorial feedback
                if (isMine && isPlayerGroup)
                {
                    // The aiming message always uses LightningStrike as its effect type, which
                    // selects the 'EffectType.LightningStrike' text key and the hero range
                    // trigger.
                    SetFeedback(Enums.UIIngameFeedback.HeroRangeAttack, Enums.EffectType.LightningStrike);
                }
            }
            else
            {
                // The event carries no group id, so the swarm's own group tells whether it is the
                // one that now aims.
                if (currentSwarmController.ParentGroup.GetCurrentSwarmState() == SwarmController.SwarmState.HeroRangeAttack)
                {
                    SetFeedback(Enums.UIIngameFeedback.HeroRangeAttack, Enums.EffectType.LightningStrike);
                }
            }
        }

        private void HandleOnHeroRangeAttackAborted(int groupID, bool isMine, bool isPlayerGroup)
        {
            if (currentSwarmController == null)
            {
                //its only the tutorial feedback
                if (isMine && isPlayerGroup)
                    ResetFeedback(Enums.UIIngameFeedback.HeroRangeAttack);
            }
            else
            {
                if (currentSwarmController.GetGroupId() == groupID)
                {
                    ResetFeedback(Enums.UIIngameFeedback.HeroRangeAttack);
                }
            }
        }

        private void HandleOnHeroRangeAttackFired(Vector3 origin, int groupID, bool ismine, bool isplayergroup)
        {
            // Firing ends the aiming message exactly as an abort does.
            HandleOnHeroRangeAttackAborted(groupID, ismine, isplayergroup);
        }

        private void HandleOnIsNoEnergyState(bool isNoEnergy, int groupID, bool isMine, bool isPlayerGroup)
        {
            if (currentSwarmController == null)
            {
                //its only the tutorial feedback
                if (isMine && isPlayerGroup)
                {
                    // LowEnergy is set on entering the no-energy state and cleared on leaving it,
                    // but only if nothing else has replaced it in the meantime.
                    if (isNoEnergy)
                    {
                        SetFeedback(Enums.UIIngameFeedback.LowEnergy);
                    }
                    else
                    {
                        ResetFeedback(Enums.UIIngameFeedback.LowEnergy);
                    }
                }
            }
            else
            {
                if (currentSwarmController.GetGroupId() == groupID)
                {
                    if (isNoEnergy)
                    {
                        SetFeedback(Enums.UIIngameFeedback.LowEnergy);
                    }
                    else
                    {
                        ResetFeedback(Enums.UIIngameFeedback.LowEnergy);
                    }
                }
            }
        }

        private void HandleOnRangeAttackAborted(int groupID, bool isMine, bool isPlayerGroup)
        {
            if (currentSwarmController == null)
            {
                //its only the tutorial feedback
                if (isMine && isPlayerGroup)
                    ResetFeedback(Enums.UIIngameFeedback.RangeAttack);
            }
            else
            {
                if (currentSwarmController.GetGroupId() == groupID)
                {
                    ResetFeedback(Enums.UIIngameFeedback.RangeAttack);
                }
            }
        }

        private void HandleOnRangeAttackInitialized(int groupID, bool isMine, bool isPlayerGroup)
        {
            if (currentSwarmController == null)
            {
                //its only the tutorial feedback
                if (isMine && isPlayerGroup)
                    SetFeedback(Enums.UIIngameFeedback.RangeAttack);
            }
            else
            {
                if (currentSwarmController.GetGroupId() == groupID)
                {
                    SetFeedback(Enums.UIIngameFeedback.RangeAttack);
                }
            }
        }

        private void HandleOnRangeAttackFired(Vector3 v, int groupID, bool isMine, bool isPlayerGroup)
        {
            // As in the hero case, a fired range attack clears the RangeAttack message.
            HandleOnRangeAttackAborted(groupID, isMine, isPlayerGroup);
        }

        void SetFeedback(Enums.UIIngameFeedback ingameFeedback, object param = null)
        {
            // Lower enum values rank higher: with a trigger active, a new kind is dropped unless
            // its value is below the shown one, so the same kind sent twice is dropped too.
            if (isAnyTriggerActive)
            {
                // means its less important
                if (ingameFeedback >= lastIngameFeedback)
                {
                    return;
                }
            }

            
            switch (ingameFeedback)
            {
                // All four successful conquer kinds and all four plain conquer kinds use the
                // 'StartConquer' trigger, with the text key 'Feedback.' plus the enum name.
                case Enums.UIIngameFeedback.ConquerBuffSuccessful:
                case Enums.UIIngameFeedback.ConquerCampSuccessful:
                case Enums.UIIngameFeedback.ConquerRunestoneSuccessful:
                case Enums.UIIngameFeedback.ConquerTreasureSuccessful:
                {
                    SetFeedback("Feedback." + ingameFeedback, "StartConquer");
                    break;
                }
                case Enums.UIIngameFeedback.ConquerBuff:
                case Enums.UIIngameFeedback.ConquerCamp:
                case Enums.UIIngameFeedback.ConquerRunestone:
                case Enums.UIIngameFeedback.ConquerTreasure:
                {
                    SetFeedback("Feedback." + ingameFeedback, "StartConquer");
                    break;
                }
                case Enums.UIIngameFeedback.HeroAbility:
                {
                    // Hero kinds need an EffectType parameter for the text key; without one the
                    // method returns before lastIngameFeedback changes.
                    if(!(param is Enums.EffectType))
                        return;
                    var ability = (Enums.EffectType) param;
                    SetFeedback("EffectType." + ability, "StartHeroSkill");
                    break;
                }
                case Enums.UIIngameFeedback.HeroRangeAttack:
                {
                    if (!(param is Enums.EffectType))
                        return;
                    var ability = (Enums.EffectType)param;
                    SetFeedback("EffectType." + ability, "StartHeroRangeSkill");
                    break;
                }

                default:
                {
                    // Default kinds build both names from the enum, e.g. LowEnergy gives the text
                    // key 'Feedback.LowEnergy' and the trigger 'StartLowEnergy', so the Animator
                    // needs a trigger with that name.
                    SetFeedback("Feedback." + ingameFeedback, "Start" + ingameFeedback);
                    break;
                }
            }
            
            // Recorded after the switch so ResetFeedback can later match this kind.
            lastIngameFeedback = ingameFeedback;
        }

        void ResetFeedback(Enums.UIIngameFeedback ingameFeedback)
        {
            if (lastIngameFeedback == ingameFeedback)
            {
                // Acts only when layer 0 is not in the idle state; if the animator already sits in
                // idle, nothing changes, including the stored kind and the flag.
                if (animatorFeedback != null && animatorFeedback.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.GameStats_Idle_Anim"))
                {
                    
                    SetFeedback(string.Empty, "StartIdle");
                    // Returning to idle clears the priority so any feedback can show next.
                    lastIngameFeedback = Enums.UIIngameFeedback.Idle;
                    isAnyTriggerActive = false;
                }
            }
        }

        private void SetFeedback(string text, string trigger)
        {
            // An uninitialized animator skips the text, the trigger and the flag alike.
            if(!animatorFeedback.isInitialized)
                return;
            if (TextFeedback != null)
            {
                TextFeedback.text = I2.Loc.ScriptLocalization.Get(text);
            }
            if (animatorFeedback != null)
            {
                animatorFeedback.SetTrigger(trigger);
            }
            // From here on, SetFeedback compares priorities until a reset sets the flag back to
            // false.
            isAnyTriggerActive = true;
        }
    }
}
