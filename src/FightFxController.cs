/*
 * Shows a pooled, looping particle effect where each pair of fighting enemy swarms meets.
 * SwarmsController collision and separation events add and remove pairs, and destroying or
 * deactivating a swarm removes a pair containing it. Update keeps each effect on the current
 * collision center and drops pairs that lost a swarm. Pairs are stored with the larger swarm id
 * first, which is the order the per-pair spawn-time records use to rate-limit effects. Removing a
 * pair only turns off looping on its particles; an effect object is reused from the pool only once
 * it is inactive again.
 */
using UnityEngine;
using System.Collections.Generic;

public class FightFxController : MonoBehaviour
{
	[SerializeField] private GameObject fightFxPrefab;

	/// <summary>
	/// Seconds a pair must go without a recorded fx time before a new effect may start for it;
	/// Update refreshes that time every frame, so the wait counts from the last frame the pair was
	/// tracked. Example: with 0.5, a pair last tracked at 10.0 s that collides again at 10.3 s gets
	/// no effect, while one colliding at 10.6 s does.
	/// </summary>
	[SerializeField] private float minTimeBetweenFx = 0.5f;

	[System.Serializable]
	private class FightingSwarms
	{
		public SwarmController Swarm1;
		public SwarmController Swarm2;

		private GameObject fightingFx;
		public Vector3 Center;

		public FightingSwarms(SwarmController swarm1, SwarmController swarm2, Vector3 center)
		{
			Swarm1 = swarm1;
			Swarm2 = swarm2;
			Center = center;
		}

		public GameObject FightingFx
		{
			get
			{
				return fightingFx;
			}
			set
			{
				// Assigning an effect also initializes any UIDamageFeedback on it with both swarm
				// ids.
				fightingFx = value;
				InitFeedback(fightingFx);
			}
		}

		/// <summary>
		/// Matches the pair by id in either order.
		/// </summary>
		public bool Equals(int swarmId1, int swarmId2)
		{
			return Swarm1.GetSwarmId() == swarmId1 && Swarm2.GetSwarmId() == swarmId2 
				|| Swarm1.GetSwarmId() == swarmId2 && Swarm2.GetSwarmId() == swarmId1;
		}

		public override bool Equals(System.Object obj)
		{
			// If parameter is null return false.
			if (!(obj is FightingSwarms))
				return false;

			FightingSwarms fs = (FightingSwarms)obj;

			// Reference comparison in either order, used by List.Contains and List.Remove, so a
			// repeated collision event for a tracked pair counts as a duplicate.
			return fs.Swarm1 == Swarm1 && fs.Swarm2 == Swarm2
				|| fs.Swarm2 == Swarm1 && fs.Swarm1 == Swarm2;
		}

		public bool IsActive()
		{
			// A pair becomes inactive once either swarm reference compares equal to null; Update
			// then drops it.
			return Swarm1 != null && Swarm2 != null;
		}

		public void UpdateFxPosition()
		{
			Center = SwarmsController.GetArmyCollisionCenter(Swarm1, Swarm2);
			if (fightingFx != null)
				fightingFx.transform.position = Center;
		}

		public void DisableFx()
		{
			// Disable loop and fade out
			if (fightingFx != null)
			{
				// Looping is switched off instead of deactivating the object, so the particles
				// finish their current cycle; GetPooledFightFx turns looping back on when it
				// reuses the object.
				ParticleSystem[] pss = fightingFx.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in pss)
				{
					ps.loop = false;
				}
			}
		}

