/*
 * Fills the 4-connected region of same-coloured pixels around a start point with a new colour,
 * working on a copy so the input bitmap is left unchanged. An explicit stack replaces recursion,
 * so region size is bounded by heap, not call depth.
 */
using System.Collections.Generic;
using System.Web;

namespace SampleWebApp.Common
{
    public class GraphicsHandler
    {
        public static System.Drawing.Bitmap FloodFill(System.Drawing.Bitmap bmp,
                                                      System.Drawing.Color clr,
                                                      System.Drawing.Point pnt)
        {
            System.Drawing.Bitmap bmpResult = new System.Drawing.Bitmap(bmp);
            System.Collections.Stack stack = new System.Collections.Stack();
            stack.Push(pnt);
            // pnt must lie inside the bitmap, or GetPixel throws.
            System.Drawing.Color origClr = bmpResult.GetPixel(pnt.X, pnt.Y);

            // Without this return the loop would never end, since painted pixels would still match
            // origClr and be pushed again.
            if (origClr.ToArgb() == clr.ToArgb())
            {
                return bmpResult;
            }

            while (stack.Count > 0)
            {
                // A pixel may be pushed more than once before it is painted; extra pops simply
                // repaint it.
                System.Drawing.Point point = (System.Drawing.Point)stack.Pop();

                bmpResult.SetPixel(point.X, point.Y, clr);

                if (point.X - 1 >= 0 && bmpResult.GetPixel(point.X - 1, point.Y) == origClr)
                {
                    stack.Push(new System.Drawing.Point(point.X - 1, point.Y));
                }

                if (point.X + 1 < bmpResult.Width && bmpResult.GetPixel(point.X + 1, point.Y) == origClr)
                {
                    stack.Push(new System.Drawing.Point(point.X + 1, point.Y));
                }

                if (point.Y - 1 >= 0 && bmpResult.GetPixel(point.X, point.Y - 1) == origClr)
                {
                    stack.Push(new System.Drawing.Point(point.X, point.Y - 1));
                }

                if (point.Y + 1 < bmpResult.Height && bmpResult.GetPixel(point.X, point.Y + 1) == origClr)
                {
                    stack.Push(new System.Drawing.Point(point.X, point.Y + 1));
                }
            }
            return bmpResult;
        }
    }
}
