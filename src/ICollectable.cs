/// <summary>
/// A bonus a ball picks up when it passes through it.
/// </summary>
public interface ICollectable
{
    void Collect();
}
