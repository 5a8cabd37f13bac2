/*
 * Rounds off the child's corners. Before each render, the child's Clip is set to one reused
 * rounded rectangle matching its render size, and replacing the child gives the outgoing child
 * back the clip it had before.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraleRen.Infrastructure
{
    public class ClippingBorder : Border
    {
        // holds the old clip while we are using custom computed Clip value
        private object _oldClip;
        private readonly RectangleGeometry _clipRect = new RectangleGeometry();

        protected override void OnRender(DrawingContext dc)
        {
            // The clip is refreshed before base rendering so it follows the child's latest
            // RenderSize.
            OnApplyChildClip();
            base.OnRender(dc);
        }

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                // remove old clip
                if (Equals(Child, value))
                    return;

                Child?.SetValue(ClipProperty, _oldClip);

                _oldClip = value?.ReadLocalValue(ClipProperty);

                base.Child = value;
            }
        }

        protected virtual void OnApplyChildClip()
        {
            if (Child is UIElement child)
            {
                // Only the top-left corner sets the radius for all four corners, reduced by half
                // the left border. For example, TopLeft 10 with a left border of 4 gives 10 - 2 =
                // 8.
                _clipRect.RadiusY = _clipRect.RadiusX = Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left * .5);
                _clipRect.Rect = new Rect(Child.RenderSize);

                child.Clip = _clipRect;
            }
        }
    }
}
