/*
 * Exposes the categories, and the texts filed under the selected category, for binding; both are
 * read from the store on every get. Each method that changes the store raises CategoriesText so
 * bound lists read it again. Adding or deleting a text also sets the shared CategoriesChanged flag
 * in OutputData.AppSettings.
 */
using System.ComponentModel;
using OMInterfaces;
using OMSqlite2020a;

namespace MainSettings.ViewData
{
    public class CategoriesView : INotifyPropertyChanged

    {
        readonly ICategories categoriesData = new CategoriesData();
        
        private string _selectedCategory;

        public string[] Categories
        {
            get { return categoriesData.Categories(); }
        }

        public string SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                // Choosing a category also raises CategoriesText, so the text list reloads for
                // that category.
                if (_selectedCategory != value)
                {
                    _selectedCategory = value;
                    Notify("SelectedCategory");
                    Notify("CategoriesText");
                }
            }
        }

        /// <summary>
        /// Only CategoriesText is raised, so a bound category list is not told to read Categories
        /// again. It is raised whether or not the delete succeeded.
        /// </summary>
        public bool DeleteAll()
        {
            bool deleted = categoriesData.DeleteCategorys();
            Notify("CategoriesText");
            return deleted;
        }

        /// <summary>
        /// The texts of the selected category, read from the database on every get.
        /// </summary>
        public string[] CategoriesText
        {
            get { return categoriesData.CategoriesText(_selectedCategory); }
        }

        public string SelectedCategoriesText
        {
            get;
            set;
        }

        /// <summary>
        /// Texts go into the currently selected category. On failure nothing is raised and the
        /// shared flag stays as it was.
        /// </summary>
        public bool AddCategoriesText(string text)
        {
            if (categoriesData.AddCategory(_selectedCategory, text))
            {
                Notify("CategoriesText");
                OutputData.AppSettings.CategoriesChanged = true;
                return true;
            }
            return false;
        }


        public bool DeleteCategoriesText(string text)
        {
            if (categoriesData.DeleteCategory(_selectedCategory, text))
            {
                Notify("CategoriesText");
                OutputData.AppSettings.CategoriesChanged = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restores the standard categories, and raises SelectedCategory and CategoriesText only on
        /// success.
        /// </summary>
        public bool Reset()
        {
            bool reset = categoriesData.AddStandardCategories();
            if (reset)
            {
                Notify("SelectedCategory");
                Notify("CategoriesText");
            }

            return reset;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
