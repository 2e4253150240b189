/// <summary>
/// A contract for something that can be picked, through one argument-less OnPick call.
/// </summary>
public interface IItemPickable
{
    void OnPick();
}
