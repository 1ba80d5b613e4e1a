/*
 * Keeps a rectangular drag selection over a plot and paints it as a translucent fill. The start
 * point and signed size are stored as given; the constructor, SetPosition and SetSize run Update,
 * which turns them into a rectangle of non-negative size clipped to the plot's physical area. Only
 * the setters raise Changed.
 */
using System;

using Xwt.Drawing;

namespace Obrinex.PlotEngine
{
    public class RubberBandSelection
    {
#region public properties

        public int X { get; private set; }

        public int Y { get; private set; }

        public int XStart { get; private set; }

        public int YStart { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool IsStatic { get; set; }

#endregion

#region private variables

        private readonly IPlotEngine plot;
        /// <summary>
        /// Raw signed drag size, negative when the pointer moved left or up from the start; Width
        /// and Height hold the normalized values.
        /// </summary>
        private int width;
        private int height;

#endregion

#region ctor

        public RubberBandSelection(IPlotEngine p, int x, int y, int width, int height)
        {
            this.plot = p;

            this.XStart = x;
            this.YStart = y;

            this.width = width;
            this.height = height;

            this.Update();
        }

#endregion

#region private methods

        private void Update()
        {
            try
            {
                int left   = (int)this.plot.PhysicalXMin;
                int right  = (int)this.plot.PhysicalXMax;
                int top    = (int)this.plot.PhysicalYMax;
                int bottom = (int)this.plot.PhysicalYMin;

                // calculate corrected position

                if (this.width >= 0)
                {
                    this.X = this.XStart;
                    this.Width = this.width;
                }
                else
                {
                    // A negative width flips the rectangle to start at the pointer: XStart 100 and
                    // width -30 give X 70, Width 30.
                    this.X = this.XStart + this.width;
                    this.Width = -this.width;
                }

                if (this.height >= 0)
                {
                    this.Y = this.YStart;
                    this.Height = this.height;
                }
                else
                {
                    this.Y = this.YStart + this.height;
                    this.Height = -this.height;
                }

                // confine selection to plot area

                if (this.X < left)
                {
                    // Cuts off the part left of the plot: left 50, X 40, Width 30 give Width 20
                    // and X 50.
                    this.Width = this.Width - left + this.X;
                    this.X = left;
                }

                if (this.X > right)
                {
                    this.X = right;
                }

                // With X held inside the area, the right edge is trimmed to end at right.
                if (this.X + this.Width > right)
                {
                    this.Width = right - this.X;
                }

                if (this.Y < top)
                {
                    // Vertical clipping mirrors the horizontal one, treating top (PhysicalYMax) as
                    // the lowest allowed Y and bottom (PhysicalYMin) as the highest.
                    this.Height = this.Height - top + this.Y;
                    this.Y = top;
                }

                if (this.Y > bottom)
                {
                    this.Y = bottom;
                }

                if (this.Y + this.Height > bottom)
                {
                    this.Height = bottom - this.Y;
                }
            }
            catch (NullReferenceException ex)
            {
                // A null reference is only logged; properties keep whatever was assigned before
                // it.
                Console.WriteLine("Exception in RubberBandSelection.Update(): " + ex.ToString());
            }
        }

#endregion

#region public methods

        public void Draw(Context ctx)
        {
            ctx.Save();
            ctx.Rectangle(this.X, this.Y, this.Width, this.Height);
            // Blue with alpha 0x32 lets the plot show through; Save and Restore keep this color
            // out of later drawing.
            ctx.SetColor(Color.FromBytes(0x00, 0x00, 0xff, 0x32));
            ctx.Fill();
            ctx.Restore();
        }

        public void SetSize(int width, int height)
        {
            this.width = width;
            this.height = height;
            this.Update();
            // Raised after Update, so handlers see the clipped rectangle.
            this.Changed?.Invoke(this, EventArgs.Empty);
        }

        public void SetPosition(int x, int y)
        {
            this.XStart = x;
            this.YStart = y;
            this.Update();
            this.Changed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Changed;
    }
#endregion
}
