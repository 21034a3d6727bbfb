/// <summary>
/// Something a ball damages when it hits it.
/// </summary>
public interface IHitable
{
    void OnHit();
}
