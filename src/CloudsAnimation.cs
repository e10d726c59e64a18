/*
 * Holds references to a left and a right cloud, each with a helper object, plus tween time, end
 * value, timer and easing settings. The shown behaviour is limited to Awake, which hides both
 * cloud objects at startup.
 */
using DG.Tweening;
using UnityEngine;

public class CloudsAnimation : MonoBehaviour
{
    public static CloudsAnimation Instance;

    [SerializeField]
    private GameObject cloudLeft;
    [SerializeField]
    private GameObject cloudLeftHelper;
    [SerializeField]
    private GameObject cloudRight;
    [SerializeField]
    private GameObject cloudRightHelper;
    [SerializeField]
    private float tweenTime = 2f;
    [SerializeField]
    private float endValue = 1000f;
    [SerializeField]
    private int startAnimationOnTimerValue = 1;
    [SerializeField]
    private Ease inEase = Ease.Linear;
    [SerializeField]
    private Ease outEase = Ease.Linear;

    private bool hideClouds;
    private Vector3 cloudLeftStartPos;
    private Vector3 cloudRightStartPos;
    private bool leftSet;
    private bool rightSet;

    void Awake()
    {
        // Each cloud is checked separately, so either one may be left unassigned in the Inspector
        // without an error.
        if (cloudLeft != null)
        {
            cloudLeft.SetActive(false);
        }
        if (cloudRight != null)
        {
            cloudRight.SetActive(false);
        }
    }
}
