// Stands in for Rg.Plugins.Popup.Events.PopupNavigationEventArgs of the Rg.Plugins.Popup library:
// the argument of the Pushed, Popping and Popped events.
using System;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page)
        {
            Page = page;
        }

        public PopupPage Page { get; }
    }
}
