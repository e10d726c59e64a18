/*
 * Drives the UI of a capturable object: a fill image for capture progress, a state icon, a tinted
 * background and a countdown text. ConquerObject passes it progress, the time left and each state
 * change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;

public class UIConquerObject : MonoBehaviour
{
    [SerializeField]
    private Image ImageConquerBg;
    [SerializeField]
    private Image ImageConquerProgress;
    [SerializeField]
    private Image ImageConguerState;
    [SerializeField]
    private Text TextCoolDownTimer;

    private StringBuilder stringBuilder = new StringBuilder();

    void Awake()
    {
        // The progress fill gets a fixed color and the state icon is shown from the start.
        ImageConquerProgress.color = new Color32(99, 255, 0, 255);
        ImageConguerState.enabled = true;
    }
    public void SetConquerProgress(float progress)
    {
        if (ImageConquerProgress != null)
        {
            ImageConquerProgress.fillAmount = progress;
        }
    }

    public void SetTime(float time)
    {
        // Clears and reuses one builder instead of creating a new one on each call.
        stringBuilder.Length = 0;

        // Above one second the value is cut to whole seconds, so 12.7 shows 12; at one second or
        // less it is rounded to one decimal, so 0.46 shows 0.5.
        if (time > 1f)
        {
            stringBuilder.Append((int)time);
        }
        else
        {
            stringBuilder.Append(Math.Round(time, 1));
        }
        TextCoolDownTimer.text = stringBuilder.ToString();
    }

    /// <summary>
    /// Open clears progress and timer and makes the background opaque. Conquering only shows the
    /// icon. CoolDown hides the icon and sets the background alpha to 128 of 255. Other values
    /// change nothing.
    /// </summary>
    public void SetGraphicsByState(ConquerState state)
    {
        switch (state)
        {
            case ConquerState.Open:
                {
                    SetConquerProgress(0f);
                    TextCoolDownTimer.text = String.Empty;
                    ImageConguerState.enabled = true;
                    ImageConquerBg.color = new Color32(255, 255, 255, 255);
                }
                break;
            case ConquerState.Conquering:
                {
                    ImageConguerState.enabled = true;
                }
                break;
            case ConquerState.CoolDown:
                {
                    SetConquerProgress(0f);
                    ImageConquerBg.color = new Color32(255, 255, 255, 128);
                    ImageConguerState.enabled = false;
                }
                break;
            default:
                {
                }
                break;
        }
    }
}
