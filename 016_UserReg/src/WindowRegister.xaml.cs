/*
 * A WPF dialog for entering, or in read-only mode viewing, a registered name and key. The
 * constructor sets which controls show and whether the fields can be edited. The button handlers
 * then set DialogResult and close the window. The caller reads Username, Key, Deactivate and
 * IsReset afterwards. Register checks the pair with User.VerifyUser and puts back the stored
 * values when the check fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RUser;

namespace UserReg
{
    public partial class WindowRegister : Window
    {
        /// <summary>
        /// Becomes true only when deactivation is confirmed, since both deactivating and
        /// registering close with DialogResult true.
        /// </summary>
        public bool Deactivate = false;

        public string Username { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Activate shows only for a non-empty key, so a key of "" with showActivate true still
        /// hides it.
        /// </summary>
        public WindowRegister(string username, string key, bool allowsave, bool showActivate, bool showReset)
        {
            InitializeComponent();
            if (key != null && showActivate && key.Length > 0)
            {
                buttonActivate.Content = "Activate";
                buttonActivate.Visibility = Visibility.Visible;
            }
            else
            {
                buttonActivate.Visibility = Visibility.Hidden;
            }

            CheckBoxReset.IsChecked = false;
            if (showReset)
            {
                CheckBoxReset.Visibility = Visibility.Visible;
            }
            else
            {
                CheckBoxReset.Visibility = Visibility.Hidden;
            }

            Username = username;
            Key = key;

            // Read-only mode turns the register button into a deactivate button.
            if (!allowsave)
            {
                textBlockMessage.Text = "Registration settings:";
                this.textBoxKey.IsReadOnly = true;
                this.textBoxUser.IsReadOnly = true;
                buttonRegister.Content = "Deactivate";
                buttonRegister.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// CheckBox.IsChecked is bool?, hence the nullable result; the constructor starts it at
        /// false.
        /// </summary>
        public bool? IsReset
        {
            get { return CheckBoxReset.IsChecked; }
        }

        private void buttonRegister_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the dialog open with nothing changed.
            if (buttonRegister.Content == (object)"Deactivate")
            {
                MessageBoxResult result = MessageBox.Show("Are you sure you wish to deactivate this software?", "Deactivate", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result == MessageBoxResult.Yes)
                {
                    Deactivate = true;
                    this.DialogResult = true;
                    Close();
                }
                return;
            }
            // Checks the untrimmed text, so a key of "  " passes here and reaches VerifyUser as ""
            // after Trim.
            if (this.textBoxUser.Text == "" || this.textBoxKey.Text == "")
            {
                MessageBox.Show("Registered name and Key are required.", "Registration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            string key = this.textBoxKey.Text.Trim();
            bool valid = User.VerifyUser(textBoxUser.Text, key);
            if (valid)
            {
                // The key is stored trimmed but the user name is not.
                this.Username = textBoxUser.Text;
                this.Key = key;
                // OK closes with true and Cancel with false; the verified values stay in the
                // properties either way.
                MessageBoxResult result = MessageBox.Show("The software license user name and key are valid. Web activation is required, click OK to proceed.", "Registration", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                if (result == MessageBoxResult.OK)
                {
                    this.DialogResult = true;
                }
                else
                {
                    this.DialogResult = false;
                }
                Close();
                return;
            }
            // Puts back the last accepted values, discarding the rejected input.
            this.textBoxUser.Text = this.Username;
            this.textBoxKey.Text = this.Key;
            MessageBox.Show("Invalid", "Registration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// The text boxes are filled here from the properties, not in the constructor.
        /// </summary>
        private void textBoxKey_Loaded(object sender, RoutedEventArgs e)
        {
            this.textBoxUser.Text = this.Username;
            this.textBoxKey.Text = this.Key;
        }

        /// <summary>
        /// Closes with true without verifying, leaving Key as the constructor received it.
        /// </summary>
        private void buttonActivate_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
