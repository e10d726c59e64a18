/*
 * Sets a UI text label to the string that I2 Localization returns for the given key, when
 * InitCaption is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class Caption : MonoBehaviour
{
    [SerializeField]
    private Text textCaption;

    public void InitCaption(string titleKey)
    {
        textCaption.text = I2.Loc.ScriptLocalization.Get(titleKey);
    }
}
