/*
 * List box entry that carries an order type and a numeric target alongside its display content.
 */
using System.Windows.Controls;
using General.Utils;
using PacketTypes.Packets.InGame;

namespace General.UI
{
    class OrderListItem : ListBoxItem
    {
        public OrdersType Order { get; set; }

        public int Target { get; set; }
    }
}
