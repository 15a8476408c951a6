/*
 * Lists the countries as an enum, with Neutral at 0 and the rest numbered 1 to 20 in declared
 * order.
 */
using General.Utils;
using Microsoft.Xna.Framework.Audio;

namespace General.GameClasses
{
    public enum CountryEnum
    {
        Neutral = 0,
        /// <summary>
        /// Inserting or reordering members shifts every later number.
        /// </summary>
        Russia,
        Germany,
        USA,
        China,
        Spain,
        Iraq,
        Poland,
        France,
        Canada,
        Australia,
        Pakistan,
        Italy,
        England,
        Mexico,
        Turkey,
        Japan,
        Brazil,
        India,
        Argentina,
        Vietnam
    }

}
