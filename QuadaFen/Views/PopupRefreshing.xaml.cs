/*
 * Shows a refreshing popup once PopupHolder's PIN wait completes, and takes popups down from
 * Rg.Plugins.Popup's stack. Close empties the whole stack, while the back button removes one popup
 * and then moves the Shell up one route.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Logger = QuadaFen.Util.Logger;

namespace QuadaFen.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PopupRefreshing
{
    /// <summary>
    /// Private, so instances are created only through DisplayAsync.
    /// </summary>
    PopupRefreshing()
    {
        InitializeComponent();
    }

    public static async Task DisplayAsync()
    {
        // Pushing happens only after this wait returns.
        await PopupHolder.Instance.WaitForPINClosed();
        var instance = new PopupRefreshing();
        await PopupNavigation.Instance.PushAsync(instance);
    }

    public static async Task Close()
    {
        Logger.o.Info("PopupRefreshing.Close! Count: " + PopupNavigation.Instance.PopupStack.Count);
        // Each pass removes the first page in the stack, so three open popups take three passes.
        while (PopupNavigation.Instance.PopupStack.Count() > 0)
        {
            await PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.FirstOrDefault());
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    private async void BackButton_Clicked(object sender, EventArgs e)
    {
        Logger.o.Info("BackButton_Clicked.Close! Count: " + PopupNavigation.Instance.PopupStack.Count().ToString());

        // With an empty stack nothing happens, including no Shell navigation.
        if (PopupNavigation.Instance.PopupStack.Count() > 0)
        {
            await PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack.FirstOrDefault());
            await Shell.Current.GoToAsync("..");
        }
    }
}
