/*
 * Shares a static pool of free color indexes among players; each index selects both an entry of
 * Colors and the name at the same position in ColorNames. ResetColorSlots refills the pool, ids
 * are handed out from its front, and freed ids return to its back.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerColors : MonoBehaviour
{
    public static List<int> FreeColorsSlots = new List<int>();
    /// <summary>
    /// Colors and ColorNames are parallel lists of ten entries each, so index 1 means both the
    /// orange tone and the name Orange.
    /// </summary>
    public static List<Color32> Colors = new List<Color32> { new Color32(90, 50, 5, 255),
                                                             new Color32(255, 121, 000, 255),
                                                             new Color32(124, 92, 255, 255),
                                                             new Color32(248, 190, 022, 255),

                                                             new Color32(170, 200, 240, 255),
                                                             new Color32(040, 120, 060, 255),
                                                             new Color32(054, 216, 198, 255),
                                                             new Color32(210, 030, 110, 255),

                                                             new Color32(152, 150, 164, 255),
                                                             new Color32(185, 058, 050, 255) };


    public static List<string> ColorNames = new List<string> { "Brown",
                                                               "Orange",
                                                               "Purple",
                                                               "Yellow",
                                                               "Blue",
                                                               "Green",
                                                               "Cyan",
                                                               "Pink",
                                                               "Gray",
                                                               "Red"};

    public static void ResetColorSlots()
    {
        FreeColorsSlots.Clear();
        for (int i = 0; i < Colors.Count; i++)
        {
            FreeColorsSlots.Add(i);
        }

		// The local player's chosen color is taken out of the pool; List.Remove does nothing if
		// that id is absent.
		FreeColorsSlots.Remove(OptionController.Instance.PlayerColorId);
    }

    /// <summary>
    /// Returns the first free color id and removes it.
    /// </summary>
    public static int GetColorSlotId()
    {
        // An empty pool yields 0, the index of the first color.
        if (FreeColorsSlots.Count == 0)
            return 0;

        // Ids leave from the front: after a reset with the local player on 0, the first call
        // returns 1 and the next returns 2.
        var colorSlotId = FreeColorsSlots[0];
        FreeColorsSlots.RemoveAt(0);
        
        return colorSlotId;
    }

    /// <summary>
    /// Adds the color id back to the freeColors array.
    /// </summary>
    /// <param name="colorId"></param>
    public static void FreeColorSlotId(int colorId)
    {
        // Returned ids are appended at the end without a duplicate check, so they are handed out
        // again only after the remaining ones.
        FreeColorsSlots.Add(colorId);
    }
}
