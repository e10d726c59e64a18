using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Master client spawns networked power-ups at empty spawn points, one per Balancing interval.
/// </summary>
public class PowerUpController : MonoBehaviour
{
	public static PowerUpController Instance;


    [SerializeField]
    private string[] powerUps;

	[SerializeField]
	private GameObject[] powerUpSpawnPoints;

	private float lastSpawnTime;

	private bool initSpawnTime;

	private void OnEnable()
	{
		Instance = this;
		this.lastSpawnTime = Helpers.GetPhotonServerTime();
	}

	private void OnDisable()
	{
		Instance = null;
	}

	private void OnPowerUpCreated()
	{
		this.lastSpawnTime = Helpers.GetPhotonServerTime();
	}

	void Update()
	{
		// Only the master may spawn resources
		if( !PhotonNetwork.isMasterClient )
		{
			return;
		}

		#region Init
		// Re-reads server time the first time this client runs as master, so a client promoted
		// later does not spawn at once from a stale timestamp.
		if (!this.initSpawnTime)
		{
			this.lastSpawnTime = Helpers.GetPhotonServerTime();	
			this.initSpawnTime = true;
		}
		#endregion

		#region PowerUp spawn
		// Example: last spawn at 100 s with frequency 30 spawns at server time 130 or later.
		if( Helpers.GetPhotonServerTime() >= this.lastSpawnTime + Balancing.Instance.PowerUpSawnFrequence )
		{
			this.SpawnNewPowerUp();
		}
		#endregion
	}

	/// <summary>
	/// A spawn point counts as free when it has no children; spawned power-ups are parented under
	/// it in SetupNewPowerUp.
	/// </summary>
	private SpawnPoint GetFreeSpawnPoint()
	{
		if( this.powerUpSpawnPoints.Length == 0 )
		{
			DebugController.LogWarning( "Unable to spawn PowerUp, no SpawnPoints set!" );
			return null;
		}

		// Try a random SpawnPoint
		int spawnPointIndex = UnityEngine.Random.Range( 0, this.powerUpSpawnPoints.Length );
		// Holds indices not yet tried, so each point is checked at most once, in random order.
		List<int> checkedIndices = new List<int>();
		for( int i = 0; i < this.powerUpSpawnPoints.Length; i++ )
		{
			checkedIndices.Add( i );
		}

		GameObject spawnPoint;
		do
		{
			checkedIndices.Remove( spawnPointIndex );
			spawnPoint = this.powerUpSpawnPoints[spawnPointIndex];

			if( spawnPoint.transform.childCount == 0 )
			{
				return new SpawnPoint( spawnPoint, spawnPointIndex );
			}
			else
			{
				// Spawn Point is occupied, search a new one
				if( checkedIndices.Count == 0 )
				{
					// No free Spawn Point
					break;
				}

				int nextFreeIndex = UnityEngine.Random.Range( 0, checkedIndices.Count );
				spawnPointIndex = checkedIndices[nextFreeIndex];
			}
		}
		while( checkedIndices.Count > 0 );

		DebugController.LogWarning( "No Spawn point free!" );
		return null;
	}

    /// <summary>
    /// Gets the spawn point at index.
    /// </summary>
    /// <returns>The spawn point at index. null if Index is out of range</returns>
    /// <param name="index">Index.</param>
	private GameObject GetSpawnPointAtIndex( int index )
    {
        // Only the upper bound is checked; a negative index is not caught here.
        return (index <= this.powerUpSpawnPoints.Length - 1) ?
												this.powerUpSpawnPoints[index] :
												null;
	}

	[ContextMenu( "Spawn" )]
	private void SpawnNewPowerUp()
	{
		// Only the master may spawn resources
		if( !PhotonNetwork.isMasterClient )
		{
			return;
		}

        // First: Check for PowerUps
		if( this.powerUps.Length == 0 )
		{
			DebugController.LogWarning( "Unable to spawn PowerUp, no prefabs defined!" );
			return;
		}

        // Now spawn a random one if any free Spawn point is set
        int powerUpIndex = UnityEngine.Random.Range( 0, this.powerUps.Length );
        string powerUpToSpawnName = this.powerUps[powerUpIndex];
		SpawnPoint spawnpoint = GetFreeSpawnPoint();

		// No free spawn point: set new spawn time
		if (spawnpoint == null)
		{
			// Resetting the timer when all points are occupied delays the next try by a full
			// interval instead of retrying every frame.
			this.lastSpawnTime = Helpers.GetPhotonServerTime();
			return;
		}
		else
		{
			// Spawn point index is passed as instantiation data so every client can parent the
			// object via SetupNewPowerUp.
			PhotonNetwork.InstantiateSceneObject(powerUpToSpawnName,
													spawnpoint.GameObject.transform.position,
													Quaternion.identity,
													0,
													new object[] { spawnpoint.Index });
		}
	}

	public void SetupNewPowerUp( int spawnPointIndex, GameObject powerUpGameObject )
	{
		GameObject spawnPoint = GetSpawnPointAtIndex( spawnPointIndex );
        // Unknown index parents the power-up under this controller, so it never occupies a spawn
        // point.
        powerUpGameObject.transform.SetParent( (spawnPoint != null) ? spawnPoint.transform : this.transform );

		// Reset the spawn time, the next powerup is spawned after the spawn frequence
		this.lastSpawnTime = Helpers.GetPhotonServerTime();
	}
    
    #region SpawnPoint class
	private class SpawnPoint
	{
		public GameObject GameObject;
		public int Index;

		public SpawnPoint( GameObject spawnPointGameObject, int spawnPointIndex )
		{
			this.GameObject = spawnPointGameObject;
			this.Index = spawnPointIndex;
		}
	};
    #endregion
}
