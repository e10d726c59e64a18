using UnityEngine;

/// <summary>
/// The battlefield's bounds: a rectangle of environmentDimension centred on the origin, x to the
/// right and z to the top. Border normals point back into the field.
/// </summary>
public class EnvironmentController : MonoBehaviour
{
    public static EnvironmentController Instance;

    public delegate void OnInitEnvironmentHandler(Vector2 dimension, int seed);

    /// <summary>
    /// Raised once the field is set up, with the room's shared seed so every client decorates it
    /// the same way.
    /// </summary>
    public static event OnInitEnvironmentHandler OnInitEnvironment;

    [SerializeField]
    private Vector2 environmentDimension = new Vector2(300f, 300f);

    public Vector3 TopRightEdge { get; private set; }
    public Vector3 BottomRightEdge { get; private set; }
    public Vector3 BottomLeftEdge { get; private set; }
    public Vector3 TopLeftEdge { get; private set; }

    private void Awake()
    {
        Instance = this;
        SetEdges();
    }

    private void Start()
    {
        int seed = 0;
        object seedObject = null;
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.room.customProperties.TryGetValue("Seed", out seedObject);
        }
        if (seedObject != null)
        {
            // The seed is stored as a ticks string, like SwarmSpawnController reads it.
            seed = (int)long.Parse((string)seedObject);
        }

        if (OnInitEnvironment != null)
        {
            OnInitEnvironment(environmentDimension, seed);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void SetEdges()
    {
        float halfX = environmentDimension.x / 2f;
        float halfZ = environmentDimension.y / 2f;
        TopRightEdge = new Vector3(halfX, 0f, halfZ);
        BottomRightEdge = new Vector3(halfX, 0f, -halfZ);
        BottomLeftEdge = new Vector3(-halfX, 0f, -halfZ);
        TopLeftEdge = new Vector3(-halfX, 0f, halfZ);
    }

    public Vector2 GetEnvironmentDimension()
    {
        return environmentDimension;
    }

    /// <summary>
    /// Zero while the point is inside the field. Outside, the normal of each crossed border:
    /// (1,0,0) left, (-1,0,0) right, (0,0,1) bottom, (0,0,-1) top; past a corner both add up.
    /// </summary>
    public Vector3 GetEnvironemtBorderCollisionNormal(Vector3 point)
    {
        Vector3 normal = Vector3.zero;
        if (point.x <= BottomLeftEdge.x)
        {
            normal.x = 1f;
        }
        else if (point.x >= TopRightEdge.x)
        {
            normal.x = -1f;
        }

        if (point.z <= BottomLeftEdge.z)
        {
            normal.z = 1f;
        }
        else if (point.z >= TopRightEdge.z)
        {
            normal.z = -1f;
        }
        return normal;
    }

    /// <summary>
    /// The two end points (x, z) of the border with the given normal. A corner normal gives its
    /// left or right border, as the bounce checks x first.
    /// </summary>
    public Vector2[] GetBorderLine(Vector3 normal)
    {
        Vector3 start;
        Vector3 end;
        if (normal.x >= 1f)
        {
            start = BottomLeftEdge;
            end = TopLeftEdge;
        }
        else if (normal.x <= -1f)
        {
            start = BottomRightEdge;
            end = TopRightEdge;
        }
        else if (normal.z >= 1f)
        {
            start = BottomLeftEdge;
            end = BottomRightEdge;
        }
        else
        {
            start = TopLeftEdge;
            end = TopRightEdge;
        }
        return new Vector2[] { Helpers.Vector3ToVector2(start), Helpers.Vector3ToVector2(end) };
    }
}
