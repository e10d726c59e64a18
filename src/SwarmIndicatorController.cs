using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows an arrow at the screen border for every reported army, rune stone and treasure that is
/// outside the camera's view. Armies hidden in trees get no arrow.
/// </summary>
public class SwarmIndicatorController : MonoBehaviour
{
    public enum IndicatorType
    {
        Army,
        RuneStone,
        Treasure
    }

    private class Indicator
    {
        public IndicatorType Type;
        public Vector3 Position;
        public int BoidCount;
        public bool IsHidden;
        public int Strength;
        public GameObject Item;
    }

    public static SwarmIndicatorController Instance;

    /// <summary>
    /// Seconds between two position reports of each reporter.
    /// </summary>
    public float UpdateInterval = 0.2f;

    [SerializeField]
    private GameObject armyIndicatorPrefab;
    [SerializeField]
    private GameObject runeStoneIndicatorPrefab;
    [SerializeField]
    private GameObject treasureIndicatorPrefab;
    [SerializeField]
    private Transform indicatorParent;

    /// <summary>
    /// Distance of the arrows from the screen border, in pixels.
    /// </summary>
    [SerializeField]
    private float screenBorderMargin = 40f;

    // Group ids are positive, so the others count down from -1.
    private static int lastNonPlayerId = 0;

    private Dictionary<int, Indicator> indicators = new Dictionary<int, Indicator>();

    public static int GetUniqueNonPlayerIdForIndicator()
    {
        lastNonPlayerId--;
        return lastNonPlayerId;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Stores the reported position and then places every arrow again, as the camera may have moved
    /// since the last report.
    /// </summary>
    public void NewSwarmPositionReported(int id, IndicatorType type, Vector3 position, int boidCount, bool isHidden, int strength)
    {
        Indicator indicator;
        if (!indicators.TryGetValue(id, out indicator))
        {
            indicator = new Indicator();
            indicator.Type = type;
            indicators.Add(id, indicator);
        }
        indicator.Position = position;
        indicator.BoidCount = boidCount;
        indicator.IsHidden = isHidden;
        indicator.Strength = strength;

        int playerGroupId = SwarmGroupController.Instance != null ? SwarmGroupController.Instance.GetGroupId() : int.MinValue;
        foreach (KeyValuePair<int, Indicator> pair in indicators)
        {
            UpdateIndicator(pair.Value, pair.Key == playerGroupId);
        }
    }

    public void RemoveSwarmInidicator(int id)
    {
        Indicator indicator;
        if (indicators.TryGetValue(id, out indicator))
        {
            if (indicator.Item != null)
            {
                Destroy(indicator.Item);
            }
            indicators.Remove(id);
        }
    }

    /// <summary>
    /// True when the world position lies within the main camera's view.
    /// </summary>
    public bool IsWithingCameraBounds(Vector3 position)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return false;
        }
        Vector3 screenPoint = cam.WorldToScreenPoint(position);
        return screenPoint.z > 0f && screenPoint.x >= 0f && screenPoint.x <= Screen.width && screenPoint.y >= 0f && screenPoint.y <= Screen.height;
    }

    private void UpdateIndicator(Indicator indicator, bool isPlayerGroup)
    {
        bool show = !isPlayerGroup && !indicator.IsHidden && Camera.main != null && !IsWithingCameraBounds(indicator.Position);
        if (!show)
        {
            if (indicator.Item != null)
            {
                indicator.Item.SetActive(false);
            }
            return;
        }

        if (indicator.Item == null)
        {
            GameObject prefab = GetPrefab(indicator.Type);
            if (prefab == null)
            {
                return;
            }
            indicator.Item = (GameObject)Instantiate(prefab);
            indicator.Item.transform.SetParent(indicatorParent != null ? indicatorParent : transform, false);
        }
        indicator.Item.SetActive(true);

        // The arrow sits where the line from the screen centre to the target leaves the screen,
        // and points along it.
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(indicator.Position);
        Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector2 direction = new Vector2(screenPoint.x, screenPoint.y) - center;
        if (screenPoint.z < 0f)
        {
            direction = -direction;
        }
        if (direction == Vector2.zero)
        {
            direction = Vector2.up;
        }

        float halfWidth = Mathf.Max(0f, center.x - screenBorderMargin);
        float halfHeight = Mathf.Max(0f, center.y - screenBorderMargin);
        float scale = Mathf.Min(direction.x != 0f ? halfWidth / Mathf.Abs(direction.x) : float.PositiveInfinity,
                                direction.y != 0f ? halfHeight / Mathf.Abs(direction.y) : float.PositiveInfinity);
        Vector2 borderPoint = center + direction * scale;

        indicator.Item.transform.position = new Vector3(borderPoint.x, borderPoint.y, 0f);
        indicator.Item.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(direction.y, direction.x) * 180f / Mathf.PI);
        if (indicator.Type == IndicatorType.Army)
        {
            // Stronger armies get bigger arrows; strength runs from 1 to 10.
            indicator.Item.transform.localScale = Vector3.one * Helpers.FXLinear(indicator.Strength, 1f, 10f, 0.6f, 1.2f, true);
        }
    }

    private GameObject GetPrefab(IndicatorType type)
    {
        switch (type)
        {
            case IndicatorType.RuneStone:
                return runeStoneIndicatorPrefab;
            case IndicatorType.Treasure:
                return treasureIndicatorPrefab;
            default:
                return armyIndicatorPrefab;
        }
    }
}
