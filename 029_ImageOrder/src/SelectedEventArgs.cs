/*
 * Event args and delegate for reporting an image's selected state.
 */
using System;

namespace ImageOrder
{
    public class SelectedEventArgs : EventArgs
    {
        public bool IsSelected { get; set; }
    }


    public delegate void ImageSelected(object sender, SelectedEventArgs eventArgs);
}
