using System.Windows.Controls;

namespace GarreNex
{
    /// <summary>
    /// Interaction logic for Footer.xaml
    /// </summary>
    public partial class Footer : UserControl
    {
        public Footer()
        {
            // Set before InitializeComponent so bindings resolve against FooterVM from the start.
            DataContext = SubMenuViewModelContext.FooterVM;
            InitializeComponent();
        }
    }
}
