/*
 * Wraps a DealerPickerViewModel built from the equipment detail and dealer list, binds the page to
 * it, passes search-button presses on to it, and has it return its results when the page leaves
 * the screen.
 */
using QuadaFen.Models;
using QuadaFen.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealerPickerPage : ContentPage
    {
        DealerPickerViewModel dealerPickerViewModel;

        public DealerPickerPage(EquipmentDetail equipmentDetail, FullyObservableCollection<MultPickerItem> dealerList)
        {
            InitializeComponent();

            dealerPickerViewModel = new DealerPickerViewModel(equipmentDetail, dealerList);
            BindingContext = dealerPickerViewModel;
        }

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, including when another page covers this one, not only
            // when it closes.
            dealerPickerViewModel.ReturnResults();
            base.OnDisappearing();
        }

        void SearchNameBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Searches with the view model's current SearchCriteria rather than reading the search
            // bar's text.
            dealerPickerViewModel.OnSearchCriteriaChanged(dealerPickerViewModel.SearchCriteria);
        }
    }
}
