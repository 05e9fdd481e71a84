/*
 * Holds the text a bind-request filter page searches by and a dealer value, and records the Shell
 * navigation depth when the page appears. An empty search string is stored as null, so empty and
 * unset criteria look the same to bindings.
 */
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class BindRequestFilterViewModel: BaseViewModel
    {
        int currentPageLevel;

        private string searchCriteria;
        public string SearchCriteria
        {
            get { return searchCriteria; }
            set
            {
                // Mapping "" to null means clearing an already-null field raises no change and
                // does not set IsModified.
                if (string.IsNullOrEmpty(value))
                    SetProperty(ref searchCriteria, null);
                else
                    SetProperty(ref searchCriteria, value);
            }
        }

        private string dealer;
        public string Dealer
        {
            get { return dealer; }
            set
            {
                SetProperty(ref dealer, value);
            }
        }

        public BindRequestFilterViewModel()
        {
            Logger.o.Info($"BindRequestFilterViewModel");
        }

        public void OnAppearing()
        {
            // Stores how many pages are on the Shell navigation stack at the moment this page
            // appears.
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }
    }
}
