/*
 * Declares a join callback that receives its sender and an update callback that receives an
 * untyped state object.
 */
namespace General.ViewModels
{
    public delegate void GameJoinedEvent(object sender);
    public delegate void UpdateEvent(object state);
}
