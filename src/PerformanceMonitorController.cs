/*
 * Whenever TimeController reports a running-state change, it restarts a coroutine that samples
 * frame rate and ping every Frequency seconds. A sample below the frame target or above the ping
 * limit counts as a violation. MaxViolations in a row raise OnPerformanceViolation and relax both
 * limits.
 */
using System.Collections;
using UnityEngine;

public class PerformanceMonitorController : MonoBehaviour
{
  public delegate void OnPerformanceViolationHandler();
  public static event OnPerformanceViolationHandler OnPerformanceViolation;

  public int FramesPerSec, CurrentPing;

  public float Frequency = 1f;
  public int TargetMinFramesPerSec = 30;
  public int TargetMaxPing = 250;
  public int MaxViolations = 10;

  private int violations;

  void OnEnable()
  {
    TimeController.OnTimeIsRunning += HandleOnTimeIsRunning;
  }

  void OnDisable()
  {
    TimeController.OnTimeIsRunning -= HandleOnTimeIsRunning;
    StopAllCoroutines();
  }

  private void HandleOnTimeIsRunning(bool isRunning)
  {
    // Any change, to running or to stopped, resets the count and restarts tracking.
    violations = 0;

    StopAllCoroutines();
    StartCoroutine(TrackPerformance());
  }

  private IEnumerator TrackPerformance()
  {
    for (;;)
    {
      int lastFrameCount = Time.frameCount;
      float lastTime = Time.realtimeSinceStartup;

      yield return new WaitForSeconds(Frequency);

      float timeSpan = Time.realtimeSinceStartup - lastTime;
      int frameCount = Time.frameCount - lastFrameCount;
      CurrentPing = PhotonNetwork.GetPing();
      // Frames are divided by real elapsed time, so 45 frames over 1.5 s gives 30. WaitForSeconds
      // uses scaled time, so timeSpan can differ from Frequency.
      FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);

      if (FramesPerSec < TargetMinFramesPerSec || CurrentPing > TargetMaxPing)
      {
        violations++;

        if (violations >= MaxViolations)
        {
          if (OnPerformanceViolation != null)
          {
            OnPerformanceViolation.Invoke();
          }

          // After the event fires, the count restarts and both limits loosen: 30 fps and 250 ms
          // become 25 and 300. Each further trigger therefore needs worse performance.
          violations = 0;

          TargetMinFramesPerSec -= 5;
          TargetMaxPing += 50;
        }
      }
      else
      {
        // A single good sample clears the count, so violations must come in a row.
        violations = 0;
      }
    }
  }
}
