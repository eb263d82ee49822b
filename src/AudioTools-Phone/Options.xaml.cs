/*
 * Settings page that copies the stored audio options into its toggles and pickers when it is
 * constructed, and writes them back when the user navigates away. Toggles are read as integer
 * flags where 1 means on, except the noise gate, which is read as a bool. Both pickers store their
 * selected index as a string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace audiotools
{
    public partial class Options : PhoneApplicationPage
    {
        public Options()
        {
            InitializeComponent();
            // Any stored value other than 1 leaves the toggle unchecked.
            ToggleMedian.IsChecked = Settings.GetInt("median") == 1;
            ToggleNormalization.IsChecked = Settings.GetInt("normalization") == 1;
            PickerStretch.SelectedIndex = Settings.GetInt("stretching");
            ToggleSmooth.IsChecked = Settings.GetInt("fftsmoothing") == 1;
            PickerWeighting.SelectedIndex = Settings.GetInt("weighting");
            ToggleGate.IsChecked = Settings.GetBool("noisegate");
        }


        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // A null (indeterminate) toggle state is saved as false.
            Settings.Set("median", ToggleMedian.IsChecked ?? false);
            Settings.Set("normalization", ToggleNormalization.IsChecked ?? false);
            Settings.Set("fftsmoothing", ToggleSmooth.IsChecked ?? false);
            Settings.Set("stretching", PickerStretch.SelectedIndex.ToString());
            Settings.Set("weighting", PickerWeighting.SelectedIndex.ToString());
            Settings.Set("noisegate", ToggleGate.IsChecked ?? false);
            base.OnNavigatingFrom(e);
        }
    }
}
