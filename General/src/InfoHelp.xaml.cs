/*
 * Phone page whose constructor only loads its XAML-defined layout.
 */
using Microsoft.Phone.Controls;

namespace General
{
    public partial class InfoHelp : PhoneApplicationPage
    {
        public InfoHelp()
        {
            InitializeComponent();
        }
    }
}
