// Stand-in for the FingerGestures plug-in (global namespace): Tap, LongPress and Pinch recognizers that read
// the engine's Input every frame (touches, or mouse button 0 when there are no touches) and raise OnGesture.
// A press released within MaxDuration without moving more than MoveTolerance pixels is a tap; a press held
// Duration seconds without moving is a long press (raised once); two pointers whose distance changes by
// MinDistance pixels start a pinch (Started, then InProgress while the gap changes, Ended on release).
using System;
using UnityEngine;

public enum GestureRecognitionState
{
    Ready, Started, InProgress, Failed, Ended, Recognized = Ended, FailAndRetry
}

public abstract class Gesture
{
    public Vector2 StartPosition;
    public Vector2 Position;
    public float StartTime;
    public GestureRecognitionState State;
    public GestureRecognizer Recognizer;
}

public class TapGesture : Gesture
{
}

public class LongPressGesture : Gesture
{
}

public class PinchGesture : Gesture
{
    // Change of the distance between the two fingers since the last event (pixels).
    public float Delta;
    // Current distance between the two fingers (pixels).
    public float Gap;
}

public delegate void GestureEventHandler<T>(T gesture) where T : Gesture;

public abstract class GestureRecognizer : MonoBehaviour
{
    public float MoveTolerance = 20f;

    // Positions of the pressed pointers this frame; returns how many are pressed.
    protected static int ReadPointers(out Vector2 first, out Vector2 second)
    {
        first = new Vector2(0f, 0f);
        second = first;
        int count = 0;
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                continue;
            }
            if (count == 0)
            {
                first = touch.position;
            }
            else if (count == 1)
            {
                second = touch.position;
            }
            count++;
        }
        if (Input.touchCount == 0 && Input.GetMouseButton(0))
        {
            Vector3 mouse = Input.mousePosition;
            first = new Vector2(mouse.x, mouse.y);
            count = 1;
        }
        return count;
    }

    protected static float Distance(Vector2 a, Vector2 b)
    {
        return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }
}

public abstract class GestureRecognizerTS<T> : GestureRecognizer where T : Gesture, new()
{
    public event GestureEventHandler<T> OnGesture;

    protected readonly T gesture = new T();

    protected void Raise(GestureRecognitionState state)
    {
        gesture.State = state;
        gesture.Recognizer = this;
        if (OnGesture != null)
        {
            OnGesture(gesture);
        }
    }
}

// Shared single-finger tracking for tap and long press.
public abstract class SingleFingerRecognizer<T> : GestureRecognizerTS<T> where T : Gesture, new()
{
    protected bool pressed;
    protected bool moved;

    // Protected (not private) so the engine's by-name dispatch finds it from the derived recognizers.
    protected void Update()
    {
        Vector2 position;
        Vector2 unused;
        int count = ReadPointers(out position, out unused);
        if (count == 1 && !pressed)
        {
            pressed = true;
            moved = false;
            gesture.StartPosition = position;
            gesture.Position = position;
            gesture.StartTime = Time.time;
            OnPress();
        }
        else if (count == 1)
        {
            gesture.Position = position;
            moved |= Distance(position, gesture.StartPosition) > MoveTolerance;
            OnHold();
        }
        else if (pressed)
        {
            pressed = false;
            OnRelease(count == 0 && !moved);
        }
    }

    protected virtual void OnPress()
    {
    }

    protected virtual void OnHold()
    {
    }

    protected virtual void OnRelease(bool clean)
    {
    }
}

public class TapRecognizer : SingleFingerRecognizer<TapGesture>
{
    // Longest press that still counts as a tap, in seconds (0: no limit).
    public float MaxDuration = 0.5f;

    protected override void OnRelease(bool clean)
    {
        if (clean && (MaxDuration <= 0f || Time.time - gesture.StartTime <= MaxDuration))
        {
            Raise(GestureRecognitionState.Recognized);
        }
    }
}

public class LongPressRecognizer : SingleFingerRecognizer<LongPressGesture>
{
    // How long the finger must stay down, in seconds.
    public float Duration = 1f;

    private bool raised;

    protected override void OnPress()
    {
        raised = false;
    }

    protected override void OnHold()
    {
        if (!raised && !moved && Time.time - gesture.StartTime >= Duration)
        {
            raised = true;
            Raise(GestureRecognitionState.Recognized);
        }
    }
}

public class PinchRecognizer : GestureRecognizerTS<PinchGesture>
{
    // Change of finger distance (pixels) needed before the pinch starts.
    public float MinDistance = 5f;

    private bool tracking;
    private bool active;
    private float startGap;

    private void Update()
    {
        Vector2 first;
        Vector2 second;
        if (ReadPointers(out first, out second) != 2)
        {
            tracking = false;
            if (active)
            {
                active = false;
                gesture.Delta = 0f;
                Raise(GestureRecognitionState.Ended);
            }
            return;
        }
        float gap = Distance(first, second);
        gesture.Position = new Vector2((first.x + second.x) / 2f, (first.y + second.y) / 2f);
        if (!tracking)
        {
            tracking = true;
            startGap = gap;
            gesture.StartPosition = gesture.Position;
            gesture.StartTime = Time.time;
            gesture.Gap = gap;
            return;
        }
        gesture.Delta = gap - gesture.Gap;
        gesture.Gap = gap;
        if (!active && Math.Abs(gap - startGap) >= MinDistance)
        {
            active = true;
            gesture.Delta = gap - startGap;
            Raise(GestureRecognitionState.Started);
        }
        else if (active && gesture.Delta != 0f)
        {
            Raise(GestureRecognitionState.InProgress);
        }
    }
}
