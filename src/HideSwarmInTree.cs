/*
 * Lets a tree react to swarms passing through it. While the tree is on screen, its enlarged
 * trigger registers each entering swarm under this tree's Id and unregisters it on exit. HideTree
 * and ShowTree shake the parent object, HideTree also spawns a leaf effect, and both can fade the
 * sprite. When the tree leaves the screen, collision is switched off and every recorded swarm is
 * told to forget the tree.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tree needs ShakeAnimation which is triggered when an wholeswarm moves into the tree
/// id is used to mark whether the two objects are the same -> tree id and wholeswarmcollider id
/// need to be the same since wholeswarmcollider is pooled
/// </summary>
public class HideSwarmInTree : MonoBehaviour
{
    /// <summary>
    /// Static counter that gives each instance a distinct Id in Awake; it only increases.
    /// </summary>
    public static int IdCnt = 0;

    [SerializeField]
    private SphereCollider sphereCollider;

    [SerializeField]
    private Rigidbody rigidbody;

    private int Id = 0;
    private bool isVisible;
    private List<SwarmController> swarmControllers = new List<SwarmController>();
    private SpriteRenderer spriteRenderer;
    private Color tempColor;
    private Tweener tweener;

    private void OnEnable()
    {
        // Captures the sprite's colour so that fades change only the alpha. It relies on Awake
        // having already found the renderer.
        tempColor = spriteRenderer.color;
    }

    private void OnDisable()
    {
        if (tweener != null)
            tweener.Kill();
    }

    public void HideTree(bool fadeOutTree)
    {
        if (!isVisible)
            return;

        var leafObj = FXPool.Instance.GetPooledObject(FXPool.PoolType.LeafFX);
        if (leafObj != null)
        {
            leafObj.transform.position = gameObject.transform.position + new Vector3(0, 7, 0);
            leafObj.SetActive(true);
        }
        // Shakes the parent around the z axis by a random 0.5 to 2 for 0.5 to 1 second, after a
        // 0.2 second delay. The leaf effect appears 7 units above the tree.
        iTween.ShakeRotation(gameObject.transform.parent.gameObject,
            iTween.Hash("delay", 0.2f, "amount", new Vector3(0, 0, Random.Range(0.5f, 2.0f)), "time", Random.Range(0.5f, 1.0f)));

        if (fadeOutTree)
            tweener = DOTween.To(FadeInOutTree, spriteRenderer.color.a, 0, 0.25f);
    }

    public void ShowTree(bool fadeOutTree)
    {
        // Off screen, the tree skips the shake and snaps straight to full alpha.
        if (!isVisible)
        {
            if (spriteRenderer != null)
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
            return;
        }

        iTween.ShakeRotation(gameObject.transform.parent.gameObject,
            iTween.Hash("delay", 0.2f, "amount", new Vector3(0, 0, Random.Range(0.5f, 2.0f)), "time", Random.Range(0.5f, 1.0f)));

        if (fadeOutTree)
            tweener = DOTween.To(FadeInOutTree, spriteRenderer.color.a, 1, 0.25f);
    }

    private void FadeInOutTree(float alpha)
    {
        // Tween values from 0 to 1 map to alpha 0.2 to 1. A full fade out therefore leaves the
        // tree at 0.2 rather than invisible, and the halfway point gives 0.6.
        tempColor.a = Mathf.Lerp(0.2f, 1, alpha);
        spriteRenderer.color = tempColor;
    }

    private void Awake()
    {
        Id = IdCnt;
        IdCnt++;

        rigidbody.detectCollisions = false;
        sphereCollider.enabled = false;
        // The collider stays disabled until OnBecameVisible, and its radius is widened by 4 units
        // over the configured value.
        sphereCollider.radius = sphereCollider.radius + 4f;
        spriteRenderer = gameObject.transform.parent.gameObject.GetComponentInChildren<SpriteRenderer>();
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
            return;

        var wholeSwarmCollider = collider.gameObject.GetComponent<WholeSwarmCollider>();
        if (wholeSwarmCollider == null)
            return;

        // Recording the swarm lets the tree unregister it later when the tree goes off screen.
        swarmControllers.Add(wholeSwarmCollider.CurrentSwarmController);
        wholeSwarmCollider.CurrentSwarmController.AddHideInThisTree(Id, this);
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("WholeSwarm"))
            return;

        var wholeSwarmCollider = collider.gameObject.GetComponent<WholeSwarmCollider>();
        if (wholeSwarmCollider == null)
            return;

        swarmControllers.Remove(wholeSwarmCollider.CurrentSwarmController);
        wholeSwarmCollider.CurrentSwarmController.RemoveHideInThisTree(Id, this);
    }

    private void OnBecameVisible()
    {
        isVisible = true;
        sphereCollider.enabled = true;
        rigidbody.detectCollisions = true;
    }

    private void OnBecameInvisible()
    {
        isVisible = false;
        sphereCollider.enabled = false;
        rigidbody.detectCollisions = false;
        RemoveHideInThisTree();
    }

    /// <summary>
    /// Skips null entries, such as swarm controllers destroyed since they entered. The list is then
    /// emptied, so the next visible period starts with no swarms.
    /// </summary>
    private void RemoveHideInThisTree()
    {
        for (int i = 0; i < swarmControllers.Count; i++)
        {
            if (swarmControllers[i] == null)
                continue;

            swarmControllers[i].RemoveHideInThisTree(Id, this);
        }

        swarmControllers.Clear();
    }
}
