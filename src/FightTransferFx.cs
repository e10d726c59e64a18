/*
 * Plays a short transfer effect on the GUI from a losing swarm to a winning swarm. Init places and
 * sizes the sprite at the loser and starts a DOTween color tween from the loser's group color to
 * the winner's. Meanwhile Update moves and rescales the sprite toward the winner each frame, and
 * the tween's completion destroys the object.
 */
using UnityEngine;
using DG.Tweening;

public class FightTransferFx : MonoBehaviour
{

	private SpriteRenderer spriteRenderer;
	private ParticleSystem particleSystem;

	private SwarmController winningSwarm;
	private SwarmController losingSwarm;

	private Color tweenColor;
	private Color targetColor;

	private bool animationIsActive = false;

	private float parentScale;
	private float transformationTime = 0;

	/// <summary>
	/// Read only in Awake, so it must be set on the prefab; changing it later has no effect.
	/// </summary>
	public bool ShowParticles = true;
	public float ColorTweenTime = 1.5f;
	public float TransformationSpeed = 0.3f;

	/// <summary>
	/// Awake must have run first, because this uses the cached particle system and sprite renderer.
	/// </summary>
	public void Init(SwarmController swarmController1, SwarmController swarmController2)
	{
		winningSwarm = swarmController1;
		losingSwarm = swarmController2;

		this.transform.parent = GUIController.Instance.transform;
		// Scale of the GUI root's parent; dividing the swarm's scale by it keeps the effect sized
		// to the swarm while it sits under the GUI. Example: a swarm scale of 0.5 and a
		// parentScale of 0.01 give a local scale of 22 × 50 = 1100.
		parentScale = GUIController.Instance.transform.parent.GetComponent<RectTransform>().localScale.x;

		// Set position
		transform.position = this.losingSwarm.SwarmBottom.transform.position;

		// Animate
		transform.localScale = Vector3.one * 22.0f * (this.losingSwarm.SwarmBottom.transform.localScale.x / this.parentScale);

		this.particleSystem.transform.localScale = new Vector3(1.1f,1.1f,1f);

		// Tween color
		tweenColor = this.losingSwarm.ParentGroup.GroupColor;
		targetColor = this.winningSwarm.ParentGroup.GroupColor;

		SetColor(tweenColor);

		// Start tween and set on complete
		DOTween.To(()=> tweenColor, SetColor, targetColor, ColorTweenTime)
			.OnComplete(DestroyObject);
		
		animationIsActive = true;
	}

	private void Awake()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		particleSystem = GetComponentInChildren<ParticleSystem>();
		if (!ShowParticles)
		{
			particleSystem.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (animationIsActive)
		{
			SetTransform();
		}
	}

	private void SetTransform()
	{
		// The interpolation factor grows by TransformationSpeed per second, and Slerp clamps it at
		// 1. Each frame starts from the current position, so the effect eases toward the winner.
		// With 0.3 the factor would reach 1 after about 3.3 s, but the default 1.5 s color tween
		// destroys the object first, at a factor near 0.45.
		transformationTime = Time.deltaTime * this.TransformationSpeed + transformationTime;
		transform.position = Vector3.Slerp(transform.position, winningSwarm.SwarmBottom.transform.position, transformationTime);

		// Animate
		transform.localScale = Vector3.Slerp(transform.localScale, 
			Vector3.one * 22.0f * (this.winningSwarm.SwarmBottom.transform.localScale.x / this.parentScale), transformationTime);

	}

	private void SetColor(Color newColor)
	{
		spriteRenderer.color = newColor;
	}

	/// <summary>
	/// Called when the color tween completes.
	/// </summary>
	private void DestroyObject()
	{
		// Destroy Object
		Object.Destroy(this.gameObject);		
	}
}
