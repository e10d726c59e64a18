/*
 * Reports this object's position to SwarmIndicatorController at the controller's update interval,
 * so an indicator of the chosen type follows it, and removes that indicator when disabled. The id
 * is taken once in Awake and kept for the object's lifetime.
 */
using UnityEngine;

namespace Valkyrie
{
    public class IndicatorPositionReporter : MonoBehaviour
    {
        public SwarmIndicatorController.IndicatorType IndiciatorType = SwarmIndicatorController.IndicatorType.RuneStone;

        private float nextPosSendTimer = 0;
        private int swarmId;

        private void Awake()
        {
            swarmId = SwarmIndicatorController.GetUniqueNonPlayerIdForIndicator();
        }
        // Update is called once per frame
        private void Update()
        {
            if (SwarmIndicatorController.Instance != null)
            {
                // The timer grows by frame time until it reaches UpdateInterval, and the sending
                // frame adds none, so an interval of 0.5 at 60 fps sends about every 31 frames.
                if (nextPosSendTimer < SwarmIndicatorController.Instance.UpdateInterval){
                    nextPosSendTimer += Time.deltaTime;
                }
                else {
                    nextPosSendTimer = 0;
                    SwarmIndicatorController.Instance.NewSwarmPositionReported(swarmId, IndiciatorType, transform.position, Balancing.Instance.MaxBoidAmount, false, 10);
                }
            }
        }
        void OnDisable()
        {
            if (SwarmIndicatorController.Instance != null)
            {
                SwarmIndicatorController.Instance.RemoveSwarmInidicator(swarmId);
            }
        }
    }
}
