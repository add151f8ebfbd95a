/*
 * Places the colour profile view data on a page. The MinilabName dependency property forwards each
 * new output name to the IccProfilesViewData resource, which loads that output's settings. The
 * browse button sets the profile file through the same view data.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MainSettings.IccProfiles
{
    /// <summary>
    /// The colour profile settings of one output (placed on the outputs page); MinilabName is the
    /// selected output.
    /// </summary>
    public partial class UCiccProfiles : UserControl
    {
        public static readonly DependencyProperty MinilabNameProperty = DependencyProperty.Register(
            "MinilabName", typeof(string), typeof(UCiccProfiles),
            new FrameworkPropertyMetadata(null, OnMinilabNameChanged));

        private readonly IccProfilesViewData _viewData;

        public UCiccProfiles()
        {
            InitializeComponent();
            // The resource exists only after InitializeComponent has loaded the XAML, so this
            // lookup must come after that call.
            _viewData = (IccProfilesViewData)Resources["IccProfilesViewData"];
        }

        public string MinilabName
        {
            get => (string)GetValue(MinilabNameProperty);
            set => SetValue(MinilabNameProperty, value);
        }

        private static void OnMinilabNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Each new MinilabName value, including null, goes to the view data, which loads the
            // output or clears its values.
            if (d is UCiccProfiles control)
                control._viewData.MinilabName = (string)e.NewValue;
        }

        private void ButtonProfile_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Colour profiles|*.icc;*.icm" };
            // A cancelled dialog leaves the path unchanged. A chosen file goes through ProfileUri,
            // which stores it only if the database write succeeds.
            if (dialog.ShowDialog() == true)
                _viewData.ProfileUri = dialog.FileName;
        }
    }
}
