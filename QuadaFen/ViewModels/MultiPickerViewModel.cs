/*
 * Backs a multi-select picker with two jobs: it filters a caller-supplied item list by search text
 * into DisplayedItems, and it runs three commands that load province, city or county lists from
 * the equipment data store, show them in popup pickers and publish the checked ids and names.
 * Filtering works only through each item's IsVisible flag, which OnSearchCriteriaChanged sets and
 * RefreshDisplayedList turns into adds and removals on DisplayedItems. The three select commands
 * share one tap timestamp. Each ends by sending "SetLocationCode" and "SetValue" messages, and
 * this instance's own "SetValue" subscription copies the name back into LocationName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using QuadaFen.Models;
using QuadaFen.Views;
using QuadaFen.Services;
using QuadaFen.Resources;
using QuadaFen.Util;
using Rg.Plugins.Popup.Services;

namespace QuadaFen.ViewModels
{
    class MultiPickerViewModel : BaseViewModel
    {
        /// <summary>
        /// Stores the collection passed to the constructor, and every command here changes its
        /// items in place.
        /// </summary>
        readonly FullyObservableCollection<MultPickerItem> AllItems = null;
        /// <summary>
        /// One timestamp shared by all three select commands, so a tap on any of them within
        /// Consts.Config.ClickIntervalMs of an accepted tap on another is dropped as well. It is
        /// null until the first accepted tap, which always passes the gate.
        /// </summary>
        DateTime? lastTapTime = null;

        private readonly EquipmentDataStore equipmentDataStore;

        private string locationCode;

        private string locationName;
        private string searchCriteria;

        /// <summary>
        /// Holds the items of AllItems whose IsVisible is true; only RefreshDisplayedList changes
        /// it, so its order can drift from AllItems.
        /// </summary>
        public FullyObservableCollection<MultPickerItem> DisplayedItems { get; set; }

        public Command ToggleItemCommand { get; }
        public Command SelectAllCommand { get; }
        public Command SelectNoneCommand { get; }

        public FullyObservableCollection<MultPickerItem> ProvinceList { get; set; }


        public FullyObservableCollection<MultPickerItem> CityList { get; set; }

        public FullyObservableCollection<MultPickerItem> CountyList { get; set; }

        public Command SelectProvinceCommand { get; }
        public Command SelectCityCommand { get; }
        public Command SelectCountyCommand { get; }
        public string LocationCode { get => locationCode; set => SetProperty(ref locationCode, value); }
        public string LocationName { get => locationName; set => SetProperty(ref locationName, value); }

        public string SearchCriteria
        {
            get => searchCriteria;
            set
            {
                SetProperty(ref searchCriteria, value);
                // The filter runs on every assignment, even one with unchanged text, because this
                // call does not depend on SetProperty.
                OnSearchCriteriaChanged(value);
            }
        }
        public MultiPickerViewModel(FullyObservableCollection<MultPickerItem> allItemsWithSelection)
        {
            Logger.o.Info("MultiPickerViewModel()");

            this.equipmentDataStore = new EquipmentDataStore();

            ToggleItemCommand = new Command<MultPickerItem>(OnToggleItemCommand);
            SelectAllCommand = new Xamarin.Forms.Command(OnSelectAllCommand);
            SelectNoneCommand = new Xamarin.Forms.Command(OnSelectNoneCommand);
            AllItems = allItemsWithSelection;
            SelectProvinceCommand = new Xamarin.Forms.Command(OnSelectProvinceCommand);
            SelectCityCommand = new Xamarin.Forms.Command(OnSelectCityCommand);
            SelectCountyCommand = new Xamarin.Forms.Command(OnSelectCountyCommand);
            ProvinceList = new FullyObservableCollection<MultPickerItem>();
            CityList = new FullyObservableCollection<MultPickerItem>();
            CountyList = new FullyObservableCollection<MultPickerItem>();
            DisplayedItems = new FullyObservableCollection<MultPickerItem>();
            // Fills DisplayedItems with the items that already arrive visible; items passed in
            // with IsVisible false stay out until a search change makes them visible.
            RefreshDisplayedList();

            // Receives "SetValue" from any MultiPickerViewModel, this one included, so each select
            // command's own send also lands here and sets LocationName to the joined names again.
            MessagingCenter.Subscribe<MultiPickerViewModel, string>(this, "SetValue", (sender, value) =>
            {
                LocationName = value;

            });

        }

        private async void OnSelectAllCommand(object obj)
        {
            Logger.o.Info("MultiPickerViewModel.OnSelectAllCommand");
            // Checks every item, hidden ones included, so items filtered out by the current search
            // become selected as well.
            foreach (MultPickerItem item in AllItems)
            {
                item.IsChecked = true;
            }

            RefreshDisplayedList();
        }

        private void OnSelectNoneCommand(object obj)
        {
            Logger.o.Info("MultiPickerViewModel.OnSelectNoneCommand");
            foreach (MultPickerItem item in AllItems)
            {
                item.IsChecked = false;
            }

            RefreshDisplayedList();
        }
        /// <summary>
        /// Syncs DisplayedItems to the IsVisible flags in two passes: first it appends visible
        /// items that are missing, then it removes hidden ones. Re-shown items go to the end, e.g.
        /// AllItems [A, B, C] with B hidden gives [A, C], and clearing the search then gives [A, C,
        /// B].
        /// </summary>
        private void RefreshDisplayedList()
        {
            Logger.o.Info("MultiPickerViewModel.RefreshDisplayedList");
            var cnt = AllItems.Count();
            for (int i = 0; i < cnt; i++)
            {
                var item = AllItems.ElementAt(i);
                if (item.IsVisible && !DisplayedItems.Contains(item))
                {
                    DisplayedItems.Add(item);
                }
            }
            for (int i = 0; i < DisplayedItems.Count; i++)
            {
                var item = DisplayedItems.ElementAt(i);
                if (!item.IsVisible)
                {
                    DisplayedItems.Remove(item);
                    // Steps back because Remove shifts the following items down one slot; without
                    // it, the item right after a removed one would be skipped.
                    i--;
                }
            }
        }

        private void OnSearchCriteriaChanged(string criteria)
        {
            Logger.o.Info("MultiPickerViewModel.OnSearchCriteriaChanged");
            // A null or empty search shows everything; a text of only spaces is not treated as
            // empty and keeps only unchecked items whose text contains a space.
            if (criteria == null || criteria.Length == 0)
            {
                foreach (MultPickerItem item in AllItems)
                {
                    item.IsVisible = true;
                }
            }
            else
            {
                foreach (MultPickerItem item in AllItems)
                {
                    // Checked items stay visible whatever the search text, so filtering never
                    // hides a selection.
                    if (item.IsChecked)
                    {
                        item.IsVisible = true;
                    }
                    else
                    {
                        // Case-insensitive substring match, e.g. "Ha" against "Shanghai" compares
                        // "ha" with "shanghai" and keeps the item.
                        item.IsVisible = item.Text.ToLower().Contains(criteria.ToLower());
                    }

                }
            }


            RefreshDisplayedList();
        }

        private void OnToggleItemCommand(MultPickerItem item)
        {
            // Only flips the check and does not recompute visibility, so an item unchecked during
            // an active search stays shown until the search text changes.
            item.IsChecked = !item.IsChecked;
        
        }

        /// <summary>
        /// The list is reloaded from the data store on every tap, so earlier checks are thrown
        /// away. The tap gate runs before the fetch, so a dropped tap neither fetches nor adds to
        /// the list.
        /// </summary>
        private async void OnSelectProvinceCommand(object obj)
        {
            Logger.o.Info("MultPickerViewModel.OnSelectProvinceCommand" + obj);
            if (lastTapTime != null)
            {
                // A second tap within 500 ms returns before fetching, so it neither fills the list
                // again nor sends the messages below.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now) { return; }
            }
            // The stamp is taken before the await, so the gate also covers taps that arrive while
            // the fetch is still running, though only within the interval.
            lastTapTime = DateTime.Now;
            ProvinceList.Clear();
            // A command parameter that is not a string is passed on as null.
            var response = await equipmentDataStore.GetProvinceList(obj as string, 1);
            if (response != null)
            {
                foreach (Province result in response)
                {
                    var item = new MultPickerItem()
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = result.Id,
                        Text = result.ProvinceName,
                        ReferredObject = result
                    };
                    ProvinceList.Add(item);
                }
            }        
            // With no rows, the current popup stays open and no picker is shown, yet the code and
            // name below still become empty strings and are sent.
            if (ProvinceList.Count() > 0)
            {
                // Closes the topmost popup before the province picker opens.
                await PopupNavigation.Instance.PopAsync();
                await PopupProvincePicker.DisplayAsync(ProvinceList, AppResources.Province);
            }

            // Read after the picker's await returns, so they reflect whatever IsChecked values the
            // items hold then; e.g. checked items with Id 11 and 31 give "11,31".
            LocationCode = String.Join(",", ProvinceList.Where(a => a.IsChecked).Select(a => a.Id));
            LocationName = String.Join(",", ProvinceList.Where(a => a.IsChecked).Select(a => a.Text));
            MessagingCenter.Send(this, "SetLocationCode", LocationCode);
            MessagingCenter.Send(this, "SetValue", LocationName);

        }

        private async void OnSelectCityCommand(object obj)
        {
            Logger.o.Info("MultPickerViewModel.OnSelectCityCommand" + obj);
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now) { return; }
            }
            lastTapTime = DateTime.Now;
            // Same flow as the province command; the list is cleared before the fetch, so an empty
            // or null response leaves it empty and sends empty strings.
            CityList.Clear();
            var response = await equipmentDataStore.GetCityList(obj as string, 1);
            if (response != null)
            {
                foreach (City result in response)
                {
                    var item = new MultPickerItem()
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = result.Id,
                        Text = result.CityName,
                        ReferredObject = result
                    };
                    CityList.Add(item);
                }
            }
            if (CityList.Count() > 0)
            {
                await PopupNavigation.Instance.PopAsync();
                await PopupCityPicker.DisplayAsync(CityList, AppResources.City);
            }
            LocationCode = String.Join(",", CityList.Where(a => a.IsChecked).Select(a => a.Id));
            LocationName = String.Join(",", CityList.Where(a => a.IsChecked).Select(a => a.Text));
            MessagingCenter.Send(this, "SetLocationCode", LocationCode);
            MessagingCenter.Send(this, "SetValue", LocationName);

        }
        private async void OnSelectCountyCommand(object obj)
        {
            Logger.o.Info("MultPickerViewModel.OnSelectCountyCommand" + obj);
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now) { return; }
            }
            lastTapTime = DateTime.Now;
            // Same flow again for counties, with the same shared tap gate, so a county tap right
            // after an accepted province or city tap is dropped.
            CountyList.Clear();
            var response = await equipmentDataStore.GetCountyList(obj as string, 1);
            if (response != null)
            {
                foreach (County result in response)
                {
                    var item = new MultPickerItem()
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = result.Id,
                        Text = result.CountyName,
                        ReferredObject = result
                    };
                    CountyList.Add(item);
                }
            }
            if (CountyList.Count() > 0)
            {
                await PopupNavigation.Instance.PopAsync();
                await PopupCountyPicker.DisplayAsync(CountyList, AppResources.County);
            }
            LocationCode = "";
            LocationCode = String.Join(",", CountyList.Where(a => a.IsChecked).Select(a => a.Id));
            LocationName = String.Join(",", CountyList.Where(a => a.IsChecked).Select(a => a.Text));
            MessagingCenter.Send(this, "SetLocationCode", LocationCode);
            MessagingCenter.Send(this, "SetValue", LocationName);
         }
    }
}
