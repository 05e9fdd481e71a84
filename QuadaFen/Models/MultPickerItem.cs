/*
 * One selectable entry in a multi-pick list, carrying an id, text, type tag and an arbitrary
 * referred object. Only IsChecked and IsVisible raise PropertyChanged. Id, Text, Type and
 * ReferredObject are set directly, so a view bound to them does not refresh if they change after
 * binding. EquipmentDetail reads IsChecked, Id and Text to pick its dealer.
 */
using QuadaFen.Models;

namespace QuadaFen.Models
{
    public class MultPickerItem: ObservableObject
    {
        private bool _isChecked;
        private bool _isVisible;
        private string id;
        private string text;
        private string type;
        private object referredObject;

        /// <summary>
        /// Setting the same value again raises no event, because SetProperty compares first.
        /// </summary>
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

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }
        public object ReferredObject
        {
            get
            {
                return this.referredObject;
            }
            set
            {
                this.referredObject = value;
            }
        }

        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

    }

}
