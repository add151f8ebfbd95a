/*
 * Asks the user, in a modal Yes/No box, whether to keep deleting a size that still has formats
 * assigned. No is the default answer.
 */
using System;
using System.Windows;

namespace OMInterfaces
{
    public static class MessageHelper
    {
        public static bool ConfirmFormatDelete(int count)
        {
            // Only a No result returns false, and any other result counts as consent. The count is
            // shown as it is given.
            if (MessageBox.Show(string.Format("There are {0} formats assigned to this size. They will need to be re-assigned.{1}Continue deleting?", count,Environment.NewLine), "Formats assigned", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return false;
            }
            return true;
        }
    }
}
