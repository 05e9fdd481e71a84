/*
 * Adds a two-way bindable IsBackGestureAllowed flag to a content page, defaulting to true. It also
 * adds a public callback that the property's setter runs after each assignment. Whatever attaches
 * to that callback learns that the flag may have changed and can read the new value.
 */
using System;
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    public class ContentPageNoBack : ContentPage
    {
        /// <summary>
        /// Holds only one delegate at a time; assigning it replaces the earlier one. When it is
        /// null, the setter only stores the value.
        /// </summary>
        public System.Action BackGestureAllowedHandler;

        public static readonly BindableProperty IsBackGestureAllowedProperty =
            BindableProperty.Create(nameof(IsBackGestureAllowed), typeof(bool), typeof(ContentPageNoBack), true, BindingMode.TwoWay);

        public bool IsBackGestureAllowed
        {
            get { return (bool)GetValue(IsBackGestureAllowedProperty); }
            // A binding or a direct SetValue call writes the bindable property without passing
            // through this setter, so only assignments made in code through this property run the
            // callback.
            set
            {
                SetValue(IsBackGestureAllowedProperty, value);
                // Runs after SetValue, so the callback already reads the new value. It fires on
                // every assignment, including one that repeats the current value.
                BackGestureAllowedHandler?.Invoke();
            }
        }
    }
}
