/*
 * A Border the user can drag around inside its parent control. Its position is a pixel offset
 * applied as a TranslateTransform, snapped to a grid of 1% of the parent's width and height and
 * kept inside the parent. Move and GetRawPosition convert between percentages of the parent size
 * and that offset. Pressing the pointer records where the block was grabbed, moving recomputes the
 * offset only while pressed, and releasing ends the drag.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace DrameTo.Controls
{
    public class DraggableBorder : Border
    {
        /// <summary>
        /// Set by a press and cleared by a release; pointer moves are ignored while it is false.
        /// </summary>
        private bool isPressed;
        /// <summary>
        /// Pointer position in the parent minus the current translation, so the grabbed point stays
        /// under the cursor during a drag.
        /// </summary>
        private Point positionInBlock;
        private TranslateTransform? transform;
        /// <summary>
        /// Last applied pixel offsets, read back by GetRawPosition.
        /// </summary>
        private double oldOffsetX;
        private double oldOffsetY;

        public void Move(double x, double y)
        {
            var parent = this.Parent as Control;

            if (parent == null)
            {
                return;
            }

            // Percent to pixels: x = 25 in a parent 400 wide gives an offset of 100.
            var moveX = (x * parent.Bounds.Width) / 100;
            var moveY = (y * parent.Bounds.Height) / 100;

            transform = new TranslateTransform(moveX, moveY);

            RenderTransform = transform;

            this.oldOffsetX = moveX;
            this.oldOffsetY = moveY;
        }

        public Tuple<double, double>? GetRawPosition()
        {
            var parent = this.Parent as Control;

            if (parent == null)
            {
                return null;
            }

            // A zero size, as before layout, is replaced by 1 to avoid dividing by zero.
            var maxXAxis = parent.Bounds.Width == 0 ? 1 : parent.Bounds.Width;
            var maxYAxis = parent.Bounds.Height == 0 ? 1 : parent.Bounds.Height;

            // Pixels to percent: an offset of 100 in a parent 400 wide gives 25.
            var x = (oldOffsetX * 100) / maxXAxis;
            var y = (oldOffsetY * 100) / maxYAxis;

            return new Tuple<double, double>(x, y);
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            var parent = this.Parent as Control;

            if (parent == null)
            {
                return;
            }

            this.isPressed = true;
            this.positionInBlock = e.GetPosition(parent);

            // Removing the current translation keeps the block from jumping to the pointer when a
            // new drag starts.
            if (transform != null)
            {
                this.positionInBlock = new Point(
                    positionInBlock.X - transform.X,
                    positionInBlock.Y - transform.Y
                );
            }

            base.OnPointerPressed(e);
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            this.isPressed = false;
            base.OnPointerReleased(e);
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            if (!isPressed)
            {
                return;
            }

            var parent = this.Parent as Control;

            if (parent == null)
            {
                return;
            }

            // One grid step is 1% of the parent size, for example 4 px for a width of 400.
            var parentSizeX = parent.Bounds.Width / 100;
            var parentSizeY = parent.Bounds.Height / 100;

            Point position = e.GetPosition(parent);
            double x = position.X - this.positionInBlock.X;
            double y = position.Y - this.positionInBlock.Y;

            // Snaps to the nearer step: with step 4, x = 10 leaves remainder 2, which is not above
            // 2, so x floors to 8, while x = 11 leaves 3 and ceils to 12.
            double xByGridAvailableRemainder = x % parentSizeX;
            double xByGrid = x / parentSizeX;
            x =
                xByGridAvailableRemainder > parentSizeX / 2
                    ? parentSizeX * Math.Ceiling(xByGrid)
                    : parentSizeX * Math.Floor(xByGrid);

            double yByGridAvailableRemainder = y % parentSizeY;
            double yByGrid = y / parentSizeY;
            y =
                yByGridAvailableRemainder > parentSizeY / 2
                    ? parentSizeY * Math.Ceiling(yByGrid)
                    : parentSizeY * Math.Floor(yByGrid);

            // Allowed offsets run from 0 to the parent size minus this control's size, so the
            // whole block stays inside the parent.
            double offsetXFrom = 0;
            double offsetXTo = parent.Bounds.Width - this.Bounds.Width;

            double offsetYFrom = 0;
            double offsetYTo = parent.Bounds.Height - this.Bounds.Height;

            if (x < offsetXFrom)
            {
                x = offsetXFrom;
            }
            else if (x > offsetXTo)
            {
                x = offsetXTo;
            }

            if (y > offsetYTo)
            {
                y = offsetYTo;
            }
            else if (y < offsetYFrom)
            {
                y = offsetYFrom;
            }

            transform = new TranslateTransform(x, y);

            RenderTransform = transform;

            this.oldOffsetX = x;
            this.oldOffsetY = y;

            base.OnPointerMoved(e);
        }
    }
}
