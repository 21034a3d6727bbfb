using UnityEngine;

public class SwitchingDirectionCell : MonoBehaviour, ISwitchingDirection
{
    public CellType type;

    /// <summary>
    /// Sends the ball off in a new random direction.
    /// </summary>
    public void SwitchDirection(Ball ball)
    {
        ball.moveDirection = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
    }
}
