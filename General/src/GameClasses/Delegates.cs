/*
 * Delegate signatures for turn events, hiring, firing and integer getters.
 */
namespace General.GameClasses
{
    public delegate void NextTurnEventHandler(Country player);
    public delegate void Hire(int count);
    public delegate void Fire(int count);
    public delegate int Getter();
}
