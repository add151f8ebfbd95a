/*
 * Places the index print choice of one output on a page. The MinilabName dependency property hands
 * each new output name to the IndexPrintOutputViewData resource from the control's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MainSettings.IndexPrints
{
    /// <summary>
    /// The index print choice of one output (placed on the outputs page); MinilabName is the
    /// selected output.
    /// </summary>
    public partial class UCIndexPrint : UserControl
    {
        public static readonly DependencyProperty MinilabNameProperty = DependencyProperty.Register(
            "MinilabName", typeof(string), typeof(UCIndexPrint),
            new FrameworkPropertyMetadata(null, OnMinilabNameChanged));

        private readonly IndexPrintOutputViewData _viewData;

        public UCIndexPrint()
        {
            InitializeComponent();
            // This lookup needs the resources that InitializeComponent loads, so it runs after
            // that call.
            _viewData = (IndexPrintOutputViewData)Resources["IndexPrintOutputViewData"];
        }

        public string MinilabName
        {
            get => (string)GetValue(MinilabNameProperty);
            set => SetValue(MinilabNameProperty, value);
        }

        /// <summary>
        /// Static callback: it runs on every MinilabName change, finds the control that changed and
        /// passes the new name, or null, to that control's view data.
        /// </summary>
        private static void OnMinilabNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UCIndexPrint control)
                control._viewData.MinilabName = (string)e.NewValue;
        }
    }
}
