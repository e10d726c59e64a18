/*
 * Scatters barrel prefabs in a jittered grid under this object when EnvironmentController raises
 * OnInitEnvironment, and listens only while enabled. It reseeds Unity's shared random generator
 * with the given seed so each barrel's offset repeats for the same seed.
 */
using UnityEngine;

public class BarrelController : MonoBehaviour {

    [SerializeField]
    private GameObject barrelPrefab;
    [SerializeField]
    private int spaceToMaximumScale = 30;
    [SerializeField]
    private int spaceBetweenBarrels = 42;

    void OnEnable()
    {
        EnvironmentController.OnInitEnvironment += InitBarrels;
    }

    void OnDisable()
    {
        EnvironmentController.OnInitEnvironment -= InitBarrels;
    }

    void InitBarrels(Vector2 dimension, int seed)
    {
        UnityEngine.Random.seed = seed;
        // Cell count along one axis after the margin: with a size of 200, (200 - 30) / 42 is about
        // 4.05, which rounds up to 5.
        int xMax = Mathf.CeilToInt((dimension.x - spaceToMaximumScale) / spaceBetweenBarrels);
        int zMax = Mathf.CeilToInt((dimension.y - spaceToMaximumScale) / spaceBetweenBarrels);

        for (int z = 0; z < xMax; z++)
        {
            for (int x = 0; x < zMax; x++)
            {

                var curBarrelGo = (GameObject)Instantiate(barrelPrefab);
                curBarrelGo.transform.parent = this.transform;
                // Each barrel starts at the negative half-size plus the margin, steps 42 units per
                // index and is moved by up to 10 units either way, at a fixed height of 1.35.
                curBarrelGo.transform.position = new Vector3(-(dimension.x / 2) + spaceToMaximumScale + ((z * spaceBetweenBarrels) + UnityEngine.Random.Range(-10f, 10f)), 1.35f, -(dimension.y / 2) + spaceToMaximumScale + ((x * spaceBetweenBarrels) + UnityEngine.Random.Range(-10f, 10f)));
                curBarrelGo.transform.localEulerAngles = barrelPrefab.transform.localEulerAngles;
            }
        }

    }

}
