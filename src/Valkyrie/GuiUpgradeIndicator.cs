/*
 * Shows or hides two upgrade markers, one for an ongoing upgrade and one for a new upgrade,
 * switching each marker's object and its DOTween visual manager together. Every reference is
 * null-checked, so unset fields are simply skipped. Turning on the ongoing marker also clears the
 * new one, while turning on the new marker leaves the ongoing one as it is.
 */
using UnityEngine;
using DG.Tweening;

namespace Valkyrie
{
    public class GuiUpgradeIndicator : MonoBehaviour
    {

        [SerializeField]
        private GameObject upgradeNewImage;
        [SerializeField]
        private DOTweenVisualManager doTweenVisualManagerNew;

        [SerializeField]
        private GameObject upgradeOngoingImage;
        [SerializeField]
        private DOTweenVisualManager doTweenVisualManagerUpgrade;

        public void EnableOnUpgradeIndicator()
        {
            if (upgradeOngoingImage != null)
                upgradeOngoingImage.SetActive(true);
            if (doTweenVisualManagerUpgrade != null)
                doTweenVisualManagerUpgrade.enabled = true;

            // Clear the new-upgrade marker so both markers are not shown at once through this
            // call.
            DisableNewUpgradeInidcator();
        }

        public void DisableOnUpgradeIndicator()
        {
            if (upgradeOngoingImage != null)
                upgradeOngoingImage.SetActive(false);
            if (doTweenVisualManagerUpgrade != null)
                doTweenVisualManagerUpgrade.enabled = false;
        }

        public void EnableNewUpgradeIndicator()
        {
            if (upgradeNewImage != null)
                upgradeNewImage.SetActive(true);
            if (doTweenVisualManagerNew != null)
                doTweenVisualManagerNew.enabled = true;
        }

        public void DisableNewUpgradeInidcator()
        {
            if (upgradeNewImage != null)
                upgradeNewImage.SetActive(false);
            if (doTweenVisualManagerNew != null)
                doTweenVisualManagerNew.enabled = false;
        }
    }
}
