using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using QuadaFen.Models;
using QuadaFen.Views;
using QuadaFen.Resources;
using QuadaFen.Util;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// This view model supports the page which allows a dealer
    /// to be picked from a searchable list.
    /// </summary>
    public class DealerPickerViewModel : BaseViewModel
    {
        // The master list of all dealers.
        readonly FullyObservableCollection<MultPickerItem> AllItems;


        // Dealers displayed to the user.
        public FullyObservableCollection<MultPickerItem> DisplayedItems { get; set; }

        // The criteria to use when searching.
        string searchCriteria;


        // Commands...
        public Command LoadItemsCommand { get; }
        public Command ToggleItemCommand { get; }
        public Command SelectAllCommand { get; }
        public Command SelectNoneCommand { get; }


        // Data to pass in and out.
        public EquipmentDetail Detail;


        public string SearchCriteria
        {
            get => searchCriteria;
            set
            {
                SetProperty(ref searchCriteria, value);
                // Only an empty value refilters here, so clearing the box shows every dealer
                // again; non-empty text is filtered only when OnSearchCriteriaChanged is called
                // directly.
                if (string.IsNullOrEmpty(value))
                {
                    OnSearchCriteriaChanged(value);
                }
            }
        }


        /// <summary>
        /// Search for items matching the specified criteria.
        /// </summary>
        /// <param name="criteria"></param>
        public void OnSearchCriteriaChanged(string criteria)
        {
            Logger.o.Info("DealerPickerViewModel.OnSearchCriteriaChanged");
            // Null and empty both mean no filter, so every dealer is made visible.
            if (criteria == null || criteria.Length == 0)
            {
                // Show all items.
                foreach (var item in AllItems)
                {
                    item.IsVisible = true;
                }
            }
            else
            {
                // Check each item to see if it applies to the criteria.
                foreach (var item in AllItems)
                {
                    // Matching is a case-insensitive substring test, so "ab" matches "Cabot Farm".
                    item.IsVisible = item.Text.ToLower().Contains(criteria.ToLower());
                }
            }

            // Update view.
            RefreshDisplayedList();
        }

        /// <summary>
        /// The dealer list is shared with the caller, so visibility and check flags set here show
        /// up in the caller's items too.
        /// </summary>
        public DealerPickerViewModel(EquipmentDetail equipmentDetail, FullyObservableCollection<MultPickerItem> dealerList)
        {
            Logger.o.Info("DealerPickerViewModel()");

            Detail = equipmentDetail;
            AllItems = dealerList;
            DisplayedItems = new FullyObservableCollection<MultPickerItem>();
            // A remembered search is restored without filtering, because the setter filters only
            // on empty text.
            SearchCriteria = Detail.DealerSearchCriteria ?? "";

            LoadItemsCommand = new Command(OnLoadItemsCommand);
            ToggleItemCommand = new Command<MultPickerItem>(OnToggleItemCommand);
            SelectAllCommand = new Command(OnSelectAllCommand);
            SelectNoneCommand = new Command(OnSelectNoneCommand);

            // Initialize the list.
            RefreshDisplayedList();
        }


        /// <summary>
        /// Called when the view first appears.
        /// </summary>
        /// <param name="obj"></param>
        private void OnLoadItemsCommand(object obj)
        {
            ExecuteLoadItemsCommand();
        }


        /// <summary>
        /// Execute when view is first loaded.
        /// </summary>
        void ExecuteLoadItemsCommand()
        {
            Logger.o.Info("DealerPickerViewModel.ExecuteLoadItemsCommand");

            // Show everything.
            foreach (var item in AllItems)
            {
                item.IsVisible = true;
            }

            // Clear search box
            SearchCriteria = string.Empty;

            IsBusy = false;
        }


        /// <summary>
        /// Toggle the state of the specified item and go back.
        /// </summary>
        /// <param name="item"></param>
        async void OnToggleItemCommand(MultPickerItem item)
        {
            // A checked item is unchecked, so tapping the selected dealer leaves no dealer
            // selected.
            if (item.IsChecked)
            {
                // Toggle selected.
                item.IsChecked = false;
            }
            else
            {
                // Do not allow more than one dealer yet, so uncheck all other items.
                foreach (var i in DisplayedItems.Where(a => a.IsChecked))
                {
                    i.IsChecked = false;
                }

                // Clear selections for those not visible
                foreach (var i in AllItems)
                {
                    i.IsChecked = false;
                }
                item.IsChecked = true;

            }
            // Navigation happens after either branch, so any tap closes the picker.
            await Shell.Current.GoToAsync("..");

        }


        /// <summary>
        /// Select all items in the list.
        /// </summary>
        void OnSelectAllCommand(object obj)
        {
            Logger.o.Info("DealerPickerViewModel.OnSelectAllCommand");
            foreach (var item in AllItems)
            {
                item.IsChecked = true;
            }

            RefreshDisplayedList();
        }


        /// <summary>
        /// Clear selections of all items in the list.
        /// </summary>
        void OnSelectNoneCommand(object obj)
        {
            Logger.o.Info("DealerPickerViewModel.OnSelectNoneCommand");

            foreach (var item in AllItems)
            {
                item.IsChecked = false;
            }

            RefreshDisplayedList();
        }


        /// <summary>
        /// Updates the visible item list based on which items were selected for display.
        /// </summary>
        void RefreshDisplayedList()
        {
            Logger.o.Info("DealerPickerViewModel.RefreshDisplayedList");

            // Add items to the list that are visible but not yet on screen.
            for (int i = 0; i < AllItems.Count(); i++)
            {
                var item = AllItems.ElementAt(i);
                if (item.IsVisible && !DisplayedItems.Contains(item))
                {
                    DisplayedItems.Add(item);
                }
            }

            // Remove the ones that are in the list and no longer visible.
            for (int i = 0; i < DisplayedItems.Count; i++)
            {
                var item = DisplayedItems.ElementAt(i);
                if (!item.IsVisible)
                {
                    DisplayedItems.Remove(item);
                    // Stepping the index back after a removal stops the next item, which shifts
                    // into this slot, from being skipped.
                    i--;
                }
            }
        }


        /// <summary>
        /// Put new list and selected values into the detail object.
        /// </summary>
        public void ReturnResults()
        {
            Logger.o.Info("DealerPickerViewModel.ReturnResults");

            // Only the filtered dealers are handed back, so dealers hidden by the search are left
            // out of the result.
            Detail.DealerList = DisplayedItems;
            Detail.DealerSearchCriteria = SearchCriteria ?? "";
        }
    }
}
