/*
 * Draws two SkiaSharp gauges for the bound EquipmentDetailViewModel: a ring arc showing today's
 * working hours out of 24, and a round fuel tank whose animated wave level follows FuelPercent.
 * The constructor hooks both paint handlers and makes refreshLabel reload the equipment by serial
 * number when tapped. OnAppearing starts a timer of about 30 frames per second that moves the wave
 * and repaints the fuel canvas on every tick. The same timer repaints the hours ring once, when
 * the hours value first becomes non-null. OnDisappearing clears pageIsActive, so the timer
 * callback returns false and the timer stops.
 */
using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Diagnostics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RealTimeDataPage : ContentPage
    {
        /// <summary>
        /// Fuel percent copied from the view model at the start of every fuel paint; a negative
        /// value is shown as "—%".
        /// </summary>
        long percentageNumber = 0;
        const double cycleTime = 1000; // ms
        Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Keeps the frame timer alive while true.
        /// </summary>
        bool pageIsActive;
        /// <summary>
        /// Phase added to xOffset on each timer tick, in radians of the sine wave.
        /// </summary>
        float speed = 0.09f;
        /// <summary>
        /// Current phase of the fuel wave; it only grows, and shifting it by one step moves the
        /// wave sideways.
        /// </summary>
        float xOffset = 0.5f;
        private EquipmentDetailViewModel _viewModel;
        /// <summary>
        /// Ensures the hours ring is repainted only once after the hours value arrives; OnAppearing
        /// never resets it.
        /// </summary>
        private bool TodayTotalWorkingHourUpdated = false;
        public SKPaint paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke
        };
      
        public RealTimeDataPage(EquipmentDetailViewModel viewModel)
        {
            Logger.o.Info("RealTimeDataPage constructor");
            InitializeComponent();
            // The same view model is the binding source and is also read directly by both paint
            // handlers.
            BindingContext = _viewModel = viewModel;
            TapGestureRecognizer tapGestureRecognizerRefresh = new TapGestureRecognizer();
            tapGestureRecognizerRefresh.Tapped += OnLabelTapped;
            refreshLabel.GestureRecognizers.Add(tapGestureRecognizerRefresh);
            myCanvasView.PaintSurface += OnCanvasViewPaintSurface;
            fuelCanvas.PaintSurface += OnFuelCanvasViewPaintSurface;
        }


        void OnLabelTapped(object sender, EventArgs e)
        {
            YourFunction();
        }
        /// <summary>
        /// async void, so the tap handler returns before the reload finishes.
        /// </summary>
        private async void YourFunction()
        {
            Logger.o.Info("RealTimeDataPage.Refresh Tapped");
            await _viewModel.LoadEquipmentBySerialNumber(_viewModel.SerialNumber);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            pageIsActive = true;
            stopwatch.Start();
            var randomNumber = new Random();

            // Device.StartTimer calls back on the UI thread and repeats while the callback returns
            // true; every OnAppearing starts a new timer.
            Device.StartTimer(TimeSpan.FromMilliseconds(33), () =>
            {
                if (this._viewModel.TodayTotalWorkingHour != null && !TodayTotalWorkingHourUpdated)
                {
                    this.myCanvasView.InvalidateSurface();
                    TodayTotalWorkingHourUpdated = true;
                }
                // Random.Next(-1,1) excludes its upper bound, so it returns -1 or 0 and the step
                // is 0.04 or 0.09, giving an uneven drift.
                this.xOffset += speed + ((float)randomNumber.Next(-1,1) * 0.05f);
                this.fuelCanvas.InvalidateSurface();
                if (!pageIsActive)
                {
                    stopwatch.Stop();
                }                
                // Returning false here ends this timer after the page has disappeared.
                return pageIsActive;
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            pageIsActive = false;
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            canvas.Clear();          
            SKPaint paintProgress = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#EDEDED"),
                IsAntialias = true,
                StrokeWidth = 2
            };
            string progressColor = "#003B83";
            if (Utility.IsAppDarkTheme())
            {
                progressColor = "#3E8AF6";
            }
            SKPaint paint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(progressColor),
                StrokeWidth = 10,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round
            };

            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;


            Logger.o.Info("RealTimeDataPage.TodayTotalWorkingHour:"+ _viewModel.TodayTotalWorkingHour);

            // DisplayInfo.Width is the screen width in pixels, so on a 1080-pixel screen the ring
            // radius is 67.5.
            float radius = (float)(0.0625 * displayInfo.Width);
            float TodayTotalWorkingHour = 0;
            // -90 degrees puts the start at twelve o'clock; Skia's y axis points down, so positive
            // sweeps run clockwise.
            float startAngle = -90;
            // A null or non-numeric value throws here and is swallowed, leaving 0 hours and no arc
            // drawn.
            try
            {
                TodayTotalWorkingHour = float.Parse(_viewModel.TodayTotalWorkingHour);
            }
            catch (Exception)
            {
            }
            // 24 hours fills the full circle; for example, 6 hours gives 360 × 6/24 = 90 degrees.
            float sweepAngle = 360 * (TodayTotalWorkingHour / 24);     
            // Pulls the arc rectangle in by half the stroke width so the outer edge of the stroke
            // stays on the radius.
            float adjust = paint.StrokeWidth / 2;
            float middleW = info.Width / 2;
            float middleH = info.Height / 2;
            SKRect rect = new SKRect(middleW - radius + adjust, middleH - radius + adjust, middleW + radius - adjust, middleH + radius - adjust);
            // On a 1080-pixel screen this grey track circle has a radius of about 60, inside the
            // arc's centre line at 67.5.
            float middleRi = (float)(0.055555555969476700 * displayInfo.Width);
            canvas.DrawCircle(info.Width / 2, info.Height / 2, middleRi, paintProgress);
            canvas.DrawArc(rect, startAngle, sweepAngle, false, paint);
            // The grid rows are rebuilt on every paint; with a radius of 67.5 the second row is
            // 67.5 + 5 + 5 = 77.5 units high.
            RowDefinitionCollection rowChildren = new RowDefinitionCollection { };
            rowChildren.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
            rowChildren.Add(new RowDefinition { Height = new GridLength(radius + adjust + 5, GridUnitType.Absolute) });
            this.TodayHourGrid.RowDefinitions = rowChildren;
        }

        void OnFuelCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            percentageNumber = _viewModel.FuelPercent;
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            SKColor colorBottom = (Color.Gray).ToSKColor();
            SKColor colorCurve = (Color.Gray).ToSKColor();
            SKColor cycleTextColor = (Color.Gray).ToSKColor();
            canvas.Clear();
            int width = info.Width;
            int height = info.Height;

            float xStart = 0;

            float totalX = width;

            // This is the actual frequency of the sine wave
            float stepAlongX = 0.05f;

            float amplitude = 8;

            // The branches are tested in order, so exactly 30 falls into the red band; 31 to 60 is
            // amber and anything above 60 is teal.
            if (percentageNumber < 0)
            {
                colorBottom = SKColor.Parse("#C6C6C6");
                cycleTextColor = new SKColor(170, 170, 170, 255);
            }
            else if (percentageNumber >= 0 && percentageNumber <= 30)
            {
                colorBottom = SKColor.Parse("#E14651");
                colorCurve = new SKColor(245, 195, 198, 255);
                cycleTextColor = SKColor.Parse("#E14651");
            }
            else if (percentageNumber >= 30 && percentageNumber <= 60)
            {
                colorBottom = SKColor.Parse("#FFBF00");
                colorCurve = new SKColor(255, 229, 151, 255);
                cycleTextColor = new SKColor(242, 121, 49, 255);
            }
            else
            {
                colorBottom = SKColor.Parse("#2CA496");
                colorCurve = new SKColor(44, 164, 150, 128);
                cycleTextColor = SKColor.Parse("#FFFFFF");
            }

            float centerX = info.Width / 2;
            float centerY = info.Height / 2;
            // Leaves a 20-pixel margin inside the smaller half-dimension, which leaves room for
            // the border ring drawn at radius + 5 with a 6-pixel stroke.
            float radius = Math.Min(centerX, centerY) - 20;

            SKPaint paint = new SKPaint();
            paint.Style = SKPaintStyle.Stroke;
            paint.Color = colorBottom;
            paint.IsAntialias = true;
            paint.StrokeWidth = 6;

            // Disposing the paint when the using block ends is safe because the border has already
            // been drawn.
            using (var strokePaint = paint)
            {
                canvas.DrawCircle(centerX, centerY, radius + 5, strokePaint);
            }
           
            using (var circlePath = new SKPath())
            {
                circlePath.AddCircle(centerX, centerY, radius, SKPathDirection.Clockwise);
                // The circular clip is never removed, so both wave fills that follow are cut to
                // the inside of the tank.
                canvas.ClipPath(circlePath, SKClipOperation.Intersect, false);
            }
           
            percentageNumber = (int)Math.Round((double)percentageNumber, 0);
            SKPoint[] points = new SKPoint[width];
            SKPaint sKPaint1 = new SKPaint();
            sKPaint1.Color = colorCurve;
            sKPaint1.IsAntialias = true;
            using (var strokePaint = sKPaint1)
            {
                for (int i = 0; i < width; i++)
                {
                    // Period is 2π/0.05, about 126 pixels, and the phase comes from xOffset so
                    // each tick shifts the wave.
                    var delta = (float)(-Math.Sin((xStart + i) * stepAlongX + xOffset));
                    // Baseline of the water line; for example, with a height of 300 and 40% fuel,
                    // y is 300 × 0.6 = 180 and the wave swings 8 pixels either side.
                    var y = height * (1 - ((int)percentageNumber * 1f / 100));
                    points[i] = new SKPoint(i, y + (delta * amplitude));

                }
                using (var secondPath = new SKPath())
                {
                    secondPath.MoveTo(points[0]);
                    for (int i = 1; i < points.Length; i++)
                    {
                        secondPath.LineTo(points[i]);
                    }

                    // Closing down to the two bottom corners turns the curve into a filled water
                    // body under it.
                    secondPath.LineTo(totalX, height);
                    secondPath.LineTo(xStart, height);
                    secondPath.Close();
                    canvas.DrawPath(secondPath, strokePaint);
                }
            }
         

            // A second copy of the same wave, shifted 25 pixels left in the darker band colour, is
            // drawn over the lighter one, so the light curve shows as a fringe beside it.
            SKPoint[] points2 = new SKPoint[width];
            SKPaint sKPaint2 = new SKPaint();
            sKPaint2.Color = colorBottom;
            sKPaint2.IsAntialias = true;
            using (var strokePaint = sKPaint2)
            {
                for (int i = 0; i < width; i++)
                {
                    var delta = (float)(-Math.Sin((xStart + i) * stepAlongX + xOffset));
                    var y = height * (1 - ((int)percentageNumber * 1f / 100));
                    points2[i] = new SKPoint(i - 25, y + (delta * amplitude));
                }

                using (var firstPath = new SKPath())
                {
                    firstPath.MoveTo(points[0]);
                    for (int i = 1; i < points2.Length; i++)
                    {
                        firstPath.LineTo(points2[i]);
                    }

                    firstPath.LineTo(totalX, height);
                    firstPath.LineTo(xStart, height);
                    firstPath.Close();
                    canvas.DrawPath(firstPath, strokePaint);
                }
            }
          
            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            var fontSize = displayInfo.Width * 0.070;
            SKPaint textPaint = new SKPaint();
            textPaint.Color = cycleTextColor;
            textPaint.IsAntialias = true;
            textPaint.TextSize = (float)fontSize;
            textPaint.StrokeWidth = 30;
            using (var strokePaint = textPaint)
            {
                var percentagevalue = $"—%";
                if (percentageNumber >= 0)
                { 
                    percentagevalue = $"{percentageNumber}%"; 
                }
                // The measured text width centres the label horizontally; adding half the text
                // size to centerY lowers the baseline so the digits sit roughly in the vertical
                // centre.
                var textSpent = textPaint.MeasureText(percentagevalue);
                var xTpercentage = centerX - textSpent / 2;
                var yTpercentage = centerY + textPaint.TextSize / 2;
                // Draw the text at this location
                canvas.DrawText(percentagevalue, xTpercentage, yTpercentage, textPaint);
            }

            // The grid height is the larger of 12% of the screen's pixel width and 120; for
            // example, 1080 gives 129.6 and 720 gives 86.4, so 120 is used.
            if (displayInfo.Width * 0.120 > 120)
            {
                this.FuelPercentGrid.HeightRequest = displayInfo.Width * 0.120;
            }
            else
            {
                this.FuelPercentGrid.HeightRequest = 120;
            }
        }


    }
}
