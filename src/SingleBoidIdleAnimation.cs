using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Adds an idle animation to boids in sitting or recruitment mode
/// </summary>
public class SingleBoidIdleAnimation : MonoBehaviour
{
    public SpriteRenderer BoidSpriteRenderer;
    [SerializeField]
    private Sprite[] idleSprites;
    [SerializeField]
    private Sprite[] idleTappingSprites;
    [SerializeField]
    private Sprite[] idlePunchSprites;
    [SerializeField]
    private Sprite[] idleMuscleSprites;
    [SerializeField]
    private Sprite[] idleGorillaSprites;
    [SerializeField]
    private Sprite[] idleHuHaaSprites;

    //for animation counters
    private int currentFrame, prevFrame;

    //holds (dependent of :isPlaying) the current sprite array
    private Sprite[] frames;
    private IEnumerator animateTask;

    //after each animation circle, an idle animation may start
    private bool isPlayingIdleAnimation, isAnimationCircleFinished;

    public void StartAnimate()
    {
        //stop any running animation
        StopAnimate();
        // currentFrame and prevFrame are not reset, so a restart continues from the old index, and
        // the check below wraps it back to 0 when it is past the end.
        isAnimationCircleFinished = false;
        //animation by default is idle animation
        frames = idleSprites;

        //animates the boid sprites in a coroutine
        animateTask = Animate();
        StartCoroutine(animateTask);
    }

    //you can stop the animation by calling this function
    public void StopAnimate()
    {
        if (animateTask != null)
            StopCoroutine(animateTask);
    }

    private IEnumerator Animate()
    {
        WaitForSeconds waitAWhile;
        //animation loop
        while (true)
        {
            // About 13 frames per second (1 / 0.0762).
            waitAWhile = new WaitForSeconds(0.0762f);            
            yield return waitAWhile;

            // Wraps before indexing, so an index left over from a longer array can never go out of
            // range.
            if (currentFrame > frames.Length - 1)
            {
                currentFrame = 0;
                //animation while idle animation is playing is finished with a single circle
                isAnimationCircleFinished = true;
            }

            // Skips the assignment when the frame is unchanged, which happens with a one-frame
            // array.
            if (currentFrame != prevFrame)
            {
                BoidSpriteRenderer.sprite = frames[currentFrame];                
                //cache to cease unnecessary function calls while the sprite isn't changing
                prevFrame = currentFrame;
            };

            //loops through all passed sprites in the array
            currentFrame++;



            //yay! a circle is completed!
            //if idle animation is playing and got finished, play the idle sprites array again, else, test if idle animation should be played
            if (isAnimationCircleFinished)
            {
                isAnimationCircleFinished = false;
                //last animation was one of the random sets               
                if (isPlayingIdleAnimation)
                {
                    isPlayingIdleAnimation = false;
                    frames = idleSprites;
                }
                else
                {
                    //wanna play an other animation? one in four chance
                    int isPlayIdleAnimation = UnityEngine.Random.Range(0, 4);
                    //yep (random value is zero)
                    if (isPlayIdleAnimation == 0)
                    {
                        isPlayingIdleAnimation = true;
                        //if yes: which one? tapping [0], punch [1], muscle pose [2], gorilla attack [3], muscle pose [4]
                        int idleAnimation = UnityEngine.Random.Range(0, 5);
                        //pick a random animation
                        switch (idleAnimation)
                        {
                            case 0:
                                frames = idleTappingSprites;
                                break;
                            case 1:
                                frames = idlePunchSprites;
                                break;
                            case 2:
                                frames = idleMuscleSprites;
                                break;
                            case 3:
                                frames = idleGorillaSprites;
                                break;
                            case 4:
                                frames = idleMuscleSprites;
                                break;
                        }
                    }
                }
            }
            waitAWhile = null;
        }
    }
}
