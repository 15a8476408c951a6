/*
 * Declares a kill handler signature taking the killer Country first, then the dead one.
 */
using General.GameClasses;

namespace General.Utils
{
    public delegate void KillEventHandler(Country killer, Country dead);
}
