/*
 * Holds a titled, selectable item and raises PropertyChanged for Title and IsSelected on every
 * assignment, even when the value is unchanged.
 */
using System.ComponentModel;

namespace CylaTia.WPF.CustomControls
{
    public class Node : INotifyPropertyChanged
    {
        private string _title;
        private bool _isSelected;

        public string Title { get => _title; set { _title = value; NotifyPropertyChanged(nameof(Title)); } }
        public bool IsSelected { get => _isSelected; set { _isSelected = value; NotifyPropertyChanged(nameof(IsSelected)); } }
        public Node(string title)
        {
            Title = title;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Skips raising when nothing is subscribed, as during the constructor.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
