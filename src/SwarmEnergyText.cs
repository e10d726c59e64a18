using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The energy label and bar above a swarm; the label turns to the no-energy colour when the army
/// runs dry.
/// </summary>
public class SwarmEnergyText : MonoBehaviour
{
    [SerializeField]
    private Text textEnergy;

    [SerializeField]
    private Image imageEnergyFill;

    [SerializeField]
    private Color colorNormal = Color.white;

    [SerializeField]
    private Color colorNoEnergy = Color.red;

    public void SetEnergy(int energy)
    {
        if (textEnergy != null)
        {
            textEnergy.text = energy.ToString();
        }
    }

    public void SetEnergyText(int energy, int energyMax)
    {
        SetEnergy(energy);
        if (imageEnergyFill != null)
        {
            imageEnergyFill.fillAmount = energyMax > 0 ? Mathf.Clamp01((float)energy / energyMax) : 0f;
        }
    }

    public void SetIsNoEnergyState(bool isInNoEnergyState)
    {
        if (textEnergy != null)
        {
            textEnergy.color = isInNoEnergyState ? colorNoEnergy : colorNormal;
        }
    }
}
