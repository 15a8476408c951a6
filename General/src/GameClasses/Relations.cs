/*
 * Ranks relations from Angry (1) to Happy (5); no member is 0, so default(relations) has no name.
 */
namespace General.GameClasses
{
    public enum relations
    {
        Angry = 1,
        Bad = 2,
        Normal = 3,
        Good = 4,
        Happy = 5
    }
}
