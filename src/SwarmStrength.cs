/*
 * Drives a UI badge showing a swarm's strength level, derived from its boid count through the
 * Balancing thresholds. SetSwarmStrength stores the target sprite, and for a level change with an
 * initialized animator it fires a trigger; the sprite is then applied later through
 * SetSwarmStrengthSprite, which SwarmLevelAnimator.SetTargetSprite calls. Without an initialized
 * animator, or with no change type, the sprite is applied at once. A pending flag stops plain
 * updates from overwriting a sprite that is still waiting on an animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwarmStrength : MonoBehaviour {

    [SerializeField]
    private Sprite[] swarmStrengthSprites;

    [SerializeField]
    private Image swarmStrengthImage;
    [SerializeField]
    private Image oldSwarmStrengthImage;

    [SerializeField]
    private Animator swarmStrengthAnimator;

    private Sprite targetSprite;

    public enum SwarmStrengthChangeType {
        LevelUp, LevelDown, None
    }

    /// <summary>
    /// True from a SetSwarmStrength call until SetSwarmStrengthSprite runs.
    /// </summary>
    private bool isChangeSprite = false;

    public void SetSwarmStrength(int boidCount, int oldBoidCount, SwarmStrengthChangeType swarmStrengthChangeType = SwarmStrengthChangeType.None) {
        // Plain updates are dropped while a change is pending, but level changes always proceed
        // and replace the target sprite.
        if (swarmStrengthChangeType == SwarmStrengthChangeType.None && isChangeSprite) {
            return;
        }
        isChangeSprite = true;
        targetSprite = GetSwarmStrengthSprite(boidCount);
        switch (swarmStrengthChangeType) {
            case SwarmStrengthChangeType.LevelUp:
                //play level up animation - that will change the sprite with an SetTargetSprite method
                if (swarmStrengthAnimator.isInitialized) {
                    swarmStrengthAnimator.SetTrigger("StartLevelUp");
                } else {
                    SetSwarmStrengthSprite();
                }
                break;
            case SwarmStrengthChangeType.LevelDown:
                if (swarmStrengthAnimator.isInitialized) {
                    // The level-down animation shows the old level's sprite on the second image.
                    oldSwarmStrengthImage.sprite = GetSwarmStrengthSprite(oldBoidCount);
                    swarmStrengthAnimator.SetTrigger("StartLevelDown");
                } else {
                    SetSwarmStrengthSprite();
                }
                break;
            case SwarmStrengthChangeType.None:
                SetSwarmStrengthSprite();
                break;
        }
    }

    public void SetSwarmStrengthSprite() {
        //just set the sprite
        if (swarmStrengthImage != null)
            swarmStrengthImage.sprite = targetSprite;

        isChangeSprite = false;
    }

    /// <summary>
    /// Returns the highest i whose threshold MaxCollectableBoids[i-1] is exceeded, or 0, so the
    /// last list entry is never compared. Example with thresholds {10, 20, 40, 80}: 25 boids fails
    /// 40 and passes 20, giving 2, while 10 boids gives 0.
    /// </summary>
    public int GetSwarmStrength(int boidCount) {
        int maxCounts = Balancing.Instance.MaxCollectableBoids.Count;

        for (int i = maxCounts - 1; i > 0; i--) {
            if (boidCount > Balancing.Instance.MaxCollectableBoids[i - 1]) {
                return i;
            }
        }
        return 0;
    }

    void OnEnable() {
        // A parent Canvas gets Camera.main as its world camera each time this object is enabled.
        if (transform.parent != null) {
            Canvas canvas = transform.parent.GetComponent<Canvas>();
            if (canvas) {
                canvas.worldCamera = Camera.main;
            }
        }
    }

    Sprite GetSwarmStrengthSprite(int boidCount) {
        int strength = GetSwarmStrength(boidCount);
        // Levels without a matching sprite fall back to the first sprite.
        if (strength < swarmStrengthSprites.Length)
            return swarmStrengthSprites[strength];
        else
            return swarmStrengthSprites[0];
    }
}
