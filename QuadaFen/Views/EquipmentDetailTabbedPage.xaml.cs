/*
 * Shows one piece of equipment, picked by serial number, as a tabbed page. A single view model
 * serves the real-time and basic-info tabs and the page's bindings, while the usage tab gets only
 * the serial number.
 */
using System;
using QuadaFen.Controls;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuadaFen.Services.ThemeService;


namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentDetailTabbedPage : STabbedPage
    {
        private readonly EquipmentDetailViewModel equipmentDetailViewModel;

        public EquipmentDetailTabbedPage(String serialNumber)
        {
            Logger.o.Info("EquipmentDetailTabbedPage");

            InitializeComponent();

            equipmentDetailViewModel = new EquipmentDetailViewModel(serialNumber);
            // Tabs appear in the order they are added: real-time, usage, then basic info.
            Children.Add(new RealTimeDataPage(equipmentDetailViewModel));
            Children.Add(new UsageDataPage(serialNumber));
            Children.Add(new BasicInfoPage(equipmentDetailViewModel));
            BindingContext = equipmentDetailViewModel;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the status bar takes the page background color again
            // after returning from another page.
            OSThemeService.SetStatusBarBackgroundColor((Color)Application.Current.Resources["PageBackgroundColor"]);
        }
    }
}
