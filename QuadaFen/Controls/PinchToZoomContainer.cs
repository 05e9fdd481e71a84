/*
 * Wraps a single content view and turns touches on it into zoom, pan, swipe and tap actions. Pinch
 * and double tap both run StartScaling, then ExecuteScaling, then EndPinchGesture. These share
 * _startScale, _currentScale and the _xOffset/_yOffset translation, which panning also reads and
 * updates. With the anchor at the top-left corner, translations are kept between zero and minus
 * the extra scaled size. Timers tell a single tap from a double tap and a quick swipe from a slow
 * pan, and hold off panning briefly after a pinch.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using QuadaFen.Util;
using QuadaFen.Views;

namespace QuadaFen.Controls
{
    public class PinchToZoomContainer : ContentView
    {
        /// <summary>
        /// _startScale is the scale when a gesture begins; _currentScale starts at 1 and
        /// accumulates the changes made during a gesture.
        /// </summary>
        double _startScale, _currentScale = 1;
        // Track last point to use it for proper panning
        double _startX, _startY;
        // Track how much we moved last time The delta, used for clampingPan so we don't scroll beyond our viewport
        double _xOffset, _yOffset;

        /// <summary>
        /// A single tap acts only if no double tap arrives within this many milliseconds.
        /// </summary>
        const int DoubleClickInterval = 300;
        /// <summary>
        /// A pan that completes within this many milliseconds of starting may be a swipe, if its
        /// horizontal distance exceeds SwipeMinDistance.
        /// </summary>
        const int SwipeInterval = 200;
        const int SwipeMinDistance = 50; 
        /// <summary>
        /// True only during the SwipeInterval window after a pan starts.
        /// </summary>
        bool isPanStarted = false;

        double totalX = 0;
        double totalY = 0;
        /// <summary>
        /// Set by a double tap so that the pending single-tap timer does nothing.
        /// </summary>
        bool tapHandled = false;
        /// <summary>
        /// While true, pan events are ignored; it stays true until 500 ms after a pinch completes.
        /// </summary>
        bool pinchHandled = false;

        /// <summary>
        /// EndPinchGesture keeps _currentScale within MinScale and MaxScale, and a double tap zooms
        /// straight to MaxScale.
        /// </summary>
        public double MinScale { get; set; } = 1;
        public double MaxScale { get; set; } = 4;


        public PinchToZoomContainer()
        {
            //double tap
            var doubleTapped = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTapped.Tapped += OnDoubleTapped;
            GestureRecognizers.Add(doubleTapped);

            //single tapped
            var singleTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            singleTap.Tapped += OnTapped;
            GestureRecognizers.Add(singleTap);

            //pinch
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            //pan
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        /// <summary>
        /// Animates the content back to MinScale with no translation, and resets the stored offsets
        /// so the next pan or pinch starts from the origin.
        /// </summary>
        public void RestoreScaleValues()
        {
            Content.ScaleTo(MinScale, 250, Easing.CubicInOut);
            Content.TranslateTo(0, 0, 250, Easing.CubicInOut);
            _currentScale = MinScale;
            _xOffset = Content.TranslationX = 0;
            _yOffset = Content.TranslationY = 0;
            PictureViewer.ShowNavigationBar?.Invoke(false, true);
        }

        /// <summary>
        /// Defers the single-tap action by DoubleClickInterval so that a double tap arriving in
        /// that time can cancel it through tapHandled.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {
            Logger.o.Info("OnTapped");
            tapHandled = false;
            Device.StartTimer(TimeSpan.FromMilliseconds(DoubleClickInterval), TapTimer);
        }

        bool TapTimer()
        {
            if (tapHandled == false)
            {
                if (PictureViewer.ShowNavigationBar != null)
                {
                    Logger.o.Info("TapTimer");
                    PictureViewer.ShowNavigationBar(true, false);
                }
            }
            // Returning false makes the timer run only once.
            return false;
        }

        /// <summary>
        /// Toggles zoom: zoomed-in content is restored, otherwise it zooms to MaxScale about the
        /// centre (0.5, 0.5) through the same steps a pinch uses.
        /// </summary>
        void OnDoubleTapped(object sender, EventArgs e)
        {
            Logger.o.Info("OnDoubleTapped");
            tapHandled = true;
            if (Content.Scale > MinScale)
            {
                RestoreScaleValues();
            }
            else
            {
                StartScaling();
                // Example with MinScale 1, no offset, Content as wide as the container (W) and
                // _lastScaleChange not negative: scaleChange is 3, _currentScale becomes 4,
                // scaleOriginX is 0.5, and targetX is -0.5 × W × 3 = -1.5W, inside the range -3W
                // to 0.
                ExecuteScaling(MaxScale, 0.5, 0.5, true);
                EndPinchGesture(true);
            }
            // tapHandled is cleared after the double-tap window so that the next single tap works
            // again.
            Device.StartTimer(TimeSpan.FromMilliseconds(DoubleClickInterval), () =>
            {
                tapHandled = false;
                return false;
            });
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Panning is suppressed during a pinch and for 500 ms after it.
            if (pinchHandled)
                return;

            Logger.o.Info($"OnPanUpdated {e.TotalX}, {e.TotalY}, {pinchHandled}");

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _startX = e.TotalX;
                    _startY = e.TotalY;
                    // A top-left anchor matches the translation bounds used below.
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    isPanStarted = true;
                    Device.StartTimer(TimeSpan.FromMilliseconds(SwipeInterval), () =>
                    {
                        isPanStarted = false;
                        return false;
                    });
                    break;
                case GestureStatus.Running:
                    // w1 is how far the scaled content overhangs the container width. For example,
                    // scale 2 and width 100 give 100, so TranslationX stays between -100 and 0 and
                    // no edge of the content moves inside the view. At scale 1 the only allowed
                    // value is 0.
                    var w1 = (Content.Scale * Content.Width) - Content.Width;
                    Content.TranslationX = Math.Min(0, Math.Max(-w1, _xOffset + e.TotalX - _startX));
                    var h1 = (Content.Scale * Content.Height) - Content.Height;
                    Content.TranslationY = Math.Min(0, Math.Max(-h1, _yOffset + e.TotalY - _startY));
                    // These are kept for the swipe test on Completed, which checks the last
                    // running totals.
                    totalX = e.TotalX;
                    totalY = e.TotalY;
                    break;

                case GestureStatus.Completed:
                    // A pan ending inside the SwipeInterval window is a swipe candidate. It counts
                    // only if it is mostly horizontal and longer than SwipeMinDistance, and a
                    // positive totalX is passed as true. The offsets are not updated in this case.
                    if (isPanStarted)
                    {
                        if(Math.Abs(totalY) < Math.Abs(totalX) && Math.Abs(totalX) > SwipeMinDistance)
                        {
                            //Swipe!
                            PictureViewer.SwipeAction?.Invoke(totalX > 0);
                        }
                        isPanStarted = false;
                        return;
                    }
                    // Store the translation delta's of the wrapped view so next time we know where we left off
                    _xOffset = Content.TranslationX;
                    _yOffset = Content.TranslationY;
                    Content.TranslationX.Clamp(-Content.Width * (_currentScale - 1), 0);
                    Content.TranslationY.Clamp(-Content.Height * (_currentScale - 1), 0);
                    break;
            }
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            Logger.o.Info($"OnPinchUpdated {e.Scale}, {e.ScaleOrigin.X}, {e.ScaleOrigin.Y}");

            // Set on every pinch update so that pan events are ignored.
            pinchHandled = true;

            switch (e.Status)
            {
                case GestureStatus.Started:
                    // Store the current scale factor applied to the wrapped user interface element,
                    // and zero the components for the center point of the translate transform.
                    StartScaling();
                    break;
                case GestureStatus.Running:
                    // Translate the wrapped user interface element.
                    // Scale the wrapped user interface element.
                    ExecuteScaling(e.Scale, e.ScaleOrigin.X, e.ScaleOrigin.Y);
                    break;
                case GestureStatus.Completed:
                    // Store the translation delta's of the wrapped user interface element.
                    EndPinchGesture();
                    // Clearing pinchHandled is delayed so that pan events arriving shortly after
                    // the pinch are still ignored.
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        pinchHandled = false;
                        Logger.o.Info("set pinchhandled to false");
                        return false;
                    });
                    break;
            }
        }

        /// <summary>
        /// Records the scale the gesture starts from and anchors at the top-left, so ExecuteScaling
        /// works out the translation itself.
        /// </summary>
        private void StartScaling()
        {
            Logger.o.Info("StartScaling");
            _startScale = Content.Scale;
            Content.AnchorX = 0;
            Content.AnchorY = 0;
        }

        /// <summary>
        /// Holds the previous scale step, whose sign is compared with the next step; it is kept
        /// across calls and gestures.
        /// </summary>
        double _lastScaleChange = 0.0d;
        private void ExecuteScaling(double scale, double x, double y, bool isAnimated = false)
        {
            Logger.o.Info($"ExecuteScaling {scale}, {x}, {y}");

            // Each pinch update's scale is relative to the previous update, so the change is added
            // to _currentScale. For example, _startScale 2 and scale 1.05 add 0.1.
            var scaleChange = (scale - 1) * _startScale;
            //when its nearing the min/max, it isnt perfectly centered, i think due to rounding. hence this check
            if ((_lastScaleChange < 0 && scaleChange > 0) || 
                (_lastScaleChange > 0 && scaleChange < 0))
            {
                scaleChange = 0;
            }
            _lastScaleChange = scaleChange;

            _currentScale += scaleChange;

            // Zoom centers around current touch point.            
            double originX = (Content.X + _xOffset) / Width;
            double scaleOriginX = (x - originX) * (Width / (Content.Width * _startScale));
            double originY = (Content.Y + _yOffset) / Height;
            double scaleOriginY = (y - originY) * (Height / (Content.Height * _startScale));

            // Calculate the transformed element pixel coordinates.
            double targetX = _xOffset - (scaleOriginX * Content.Width) * (_currentScale - _startScale);
            double targetY = _yOffset - (scaleOriginY * Content.Height) * (_currentScale - _startScale);

            // Apply translation based on the change in origin.
            var newX = targetX.Clamp(-Content.Width * (_currentScale - 1), 0);
            var newY = targetY.Clamp(-Content.Height * (_currentScale - 1), 0);

            // The animated path targets the passed scale rather than _currentScale; only the
            // double tap uses it.
            if (isAnimated)
            {
                Content.ScaleTo(scale, 250, Easing.CubicInOut);
                Content.TranslateTo(newX, newY, 250, Easing.CubicInOut);
            }
            else
            {
                Content.TranslationX = newX;
                Content.TranslationY = newY;

                // Apply scale factor
                Content.Scale = _currentScale;
            }

            //hide navbar
            PictureViewer.ShowNavigationBar?.Invoke(false, false);
        }

        /// <summary>
        /// Settles the state at the end of a gesture. It stores the offsets and clamps
        /// _currentScale to MinScale..MaxScale. If clamping changed the scale, it applies the
        /// clamped scale and translation after 100 ms.
        /// </summary>
        private void EndPinchGesture(bool isAnimated = false)
        {
            Logger.o.Info("EndGesture");
            Logger.o.Info($"{_currentScale}");
            double scale = _currentScale;

            // Don't allow the content to be scaled smaller than its original size.
            _xOffset = Content.TranslationX;
            _yOffset = Content.TranslationY;

            // For example, a pinch ending at 4.6 with MaxScale 4 becomes 4, and the translation
            // range shrinks to -3 times the size.
            _currentScale = Math.Max(MinScale, _currentScale);
            _currentScale = Math.Min(MaxScale, _currentScale);

            var currentX = Content.TranslationX.Clamp(-Content.Width * (_currentScale - 1), 0);
            var currentY = Content.TranslationY.Clamp(-Content.Height * (_currentScale - 1), 0);

            if (scale != _currentScale)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    // When animated, the pending ScaleTo/TranslateTo animation is left to set the
                    // final values.
                    if (isAnimated == false)
                    {
                        Content.TranslationX = currentX;
                        Content.TranslationY = currentY;
                        _xOffset = currentX;
                        _yOffset = currentY;

                        // Apply scale factor
                        Content.Scale = _currentScale;
                    }
                    return false;
                });
            }

            //hide navbar
            PictureViewer.ShowNavigationBar?.Invoke(false, _currentScale == 1);
        }
    }
}
