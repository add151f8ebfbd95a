/*
 * Hosts the business-name list and turns its changes into the control's input_changed event. The
 * view model comes from the control's resources, so every property change it raises reaches
 * input_changed listeners, including edits on a single name. The delete menu item empties the
 * store, reports the outcome in a message box and raises input_changed itself.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MainSettings.BusinessNames
{
    public partial class UCBusinessNames : UserControl
    {
        public UCBusinessNames()
        {
            InitializeComponent();
            _businessNamesView = Resources["BusinessNamesView"] as BusinessNamesView;
            _businessNamesView.PropertyChanged += BusinessNamesView_PropertyChanged;
        }

        public delegate void FormatHandler(object sender, FormatHandlerArgs e);

        public event FormatHandler input_changed;

        private void BusinessNamesView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            input_changed?.Invoke(this, new FormatHandlerArgs());
        }

        private BusinessNamesView _businessNamesView;

        public class FormatHandlerArgs : EventArgs
        {
        }


        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var result = ((BusinessNamesView)Resources["BusinessNamesView"]).DeleteAll();
            if (result)
            {
                MessageBox.Show("All business names have been deleted. They will be resaved next time the orders are loaded.", "Delete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("There was an error encountered.", "Delete", MessageBoxButton.OK,MessageBoxImage.Warning);
            }
            // DeleteAll has already raised a property change that was passed on as input_changed,
            // so listeners receive this event a second time here.
            input_changed?.Invoke(this, new FormatHandlerArgs());
        }

        
    }
}
