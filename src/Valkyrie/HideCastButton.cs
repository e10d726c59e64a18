/*
 * Shows the cast UI only while the main UI is on the battle screen, following MainUIController's
 * screen-change event while enabled; nothing is set until the first change arrives.
 */
using UnityEngine;

namespace Valkyrie
{
    public class HideCastButton : MonoBehaviour
    {
        [SerializeField]
        GameObject castUI;

        void OnEnable()
        {
            MainUIController.OnGameScreenChanged += HandleOnGameScreenChanged;
        }
        void OnDisable()
        {
            MainUIController.OnGameScreenChanged -= HandleOnGameScreenChanged;
        }

        private void HandleOnGameScreenChanged(GameScreen gameScreen)
        {
            if (gameScreen == GameScreen.Battle)
            {
                castUI.SetActive(true);
            }
            else
            {
                castUI.SetActive(false);
            }
        }
    }
}
