using UnityEngine;

/// <summary>
/// Sits on the battle camera and follows the local player's army, zoomed out by the army's
/// strength (Balancing.DefaultZoom, RangedZoom while aiming). The tutorial can make it follow another army, and after the
/// player's death it stays on the place of death until a new army of the player appears.
/// </summary>
public class CameraController : MonoBehaviour
{
    public static CameraController Instance;

    /// <summary>
    /// Direction from the followed point to the camera; its length does not matter.
    /// </summary>
    [SerializeField]
    private Vector3 viewDirection = new Vector3(0f, 10f, -6f);

    /// <summary>
    /// Distance used when Balancing has no zoom for the army's strength.
    /// </summary>
    [SerializeField]
    private float fallbackZoom = 60f;

    private bool isRangeAttackZoom;
    private SwarmGroupController overrideFollowGroup;

    private bool isFocusingDeathPosition;
    private Vector3 deathPosition;
    private SwarmGroupController deadGroup;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        SwarmGroupController.OnZoomOutCameraForRangeAttack += HandleOnZoomOutCameraForRangeAttack;
        SwarmGroupController.OnZoomInCameraForRangeAttack += HandleOnZoomInCameraForRangeAttack;
    }

    private void OnDisable()
    {
        SwarmGroupController.OnZoomOutCameraForRangeAttack -= HandleOnZoomOutCameraForRangeAttack;
        SwarmGroupController.OnZoomInCameraForRangeAttack -= HandleOnZoomInCameraForRangeAttack;
    }

    /// <summary>
    /// While the player aims a range attack the camera moves out to Balancing.RangedZoom.
    /// </summary>
    private void HandleOnZoomOutCameraForRangeAttack(bool isHeroRangeAttack)
    {
        isRangeAttackZoom = true;
    }

    private void HandleOnZoomInCameraForRangeAttack()
    {
        isRangeAttackZoom = false;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void LateUpdate()
    {
        Vector3 target;
        float zoom;
        if (!GetTarget(out target, out zoom))
        {
            return;
        }

        // CameraInterpolationSpeed is the share of the distance still left after one second.
        float speed = Balancing.Instance != null ? Balancing.Instance.CameraInterpolationSpeed : 0.005f;
        float t = 1f - Mathf.Pow(Mathf.Clamp(speed, 0.0001f, 1f), Time.deltaTime);
        MoveTo(target, zoom, t);
    }

    /// <summary>
    /// Follows the override army first, then the place of death, then the player's own army.
    /// </summary>
    private bool GetTarget(out Vector3 target, out float zoom)
    {
        SwarmGroupController group = overrideFollowGroup != null ? overrideFollowGroup : SwarmGroupController.Instance;

        if (isFocusingDeathPosition && overrideFollowGroup == null)
        {
            if (group == null || group == deadGroup)
            {
                target = deathPosition;
                zoom = GetZoom(0);
                return true;
            }
            isFocusingDeathPosition = false;
        }

        if (group == null)
        {
            target = Vector3.zero;
            zoom = fallbackZoom;
            return false;
        }

        target = group.GetGroupCenter();
        zoom = GetZoom(group.GetGroupStrength());
        return true;
    }

    private float GetZoom(int strength)
    {
        if (Balancing.Instance == null)
        {
            return fallbackZoom;
        }
        float[] zooms = isRangeAttackZoom ? Balancing.Instance.RangedZoom : Balancing.Instance.DefaultZoom;
        if (zooms == null || zooms.Length == 0)
        {
            return fallbackZoom;
        }
        return zooms[Mathf.Clamp(strength, 0, zooms.Length - 1)];
    }

    private void MoveTo(Vector3 target, float zoom, float t)
    {
        Vector3 desired = target + viewDirection.normalized * zoom;
        transform.position = Vector3.Lerp(transform.position, desired, t);
        transform.LookAt(transform.position - viewDirection);
    }

    /// <summary>
    /// Drops any override and death focus and jumps straight onto the player's army.
    /// </summary>
    public void Reset()
    {
        overrideFollowGroup = null;
        isFocusingDeathPosition = false;
        isRangeAttackZoom = false;
        deadGroup = null;

        Vector3 target;
        float zoom;
        if (GetTarget(out target, out zoom))
        {
            MoveTo(target, zoom, 1f);
        }
    }

    /// <summary>
    /// Stays on the place where the player's army died until a new army of the player exists.
    /// </summary>
    public void ZoomToLastSwarm(Vector3 lastSwarmPosition)
    {
        deathPosition = lastSwarmPosition;
        deadGroup = SwarmGroupController.Instance;
        isFocusingDeathPosition = true;
    }

    /// <summary>
    /// Follows the given army instead of the player's; null gives the camera back to the player.
    /// </summary>
    public void OverrideFollowSwarm(SwarmGroupController swarmGroup)
    {
        overrideFollowGroup = swarmGroup;
    }
}
