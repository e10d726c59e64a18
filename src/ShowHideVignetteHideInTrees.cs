/*
 * Fades in a vignette when the local player's whole army is hidden in trees and fades it out when
 * the army leaves cover, reacting to swarm show/hide events. isVignetteActive records the wanted
 * state, so each change of state starts one tween. Showing the in-game UI stops any fade and hides
 * the vignette at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowHideVignetteHideInTrees : MonoBehaviour {

    [SerializeField]
    private Image vignetteImage;

    private bool isVignetteActive;
    private Color tempColor;

    [SerializeField]
    private float maxAlpha = 0.75f;
    [SerializeField]
    private float fadeTime = 0.75f;

    private void OnEnable()
    {
        SwarmController.OnShowHideSwarm += HandleOnShowHideSwarm;
        GUIController.OnShowInGameUI += HandleOnShowInGameUI;
    }

    private void OnDisable()
    {
        SwarmController.OnShowHideSwarm -= HandleOnShowHideSwarm;
        GUIController.OnShowInGameUI -= HandleOnShowInGameUI;
    }

    private void HandleOnShowHideSwarm(SwarmController swarm, bool isHidden)
    {
        // Only the local player's own swarm counts, and the whole parent group must be hidden, not
        // just this swarm.
        if (swarm.IsPlayerSwarm() && swarm.IsMine() && !isVignetteActive && swarm.ParentGroup.IsWholeArmyHiddenInTrees())
        {
            isVignetteActive = true;
            vignetteImage.enabled = true;
            // Stopping the tweens on this GameObject first keeps a fade-in and a fade-out from
            // running together.
            iTween.Stop(gameObject);
            iTween.ValueTo(gameObject, iTween.Hash(
                "name", "fadeIn",
                "from", vignetteImage.color.a,
                "to", 1,
                "easetype", iTween.EaseType.easeInOutQuint,
                "time", fadeTime,
                "onupdatetarget", gameObject,
                "onupdate", "FadeAlphaIn"
                ));
        }

        if (swarm.IsPlayerSwarm() && swarm.IsMine() && isVignetteActive && !swarm.ParentGroup.IsWholeArmyHiddenInTrees())
        {
            isVignetteActive = false;
            iTween.Stop(gameObject);
            iTween.ValueTo(gameObject, iTween.Hash(
                "name", "fadeIn",
                "from", vignetteImage.color.a,
                "to", 0,
                "easetype", iTween.EaseType.easeInOutSine,
                "time", fadeTime,
                "onupdatetarget", gameObject,
                "onupdate", "FadeAlphaIn"
                ));
        }
    }

    private void HandleOnShowInGameUI()
    {
        iTween.Stop(gameObject);
        isVignetteActive = false;
        vignetteImage.enabled = false;
    }

    private void FadeAlphaIn(float alpha)
    {
        tempColor = vignetteImage.color;
        // The tween value 0..1 maps to alpha 0..maxAlpha: a value of 0.5 with the default 0.75
        // gives 0.375.
        tempColor.a = Mathf.Lerp(0, maxAlpha, alpha);
        vignetteImage.color = tempColor;

        // The Image is disabled only at the end of a fade-out; a fade-in that passes through zero
        // keeps it on.
        if (alpha <= 0 && !isVignetteActive)
        {
           vignetteImage.enabled = false;
        }
    }
}
