/*
 * Turns presses and drags that begin on the swipe zone into swipe events, and raises an escape
 * event from the Escape key. The State field gates swipes: GameManager locks it during shots and
 * pauses, and the pause event handled here unlocks it only when no player is shooting.
 */
using System;
using UnityEngine;

public class InputController : MonoBehaviour
{
    public Transform SwipeZone;
    public float MinSwipeDistance;
    Vector2 SwipeStartPosition;
    Vector2 SwipeCurrentPosition;
    Vector2 SwipeDirection;
    float SwipeDistance;
    bool SwipeStarted;
    public enum InputState
    {
        Locked,
        Unlocked
    }
    public InputState State;

    /// <summary>
    /// These no-op default handlers let the events be raised without a null check.
    /// </summary>
    public static event Action<Vector2, float> OnSwipe = (a, b) => { };
    public static event Action<Vector2> OnSwipeStarted = (a) => { };
    public static event Action<Vector2, float> OnSwipeEnded = (a, b) => { };
    public static event Action OnEscapePressed;

    #region Start
    void Start()
    {
        GameManager.OnPause += GameManager_OnPause;
    }
    #endregion Start

    private void OnDestroy()
    {
        GameManager.OnPause -= GameManager_OnPause;
    }

    /// <summary>
    /// Resuming unlocks input only when the found Player is not shooting, so a shot in flight keeps
    /// it locked until its turn ends.
    /// </summary>
    private void GameManager_OnPause(bool isPaused)
    {
        var player = FindObjectOfType<Player>();
        if (isPaused)
        {
            State = InputState.Locked;
        }
        else if (!isPaused && !player.isShooting) {
            State = InputState.Unlocked;
        }
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            OnEscapePressed();
        }
        // Escape is checked before the lock, so pausing still works during a shot.
        if (State == InputState.Locked) return;

        if (Input.GetMouseButtonDown(0))
        {
            Vector2 tempSwipeStartPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(tempSwipeStartPosition, Vector2.zero);
            // A press counts only when it starts on the collider named like SwipeZone; a press
            // elsewhere drops the start point that a tap left behind.
            if (hit.collider != null && hit.collider.name == SwipeZone.name)
            {
                SwipeStartPosition = tempSwipeStartPosition;
            }
            else
            {
                SwipeStartPosition = Vector2.zero;
            }
        }
        // Vector2.zero marks that no press is active.
        if (Input.GetMouseButton(0) && SwipeStartPosition != Vector2.zero)
        {

            SwipeCurrentPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            SwipeDistance = Vector2.Distance(SwipeStartPosition, SwipeCurrentPosition);

            // The reported distance is what lies beyond the threshold, e.g. minimum 0.5 and a 2.0
            // drag give 1.5; the direction points from the current point back to the start,
            // opposite the drag.
            if (SwipeDistance >= MinSwipeDistance)
            {
                SwipeStarted = true;
                SwipeDirection = SwipeStartPosition - SwipeCurrentPosition;
                OnSwipeStarted(SwipeStartPosition);
                OnSwipe(SwipeDirection, SwipeDistance - MinSwipeDistance);
            }
            else
            {
                SwipeStarted = false;
                OnSwipe(Vector2.zero, 0);
                OnSwipeEnded(Vector2.zero, 0);
            }

        }
        // A release ends the swipe only if it passed the threshold; a shorter drag was already
        // ended frame by frame.
        if (Input.GetMouseButtonUp(0) && SwipeStarted)
        {
            SwipeStarted = false;
            SwipeStartPosition = Vector2.zero;
            OnSwipeEnded(SwipeDirection, SwipeDistance - MinSwipeDistance);
        }
    }
}
