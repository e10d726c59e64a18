/*
 * Relays animation events to the strength badge: one applies its pending sprite, and two play the
 * same reward sound at full volume.
 */
using UnityEngine;

public class SwarmLevelAnimator : MonoBehaviour {

    [SerializeField]
    private SwarmStrength swarmStrength;

    public void SetTargetSprite() {
        swarmStrength.SetSwarmStrengthSprite();
    }

    public void LevelUpSound() {
        AudioLocator.GetAudio().PlaySound(SoundId.XPReward, 1f);
    }

    public void LevelDownSound() {
        AudioLocator.GetAudio().PlaySound(SoundId.XPReward, 1f);
    }
}
