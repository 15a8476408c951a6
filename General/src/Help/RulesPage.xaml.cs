/*
 * Code-behind for a phone page; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace General.Help
{
    public partial class RulesPage : PhoneApplicationPage
    {
        // Конструктор
        public RulesPage()
        {
            InitializeComponent();
        }
    }
}
