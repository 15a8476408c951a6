/*
 * Defines three AI personality kinds, numbered from 1 rather than 0.
 */
using General.LangRes;
using System.Windows.Controls;
using General.UI;
using Microsoft.Phone.Net.NetworkInformation;

namespace General.GameClasses
{
    public enum AItype { Warrior = 1, Scientist, Crazy};  
}
