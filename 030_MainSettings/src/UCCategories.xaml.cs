/*
 * Connects the buttons on the categories page to the CategoriesView resource, which holds the
 * categories and their texts. Adding a text needs a selected category and some non-blank text.
 * Deleting everything or resetting to the standard categories first asks for a Yes.
 */
using System.Windows;
using System.Windows.Controls;
using MainSettings.ViewData;

namespace MainSettings
{
    /// <summary>
    /// The categories page: the categories and, for the selected one, its texts.
    /// </summary>
    public partial class UCCategories : UserControl
    {
        private readonly CategoriesView _categoriesView;

        public UCCategories()
        {
            InitializeComponent();
            _categoriesView = (CategoriesView)Resources["CategoriesView"];
        }

        private void ButtonAddText_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selected category or with text that is only spaces.
            if (string.IsNullOrWhiteSpace(_categoriesView.SelectedCategory) || string.IsNullOrWhiteSpace(textBoxText.Text))
                return;
            // The trimmed text is added. The box is cleared only on success so the text stays
            // there for another try, and the warning shows the text as typed.
            if (_categoriesView.AddCategoriesText(textBoxText.Text.Trim()))
                textBoxText.Clear();
            else
                MessageBox.Show("Could not add " + textBoxText.Text, "Categories", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void ButtonDeleteText_OnClick(object sender, RoutedEventArgs e)
        {
            // Only a selected string item is deleted; with no selection the click does nothing.
            if (listBoxTexts.SelectedItem is string text)
                _categoriesView.DeleteCategoriesText(text);
        }

        private void ButtonDeleteAll_OnClick(object sender, RoutedEventArgs e)
        {
            // No is the default button, so pressing Enter does not delete.
            if (MessageBox.Show("Delete all the categories?", "Categories", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                _categoriesView.DeleteAll();
        }

        private void ButtonReset_OnClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Replace all the categories with the standard ones?", "Categories", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                _categoriesView.Reset();
        }
    }
}
