/*
 * Code-behind for a settings page; it only loads its XAML-defined layout.
 */
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
 
namespace audiotools {
    public partial class AppSettings : Microsoft.Phone.Controls.PhoneApplicationPage {
        public AppSettings() {
            InitializeComponent();
        }
    }
}
