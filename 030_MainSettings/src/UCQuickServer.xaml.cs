/*
 * A user control that exposes IsChecked and MinilabName as dependency properties so XAML can bind
 * to them; the CLR properties only wrap GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace MainSettings
{
    /// <summary>
    /// Interaction logic for UCQuickServer.xaml
    /// </summary>
    public partial class UCQuickServer : UserControl
    {
        /// <summary>
        /// Defaults to false and binds two-way by default, so a binding on IsChecked writes changes
        /// back to its source without needing Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(UCQuickServer),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to null and uses the normal one-way binding default.
        /// </summary>
        public static readonly DependencyProperty MinilabNameProperty =
            DependencyProperty.Register("MinilabName", typeof(string), typeof(UCQuickServer),
                new PropertyMetadata(null));
        
        public UCQuickServer()
        {
            InitializeComponent();
        }

        public bool IsChecked
        {
            get { return(bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        public string MinilabName
        {
            get { return (string)GetValue(MinilabNameProperty); }
            set { SetValue(MinilabNameProperty, value); }
        }
    }
}
