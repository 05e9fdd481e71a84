/*
 * Shows a list page bound to the injected view model, refreshes it on appearing and asks it for
 * the next page once the last loaded item scrolls into view.
 */
using System;
using QuadaFen.Api.Dto;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BindRequestListPage : ContentPage
    {
        private BindRequestListViewModel bindRequestListViewModel;

        public BindRequestListPage(BindRequestListViewModel viewModel)
        {
            Logger.o.Info("BindRequestListPage");
            InitializeComponent();
            // Keeps the view model in a field so the handlers reach it without casting
            // BindingContext.
            BindingContext = bindRequestListViewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            bindRequestListViewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void ListView_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // True only for the last item: with 20 items, index 19 gives 21 > 20, index 18 gives
            // 20 > 20 (false).
            if ((e.ItemIndex + 2) > bindRequestListViewModel.BindRequestListItems.Count)
            {
                bindRequestListViewModel.LoadNextPageCommand.Execute(null);
            }
        }
    }
}
