/*
 * Shows one or more PictureInfo items in a carousel page, with a view model holding the list and
 * the starting index. The static CurrentPage, ShowNavigationBar and SwipeAction fields let other
 * code reach the live page. The two actions are set when the page is built or appears and cleared
 * when it disappears, so callers must check them for null. ShowNavigationBar ties the Shell
 * navigation bar to whether carousel swiping is on, and SwipeAction steps the carousel one item
 * with wrap-around. Scroll and item-change handlers record the horizontal offset and reset the
 * previous picture's scale.
 */
using QuadaFen.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuadaFen.Controls;
using QuadaFen.Models;
using System.Collections.Generic;

namespace QuadaFen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PictureViewer : ContentPage
	{
        PictureViewerViewModel viewModel;
        /// <summary>
        /// Overwritten by every new viewer and not cleared in OnDisappearing.
        /// </summary>
        public static PictureViewer CurrentPage;
        public static Action<bool, bool> ShowNavigationBar;
        public static Action<bool> SwipeAction;
        /// <summary>
        /// Holds the carousel's last horizontal offset, recorded by PhotoCarousel_Scrolled.
        /// </summary>
        double scrollOffset = 0;                            // For restore after viewer navigation bar hidden/shown at iOS

        /// <summary>
        /// Wraps the single picture in a one-item list at index 0 and turns swiping off. With one
        /// item, DoShowNavigationBar returns early and DoSwipe does nothing.
        /// </summary>
        public PictureViewer (PictureInfo pictureInfo)
		{
            Initialize();
            List<PictureInfo> pictureList = new List<PictureInfo>();
            pictureList.Add(pictureInfo);
            BindingContext = viewModel = new PictureViewerViewModel(pictureList, 0);
            PhotoCarousel.IsSwipeEnabled = false;
        }

        /// <summary>
        /// Swiping stays enabled only when the list holds two or more pictures.
        /// </summary>
        public PictureViewer (List<PictureInfo> pictureList, int index)
		{
            Initialize();
            BindingContext = viewModel = new PictureViewerViewModel(pictureList, index);
            if (viewModel.PictureList.Count <= 1)
            {
                PhotoCarousel.IsSwipeEnabled = false;
            }
            // Returning false makes this a one-shot timer; it jumps without animation to the view
            // model's SelectedIndex.
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () => {           // Delay 300ms, wait for Carousel ready
                PhotoCarousel.ScrollTo(viewModel.SelectedIndex, -1, ScrollToPosition.MakeVisible, false);
                return false;
            });
        }

        private void Initialize()
        {
            InitializeComponent();
            CurrentPage = this;
            // Also re-registered in OnAppearing, because OnDisappearing nulls these actions.
            ShowNavigationBar = new Action<bool, bool>(DoShowNavigationBar);
            SwipeAction = new Action<bool>(DoSwipe);
        }

        void DoSwipe(bool isLeft)
        {
            // Does nothing while swiping is disabled, which DoShowNavigationBar links to the
            // hidden navigation bar.
            if (PhotoCarousel.IsSwipeEnabled)
            {
                // Finds the current item by reference in the list; with 3 pictures, left from
                // index 0 wraps to 2 and right from 2 wraps to 0.
                int scrollIndex = viewModel.PictureList.FindIndex(p => p == PhotoCarousel.CurrentItem);
                int maxIndex = viewModel.PictureList.Count - 1;
                if (isLeft)
                {
                    scrollIndex--;
                    if (scrollIndex < 0)
                    {
                        scrollIndex = maxIndex;
                    }
                }
                else if (!isLeft)
                {
                    scrollIndex++;
                    if (scrollIndex > maxIndex)
                    {
                        scrollIndex = 0;
                    }
                }
                PhotoCarousel.ScrollTo(scrollIndex, -1, ScrollToPosition.Center, true);
            }
        }

        /// <summary>
        /// With isToggled the swipe flag flips; otherwise it follows isNavBarVisible and returns
        /// early if unchanged. The navigation bar is then shown exactly when swiping is on.
        /// </summary>
        void DoShowNavigationBar(bool isToggled, bool isNavBarVisible)
        {
            bool isSwipeEnabled = false;

            if (viewModel.PictureList.Count <= 1)                                                   //Ignore single image
            {
                return;
            }
            if (isToggled)                                                                      // Toggle flag enable/disable
            {
                isSwipeEnabled = !PhotoCarousel.IsSwipeEnabled;
            }
            else                                                                                // Take flag from isNavBarVisible
            {
                isSwipeEnabled = isNavBarVisible;
                if (PhotoCarousel.IsSwipeEnabled == isSwipeEnabled)                             // No change
                {
                    return;
                }
            }
            PhotoCarousel.IsSwipeEnabled = isSwipeEnabled;                                      // Apply flag
            Shell.SetNavBarIsVisible(this, isSwipeEnabled);
            if (scrollOffset != 0)                                                              // Issue: scrollOffset = 0 after Carousel.IsSwipeEnabled = false at iOS
            {                                                                                   // Restore position after toggling Nav Bar to avoid iOS viewer offset to left by 1px
                // Re-centres the current item without animation.
                int scrollIndex = viewModel.PictureList.FindIndex(p => p == PhotoCarousel.CurrentItem);
                PhotoCarousel.ScrollTo(scrollIndex, -1, ScrollToPosition.Center, false);
            }
        }

        protected override void OnAppearing()
        {
            ShowNavigationBar = new Action<bool, bool>(DoShowNavigationBar);
            SwipeAction = new Action<bool>(DoSwipe);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Callers invoking these statics after the page disappears get null.
            ShowNavigationBar = null;
            SwipeAction = null;
        }

        private void PhotoCarousel_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            scrollOffset = e.HorizontalOffset;                                          // For restore after viewer navigation bar hidden/shown at iOS
        }

        private void PhotoCarousel_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            // The cast assumes every carousel item is a PictureInfo; its Name becomes the page
            // title.
            viewModel.Title = ((PictureInfo)e.CurrentItem).Name;
            // Finds the visible view bound to the previous item and, if it is a
            // PinchToZoomContainer, calls RestoreScaleValues on it.
            if (PhotoCarousel.VisibleViews.Count > 0 && e.PreviousItem != null)
            {
                (PhotoCarousel.VisibleViews.FirstOrDefault(v => ((BindableObject)v).BindingContext.Equals(e.PreviousItem)) as PinchToZoomContainer)?.RestoreScaleValues();
            }
        }
    }
}
