// Stands in for Rg.Plugins.Popup.Services.PopupNavigation of the Rg.Plugins.Popup library: the one
// popup stack of the app. A push adds the page and sends it OnAppearing; a removal sends it
// OnDisappearing and takes it off. Both run on the calling thread and finish at once (no
// animation is played).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();
    }

    internal class PopupStackNavigation : IPopupNavigation
    {
        readonly object locker = new object();
        readonly List<PopupPage> popupStack = new List<PopupPage>();
        readonly Dictionary<PopupPage, TaskCompletionSource<bool>> removing = new Dictionary<PopupPage, TaskCompletionSource<bool>>();
        readonly ReadOnlyCollection<PopupPage> readOnlyStack;

        public PopupStackNavigation()
        {
            readOnlyStack = popupStack.AsReadOnly();
        }

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popping;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => readOnlyStack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (locker)
            {
                if (popupStack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                popupStack.Add(page);
            }

            // As on the phone, the popup hangs under the main page, so it finds the application's
            // resources.
            page.Parent = Application.Current?.MainPage;
            page.SendAppearing();
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage last;
            lock (locker)
            {
                if (popupStack.Count <= 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                last = popupStack.Last();
            }
            return RemovePageAsync(last, animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> pages;
            lock (locker)
            {
                if (popupStack.Count <= 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                pages = popupStack.ToList();
            }
            return Task.WhenAll(pages.Select(page => RemovePageAsync(page, animate)));
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            var removed = new TaskCompletionSource<bool>();
            lock (locker)
            {
                if (!popupStack.Contains(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                // A removal asked for while the page is already being removed (from its own
                // OnDisappearing, say) joins that removal: it ends when the page is off the stack.
                if (removing.TryGetValue(page, out var running))
                    return running.Task;
                removing.Add(page, removed);
            }

            Popping?.Invoke(this, new PopupNavigationEventArgs(page));
            page.SendDisappearing();
            page.Parent = null;
            lock (locker)
            {
                popupStack.Remove(page);
                removing.Remove(page);
            }
            Popped?.Invoke(this, new PopupNavigationEventArgs(page));
            removed.SetResult(true);
            return removed.Task;
        }
    }
}