		private void InitFeedback(GameObject go)
		{
			UIDamageFeedback dmgFeedback = go.GetComponent<UIDamageFeedback>();
			if (dmgFeedback == null)
				return;

			dmgFeedback.Init(Swarm1.GetSwarmId(), Swarm2.GetSwarmId());
		}
	}

	/// <summary>
	/// Last time an effect was recorded for an ordered id pair with the larger id in Swarm1.
	/// Records are kept after the pair stops fighting, so CanCreateNewFx can apply
	/// minTimeBetweenFx; entries are never removed.
	/// </summary>
	private class FightFxTime
	{
		public int Swarm1;
		public int Swarm2;
		public float LastSpawn;
	}

	[SerializeField]
	private List<FightingSwarms> fightingSwarmList = new List<FightingSwarms>();

	[SerializeField]
	private List<FightingSwarms> invalidFightingSwarms = new List<FightingSwarms>();

	private List<GameObject> fightFxPool = new List<GameObject>();

	[SerializeField]
	private int InitialFxPoolSize = 8;

	private List<FightFxTime> fightFxTimes = new List<FightFxTime>();

	public void OnEnable()
	{
		SwarmsController.OnEnemyArmyCollision += OnEnemyArmyCollision;
		SwarmsController.OnEnemyArmySeparation += OnEnemyArmySeparation;

		SwarmController.OnSwarmDestroyed += OnSwarmDestroyed;
		SwarmGroupController.OnSwarmDeactivate += HandleOnSwarmDeactivate;
	}

	public void OnDisable()
	{
		SwarmsController.OnEnemyArmyCollision -= OnEnemyArmyCollision;
		SwarmsController.OnEnemyArmySeparation -= OnEnemyArmySeparation;

		SwarmController.OnSwarmDestroyed -= OnSwarmDestroyed;
		SwarmGroupController.OnSwarmDeactivate -= HandleOnSwarmDeactivate;
	}

	private void Awake()
	{
		InitFxPool();
	}

	private void OnEnemyArmyCollision(SwarmController swarm1, SwarmController swarm2, Vector3 center)
	{
		// The larger id goes first so the same two swarms always form the same ordered pair, which
		// the fx time records compare field by field.
		if (swarm1.GetSwarmId() > swarm2.GetSwarmId())
		{
			AddNewFightingSwarm(swarm1, swarm2, center);
		}
		else
		{
			AddNewFightingSwarm(swarm2, swarm1, center);
		}
	}

	private void OnEnemyArmySeparation(SwarmController swarm1, SwarmController swarm2, Vector3 center)
	{
		if (swarm1.GetSwarmId() > swarm2.GetSwarmId())
		{
			RemoveFightingSwarm(swarm1, swarm2);
		}
		else
		{
			RemoveFightingSwarm(swarm2, swarm1);
		}
	}

	private void OnSwarmDestroyed(int swarmId, Vector3 origin)
	{
		FightingSwarms fs = GetFightingSwarmWithThisSwarm(swarmId);
		if (fs == null)
			return;

		RemoveFightingSwarm(fs);
	}

	private void HandleOnSwarmDeactivate(SwarmController swarm)
	{
		// Deactivation is handled like destruction; OnSwarmDestroyed does not use the position
		// argument.
		if (swarm != null)
			OnSwarmDestroyed(swarm.GetSwarmId(), Vector3.zero);
	}

	private FightingSwarms GetFightingSwarmWithThisSwarm(int swarmId)
	{
		foreach (FightingSwarms fs in fightingSwarmList)
		{
			if (fs.Swarm1.GetSwarmId() == swarmId || fs.Swarm2.GetSwarmId() == swarmId)
				return fs;
		}
		return null;
	}


	private void AddNewFightingSwarm(SwarmController swarm1, SwarmController swarm2, Vector3 center)
	{
		FightingSwarms newFs = new FightingSwarms(swarm1, swarm2, center);
		// A collision is dropped when the pair is already tracked or its last fx time is too
		// recent; it is only reconsidered when another collision event arrives.
		if (!fightingSwarmList.Contains(newFs) && CanCreateNewFx(newFs))			
		{
			// The effect is taken from the pool and placed before the pair is added, so its first
			// position is the recomputed collision center rather than the event's center argument.
			newFs.FightingFx = GetPooledFightFx();

			newFs.UpdateFxPosition();

			UpdateSwarmFxTime(newFs);

			fightingSwarmList.Add(newFs);
		}
	}

	private void RemoveFightingSwarm(SwarmController swarm1, SwarmController swarm2)
	{
		FightingSwarms fs = null;
		foreach (FightingSwarms fsin in fightingSwarmList)
		{
			if (fsin.Equals(swarm1.GetSwarmId(), swarm2.GetSwarmId()))
			{
				fs = fsin;
				break;
			}
		}

		if (fs != null)
		{
			RemoveFightingSwarm(fs);
		}
	}

	private void RemoveFightingSwarm(FightingSwarms fightingSwarm)
	{
		if (fightingSwarm != null)
		{
			fightingSwarm.DisableFx();
			fightingSwarmList.Remove(fightingSwarm);
		}
	}


	private void Update()
	{
		if (fightingSwarmList.Count == 0)
			return;

		foreach (FightingSwarms fs in fightingSwarmList)
		{
			if (!fs.IsActive())
			{
				invalidFightingSwarms.Add(fs);
			}
			else
			{
				fs.UpdateFxPosition();
				UpdateSwarmFxTime(fs);
			}
		}

		foreach (FightingSwarms fs in invalidFightingSwarms)
		{
			fs.DisableFx();
			fightingSwarmList.Remove(fs);
		}
		invalidFightingSwarms.Clear();
	}
		

	private void InitFxPool()
	{
		if (fightFxPrefab == null)
		{
			DebugController.LogWarning("Unable to create FightFx-Pool, prefab is null!");
			return;
		}

		for (int i = 0; i < InitialFxPoolSize; i++)
		{
			GameObject fightFx = InstaintiateNewFightFx();
			// Pre-created objects start inactive, which is what marks them as free for
			// GetPooledFightFx.
			fightFx.SetActive(false);

			fightFxPool.Add(fightFx);
		}
	}

	private GameObject InstaintiateNewFightFx()
	{
		if (fightFxPrefab != null)
			return Instantiate(fightFxPrefab);
		return null;
	}

	private GameObject GetPooledFightFx()
	{
		for (int i = 0; i < fightFxPool.Count; i++)
		{
			// An inactive object counts as free; active ones are still in use or fading out.
			if (!fightFxPool[i].activeSelf)
			{
				GameObject res = fightFxPool[i];

				ParticleSystem[] pss = res.GetComponentsInChildren<ParticleSystem>();
				for (int j = 0; j < pss.Length; ++j)
				{
					pss[j].loop = true;
				}

				res.SetActive(true);
				return res;
			}
		}

		// When every pooled object is active, the pool grows by one new instance, which is
		// returned without the loop reset that reused objects get.
		GameObject createdGo = InstaintiateNewFightFx();
		if (createdGo != null)
			fightFxPool.Add(createdGo);
		
		return createdGo;
	}

	private bool CanCreateNewFx(FightingSwarms aFightingSwarm)
	{
		int swarm1Id = aFightingSwarm.Swarm1.GetSwarmId();
		int swarm2Id = aFightingSwarm.Swarm2.GetSwarmId();
		foreach (FightFxTime fxTime in fightFxTimes)
		{
			if (fxTime.Swarm1 == swarm1Id && fxTime.Swarm2 == swarm2Id)
			{
				// The cooldown applies only on an exact ordered-id match; a pair with no record
				// may always start an effect.
				return Time.time >= fxTime.LastSpawn + minTimeBetweenFx;
			}
		}

		return true;
	}

	private void UpdateSwarmFxTime(FightingSwarms aFightingSwarm)
	{
		int swarm1Id = aFightingSwarm.Swarm1.GetSwarmId();
		int swarm2Id = aFightingSwarm.Swarm2.GetSwarmId();
		foreach (FightFxTime fxTime in fightFxTimes)
		{
			if (fxTime.Swarm1 == swarm1Id && fxTime.Swarm2 == swarm2Id)
			{
				fxTime.LastSpawn = Time.time;
				return;
			}
		}

		fightFxTimes.Add(
			new FightFxTime { Swarm1 = swarm1Id, Swarm2 = swarm2Id, LastSpawn = Time.time });
	}

}
