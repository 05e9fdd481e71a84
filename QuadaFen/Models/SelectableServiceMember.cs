/*
 * Wraps a ServiceMember with check and visibility flags for a pick list. Only the two flags raise
 * PropertyChanged; replacing ServiceMember does not.
 */
namespace QuadaFen.Models
{
    public class SelectableServiceMember : ObservableObject
    {
        private bool _isChecked;
        private bool _isVisible;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        public ServiceMember ServiceMember { get; set; }

    }
}
