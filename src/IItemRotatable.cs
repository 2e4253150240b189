/// <summary>
/// A contract for turning an object by a given angle through RotateBy.
/// </summary>
public interface IItemRotatable
{
    void RotateBy(float angle);
}
