/*
 * Code-behind for a circular progress arc whose PathRoot, PathFigure and ArcSegment come from the
 * XAML. Percentage is clamped and turned into a sweep Angle, and changes to Angle, Radius or
 * SegmentColor redraw the arc through RenderArc. SmoothPercentage draws nothing itself; it
 * animates Percentage, so each animated step takes the same Percentage-to-Angle path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DraleRen.Infrastructure
{
    public partial class RadialProgressBar : UserControl
    {
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(int), typeof(RadialProgressBar), new PropertyMetadata(25, OnPropertyChanged));

        public int Radius
        {
            get => (int)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public static readonly DependencyProperty SegmentColorProperty = DependencyProperty.Register("SegmentColor", typeof(Brush), typeof(RadialProgressBar), new PropertyMetadata(new SolidColorBrush(Colors.Red), OnPropertyChanged));

        public Brush SegmentColor
        {
            get => (Brush)GetValue(SegmentColorProperty);
            set => SetValue(SegmentColorProperty, value);
        }

        /// <summary>
        /// This property has no change callback, so a new thickness shows up only the next time
        /// RenderArc runs for another property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(int), typeof(RadialProgressBar), new PropertyMetadata(5));
        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public static readonly DependencyProperty PercentageProperty = DependencyProperty.Register("Percentage", typeof(double), typeof(RadialProgressBar), new PropertyMetadata(65.0, OnPercentageChanged));

        public double Percentage
        {
            get => (double)GetValue(PercentageProperty);
            set => SetValue(PercentageProperty, value);
        }

        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is RadialProgressBar radialBar)
            {
                // Assigning 100 re-enters this callback, and that inner call sets Angle to 360.
                if (radialBar.Percentage > 100)
                    radialBar.Percentage = 100;

                // For example, 65 percent gives 0.65 * 360 = 234 degrees.
                radialBar.Angle = (radialBar.Percentage / 100) * 360;
            }
        }

        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RadialProgressBar), new PropertyMetadata(120.0, OnPropertyChanged));

        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public static readonly DependencyProperty SmoothPercentageProperty = DependencyProperty.Register("SmoothPercentage", typeof(double), typeof(RadialProgressBar), new PropertyMetadata(0.0, OnValueChanged));

        public double SmoothPercentage
        {
            get => (double)GetValue(SmoothPercentageProperty);
            set => SetValue(SmoothPercentageProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The 250 ms animation runs from the old value to the new one. Compose combines it
            // with any animation already running on Percentage instead of cutting that animation
            // off.
            var animation = new DoubleAnimation((double)e.OldValue, (double)e.NewValue, new TimeSpan(0, 0, 0, 0, 250));

            if (d is RadialProgressBar progress)
                progress.BeginAnimation(PercentageProperty, animation, HandoffBehavior.Compose);
        }

        public RadialProgressBar()
        {
            // InitializeComponent has to run first because RenderArc writes to the XAML-named
            // PathRoot, PathFigure and ArcSegment.
            InitializeComponent();
            // Change callbacks do not fire for registered defaults, so Angle is derived here from
            // the default Percentage: 65 gives 234 degrees, replacing Angle's own default of 120.
            // This assignment already triggers RenderArc, and the call below draws the arc again.
            Angle = (Percentage / 100) * 360;
            RenderArc();
        }

        private void RenderArc()
        {
            var startPoint = new Point(Radius, 0);
            var endPoint = ComputeCartesianCoordinate(Angle, Radius);

            // The helper works around the origin, so adding Radius moves the end point into the
            // 2*Radius square. For example, Angle 90 with Radius 25 gives (25, 0) + 25 = (50, 25),
            // the middle of the right side.
            endPoint.X += Radius;
            endPoint.Y += Radius;

            PathRoot.Width = Radius * 2 + StrokeThickness;
            PathRoot.Height = Radius * 2 + StrokeThickness;
            PathRoot.Margin = new Thickness(StrokeThickness, StrokeThickness, 0, 0);

            // A sweep over half a circle needs the large-arc flag, or the shorter of the two
            // possible arcs would be drawn.
            var isLargeArc = Angle > 180.0;
            var outerArcSize = new Size(Radius, Radius);

            PathFigure.StartPoint = startPoint;

            // At 0 or 360 degrees the end falls on the start point, and an arc with identical ends
            // draws nothing. Moving the end 0.01 to the left yields an almost full circle instead.
            if (startPoint.X == Math.Round(endPoint.X) && startPoint.Y == Math.Round(endPoint.Y))
            {
                endPoint.X -= 0.01;
            }

            ArcSegment.Point = endPoint;
            ArcSegment.Size = outerArcSize;
            ArcSegment.IsLargeArc = isLargeArc;
        }

        private Point ComputeCartesianCoordinate(double angle, double radius)
        {
            if (angle > 360)
                angle = 360;

            // Subtracting 90 puts 0 degrees at the top. Because screen y grows downward, larger
            // angles run clockwise.
            var angleRad = (Math.PI / 180.0) * (angle - 90);
            var x = radius * Math.Cos(angleRad);
            var y = radius * Math.Sin(angleRad);

            return new Point(x, y);

        }

        private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is RadialProgressBar radialBar)
            {
                radialBar.RenderArc();
            }
        }
    }
}
