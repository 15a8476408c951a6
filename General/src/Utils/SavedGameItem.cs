/*
 * List box entry that holds the save info of one saved game.
 */
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace General.Utils
{
    public class SavedGameItem : ListBoxItem
    {
        public General.SaveLoad.SaveInfo Info { get; set; }
    }
}
