using UnityEngine;

/// <summary>
/// Marks where an army died, in the army's colour. The player's own tombstone also shows its
/// highlight. The group that places it destroys it again.
/// </summary>
public class Tombstone : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer tombstoneRenderer;

    [SerializeField]
    private GameObject ownDeathHighlight;

    [SerializeField]
    private Animator animator;

    public void Init(Color swarmColor, bool isOwnDeath)
    {
        if (tombstoneRenderer != null)
        {
            tombstoneRenderer.color = swarmColor;
        }
        if (ownDeathHighlight != null)
        {
            ownDeathHighlight.SetActive(isOwnDeath);
        }
        if (animator != null)
        {
            animator.SetTrigger("StartShow");
        }
    }
}
