/// <summary>
/// Something that changes the direction of a ball that hits it.
/// </summary>
public interface ISwitchingDirection
{
    void SwitchDirection(Ball ball);
}
