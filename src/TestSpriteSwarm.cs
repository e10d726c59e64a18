/*
 * When enabled, creates a 100×100 grid of the sprite prefab: 10,000 copies set two units apart
 * from (0,0,0) to (198,0,198).
 */
using UnityEngine;

public class TestSpriteSwarm : MonoBehaviour {
    [SerializeField]
    private GameObject TestSprite;

    void OnEnable() {
        for (int i = 0; i < 100; i++) {
            for (int j = 0; j < 100; j++) {
                Instantiate(TestSprite, new Vector3(i * 2, 0, j * 2), Quaternion.identity);
            }
        }
    }
}
