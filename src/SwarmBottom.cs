using UnityEngine;

/// <summary>
/// The coloured ring under a swarm. Its size follows the swarm's radius, its rotation the swarm's
/// heading, and extra rings mark the invincible and glowing states.
/// </summary>
public class SwarmBottom : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer bottomRenderer;

    /// <summary>
    /// Ring sprites from small to big; the swarm radius picks one.
    /// </summary>
    [SerializeField]
    private Sprite[] bottomSprites;

    /// <summary>
    /// The largest radius, which gets the last sprite.
    /// </summary>
    [SerializeField]
    private float maxRadius = 30f;

    /// <summary>
    /// Local scale per unit of radius.
    /// </summary>
    [SerializeField]
    private float scalePerRadius = 0.1f;

    [SerializeField]
    private GameObject invincibleRing;

    [SerializeField]
    private GameObject glowRing;

    private Color bottomColor = Color.white;
    private float bottomAlpha = 1f;

    public void SetSubSwarmState(SwarmController.SubSwarmState subSwarmState)
    {
        if (invincibleRing != null)
        {
            invincibleRing.SetActive(subSwarmState == SwarmController.SubSwarmState.Invincible);
        }
        if (glowRing != null)
        {
            glowRing.SetActive(subSwarmState == SwarmController.SubSwarmState.Glowing);
        }
    }

    public void SetSwarmBottomColor(Color color)
    {
        bottomColor = color;
        ApplyColor();
    }

    /// <summary>
    /// Fades the ring while the swarm fades, keeping its colour.
    /// </summary>
    public void SetSwarmAlpha(float alpha)
    {
        bottomAlpha = alpha;
        ApplyColor();
    }

    private void ApplyColor()
    {
        if (bottomRenderer != null)
        {
            bottomRenderer.color = new Color(bottomColor.r, bottomColor.g, bottomColor.b, bottomColor.a * bottomAlpha);
        }
    }

    /// <summary>
    /// Only the heading (y) is taken over; the ring keeps lying flat on the ground.
    /// </summary>
    public void SetSwarmBottomRotation(Vector3 eulerAngles)
    {
        Vector3 current = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(current.x, eulerAngles.y, current.z);
    }

    public void SetSwarmBottomSprite(float radius)
    {
        if (bottomRenderer != null && bottomSprites != null && bottomSprites.Length > 0)
        {
            int index = Mathf.Clamp(Mathf.FloorToInt(radius / maxRadius * bottomSprites.Length), 0, bottomSprites.Length - 1);
            bottomRenderer.sprite = bottomSprites[index];
        }
        transform.localScale = Vector3.one * radius * scalePerRadius;
    }
}
