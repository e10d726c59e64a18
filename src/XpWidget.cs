/*
 * Plays a short points pop-up animation when LeaderboardController reports a points change,
 * filtering out small gains and replacing any sequence already running. The animator stays
 * disabled between pop-ups and is switched on for one sequence at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class XpWidget : MonoBehaviour
{
	[SerializeField] private Animator animator;
	[SerializeField] private Text PointsText;

	private void OnEnable()
	{
		LeaderboardController.OnPlayerPointsChanged += HandleOnPlayerPointsChanged;
		animator.enabled = false;
	}

	private void OnDisable()
	{
		LeaderboardController.OnPlayerPointsChanged -= HandleOnPlayerPointsChanged;
	}

	private void HandleOnPlayerPointsChanged(LeaderboardController.PointIncreaseSource source, int points)
	{
		if (animator == null || PointsText == null)
		{
			return;
		}

	    // Ignores gains below 1, and enemy-kill gains below 40.
	    if (points < 1)
	    {
	        return;
	    }

	    if (points < 40 && source == LeaderboardController.PointIncreaseSource.EnemyKilled)
		{
			return;
		}
		// Turning the animator off and on, together with StopAllCoroutines, restarts it so the
		// newest event replaces any pop-up still playing.
		animator.enabled = false;
		animator.enabled = true;
		StopAllCoroutines();
		StartCoroutine(DoCollectAnimation(source, points));
	}

	private IEnumerator DoCollectAnimation(LeaderboardController.PointIncreaseSource source, int points)
	{
		while (!animator.isInitialized)
		{
			yield return new WaitForFixedUpdate();
		}
		PointsText.text = "+" + points.ToString("D");
		// Outside the idle state, the animator is sent to idle and given two seconds before the
		// source trigger is set.
		if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.Points_Panel_Idle_Anim"))
		{
			animator.SetTrigger("StartIdle");
			yield return new WaitForSeconds(2.0f);
		}

		switch (source)
		{
			case LeaderboardController.PointIncreaseSource.EnemyKilled:
				// Enemy kills show Balancing's PointsPerKill rather than the reported amount.
				PointsText.text = "+" + Balancing.Instance.PointsPerKill.ToString("D");
				animator.SetTrigger("StartEnemyKilled");
				break;

			case LeaderboardController.PointIncreaseSource.MeleeAttack:
				animator.SetTrigger("StartMeleeAttack");
				break;

			case LeaderboardController.PointIncreaseSource.Mercenary:
				// Mercenary gains below 40 set no trigger; sources without a case set none either.
				if (points >= 40)
				{
					animator.SetTrigger("StartMercenary");
				}
				break;

			case LeaderboardController.PointIncreaseSource.RangeAttack:
				animator.SetTrigger("StartRangeAttack");
				break;
		}

		yield return new WaitForSeconds(5.0f);
		// Five seconds after the trigger the animator is disabled again until the next qualifying
		// event.
		animator.enabled = false;
	}
}
