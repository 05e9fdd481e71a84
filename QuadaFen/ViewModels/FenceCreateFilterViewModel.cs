/*
 * Holds the filter fields for creating a fence: a multi-select list of equipment models, search
 * text, machine types, a serial number and a contains flag. The constructor starts loading the
 * equipment models into EquipmentModelList as unchecked picker items. The select command opens a
 * multi-picker over that same list. When the picker closes, it copies the checked items' ids and
 * names into MachineModelId and MachineModelName as comma-joined strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuadaFen.Models;
using Xamarin.Forms;
using QuadaFen.Views;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Resources;
using QuadaFen.Api;
using QuadaFen.Api.Dto;

namespace QuadaFen.ViewModels
{
    public class FenceCreateFilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Time of the last accepted picker tap, used to ignore taps that arrive within
        /// Consts.Config.ClickIntervalMs of it; it stays null until the first tap.
        /// </summary>
        private DateTime? lastTapTime;
        private int currentPageLevel;

        private readonly EquipmentDataStore equipmentDataStore;
        private string machineModelId;
        private string machineModelName;

        public Command SelectEquipmentModelCommand { get; }
        public FullyObservableCollection<MultPickerItem> EquipmentModelList { get; set; }

        public string MachineModelId
        {
            get { return machineModelId; }
            set { SetProperty(ref machineModelId, value); }
        }

        public string MachineModelName
        {
            get { return machineModelName; }
            set
            {
                SetProperty(ref machineModelName, value);
            }
        }

        private string searchCriteria;
        public string SearchCriteria
        {
            get => searchCriteria;
            set
            {
                // An empty string is stored as null, so the property holds either null or
                // non-empty text.
                if (string.IsNullOrEmpty(value))
                {
                    SetProperty(ref searchCriteria, null);
                }
                else
                {
                    SetProperty(ref searchCriteria, value);
                }
            }
        }

        public List<string> MachineTypes
        {
            get
            {
                return machineTypes;
            }
            set
            {
                SetProperty(ref machineTypes, value);
            }
        }

        private List<string> machineTypes;

        public string MachineType
        {
            get
            {
                // Joins MachineTypes with commas, e.g. ["A", "B"] becomes "A,B" and an empty list
                // becomes "". It throws if MachineTypes has been set to null.
                return string.Join(",", MachineTypes.ToArray());
            }
            set { SetProperty(ref machineType, value); }
        }
        private string machineType;

        private string serialNumber = "";
        public string SerialNumber
        {
            get { return serialNumber; }
            set { SetProperty(ref serialNumber, value); }
        }

        private string contains = "Y";
        public string Contains
        {
            get { return contains; }
            set { SetProperty(ref contains, value); }
        }

        public FenceCreateFilterViewModel()
        {
            Logger.o.Info("FenceCreateFilterViewModel");
            equipmentDataStore = new EquipmentDataStore();
            EquipmentModelList = new FullyObservableCollection<MultPickerItem>();
            MachineTypes = new List<string>(); 
            EquipmentModelList = new FullyObservableCollection<MultPickerItem>();

            SelectEquipmentModelCommand = new Command(OnSelectEquipmentModelCommand);
            Initialization = InitializeAsync();
        }

        public Task Initialization { get; private set; }

        /// <summary>
        /// Each model becomes an unchecked, visible item with its Id and name, and the model itself
        /// is kept in ReferredObject. A null result from the store leaves the list empty. A failed
        /// fetch is not caught here, so it faults the Initialization task.
        /// </summary>
        private async Task InitializeAsync()
        {
            Logger.o.Info("FenceCreateFilterViewModel.InitializeAsync");
            //获取设备型号列表
            var equipmentModelList = await equipmentDataStore.GetEquipmentModelList();

            if (equipmentModelList != null)
            {
                foreach (var item in equipmentModelList)
                {
                    var multPickerItem = new MultPickerItem
                    {
                        IsChecked = false,
                        IsVisible = true,
                        Id = item.Id,
                        Text = item.EquipmentModelName,
                        ReferredObject = item,
                    };
                    EquipmentModelList.Add(multPickerItem);
                }
            }

        }

        private async void OnSelectEquipmentModelCommand(object obj)
        {
            Logger.o.Info("FenceCreateFilterViewModel.OnSelectEquipmentModelCommand");

            // For example, with an interval of 500 ms, a tap 300 ms after the last accepted one
            // returns without opening the picker.
            if (lastTapTime != null)
            {
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                    return;
            }

            // Only accepted taps update the timestamp, so ignored taps do not extend the waiting
            // period.
            lastTapTime = DateTime.Now;

            await PopupMultiPicker.DisplayAsync(EquipmentModelList);

            // Runs after the picker closes. Checked items with ids "3" and "7" and names "X" and
            // "Y" give MachineModelId "3,7" and MachineModelName "X,Y", in list order. With
            // nothing checked, both become "".
            MachineModelId = string.Join(",",
                EquipmentModelList.Where(a => a.IsChecked).Select(a => a.Id));
            MachineModelName = string.Join(",",
                EquipmentModelList.Where(a => a.IsChecked).Select(a => a.Text));
        }

        /// <summary>
        /// Records the Shell navigation stack depth when the page appears.
        /// </summary>
        public void OnAppearing()
        {
            currentPageLevel = Shell.Current.Navigation.NavigationStack.Count;
        }

        public void OnDisAppearing()
        {
        }
    }
}
