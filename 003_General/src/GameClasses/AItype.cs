using General.LangRes;
using System.Windows.Controls;
using Microsoft.Phone.Net.NetworkInformation;

namespace General.GameClasses
{
    public enum AItype { Warrior = 1, Scientist, Crazy};  
}
