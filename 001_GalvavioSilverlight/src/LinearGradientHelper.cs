using System;
using System.Windows;
using SLMitsuControls;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Linear gradient helper, works for gradients started from top-left,top-right,botton-right,bottom-left
    /// </summary>
    static class LinearGradientHelper
    {
        /// <summary>
        ///    This methos computes the start and end point of the gradient and converts them to the values between 0 and 1
        ///  this will be directly used when filling the control with the gradient at the angle computed af control fill time
        /// </summary>
        /// <param name="controlWidth">width of the control to fill with gradient</param>
        /// <param name="controlHeight">height of the control to fill with gradient</param>
        /// <param name="x">x coordinate of the center of the gradient</param>
        /// <param name="y">y coordinate of the center of the gradient</param>
        /// <param name="r1">first radius used to compute end or start point</param>
        /// <param name="r2">second radius used to compute end or start point</param>
        /// <param name="fromCorner">the corner from which the gradient is started</param>
        /// <param name="startPoint">the star point of the gradient normalized between 0 and 1</param>
        /// <param name="endPoint">end point of the gradient normalized between 0 and 1 </param>
        public static void ComputePoints(double controlWidth, double controlHeight, double x, double y,
            double r1, double r2, CornerOrigin fromCorner, out Point startPoint, out Point endPoint)
        {
            // N2 is the foot of the perpendicular from the corner onto the line through (x, 0) and
            // (0, y): N2 = (x*y², x²*y) / (x² + y²). For x = 3, y = 4 that is (1.92, 1.44), with
            // length 2.4. x and y must be nonzero, otherwise the result is NaN.
            double dx = x;
            double dy = -dx / y; //perpendical line equation is .. y = -dx/dy * x
            double d2x = -dy; //d2 is perpendical to d1 ... will be used to compute n2 and n1
            double N2x = dx / (1 - dy * d2x); // x coordinate of the arrow ()
            double N2y = d2x * N2x;
            double normN2 = Math.Sqrt(N2x * N2x + N2y * N2y); // acutal magnitude of the arrow

            // N1 extends N2 outward by r1 + r2 along the same direction. With r1 + r2 = 1.2 the
            // example gives N2 * 1.5 = (2.88, 2.16).
            double N1x = (N2x * (r1 + r2)) / normN2 + N2x; //projections of the two semi axes
            double N1y = (N2y * (r1 + r2)) / normN2 + N2y;

            // Points are worked out from the top-left corner and mirrored across the width and/or
            // height for the other corners. For example, TopRight with width 10 moves N2x from
            // 1.92 to 8.08.
            switch (fromCorner)
            {
                case CornerOrigin.TopRight:
                    {
                        N2x = controlWidth - N2x;
                        N1x = controlWidth - N1x;
                        break;
                    }
                case CornerOrigin.BottomLeft:
                    {
                        N2y = controlHeight - N2y;
                        N1y = controlHeight - N1y;
                        break;
                    }
                case CornerOrigin.BottomRight:
                    {
                        N2x = controlWidth - N2x;
                        N1x = controlWidth - N1x;
                        N2y = controlHeight - N2y;
                        N1y = controlHeight - N1y;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Divides by the control size to get brush coordinates relative to the control. Width
            // 10 and height 8 turn N2 (1.92, 1.44) into (0.192, 0.18). A zero size gives infinite
            // or NaN values.
            startPoint = new Point(N2x / controlWidth, N2y / controlHeight);
            endPoint = new Point(N1x / controlWidth, N1y / controlHeight);
        }

        /// <summary>
        ///  Same as compute points, this was added because we have conical gradients and we need to compute another linear
        ///  gradient for the wings
        /// </summary>
        /// <param name="controlWidth">width of the control to fill with gradient</param>
        /// <param name="controlHeight">height of the control to fill with gradient</param>
        /// <param name="x">x coordinate of the center of the gradient</param>
        /// <param name="y">y coordinate of the center of the gradient</param>
        /// <param name="r1">first radius used to compute end or start point</param>
        /// <param name="r2">second radius used to compute end or start point</param>
        /// <param name="fromCorner">the corner from which the gradient is started</param>
        /// <param name="startPoint">the star point of the gradient normalized between 0 and 1</param>
        /// <param name="endPoint">end point of the gradient normalized between 0 and 1 </param>
        public static void ComputePointsFromTop(double controlWidth, double controlHeight, double x, double y,
            double r1, double r2, CornerOrigin fromCorner, out Point startPoint, out Point endPoint)
        {
            // Same N2 as ComputePoints; only N1 differs.
            double dx = x;
            double dy = -dx / y; //perpendical line equation is .. y = -dx/dy * x
            double d2x = -dy; //d2 is perpendical to d1 ... will be used to compute n2 and n1
            double N2x = dx / (1 - dy * d2x); // x coordinate of the arrow ()
            double N2y = d2x * N2x;
            double normN2 = Math.Sqrt(N2x * N2x + N2y * N2y); // acutal magnitude of the arrow

            // Unlike ComputePoints, N1 moves back toward the corner by r1 + r2. With r1 + r2 = 1.2
            // the example gives N2 * 0.5 = (0.96, 0.72), and with r1 + r2 equal to the length of
            // N2 it lands on the corner.
            double N1x = N2x - (N2x * (r1 + r2)) / normN2; //projections of the two semi axes
            double N1y = N2y - (N2y * (r1 + r2)) / normN2;

            switch (fromCorner)
            {
                case CornerOrigin.TopRight:
                    {
                        N2x = controlWidth - N2x;
                        N1x = controlWidth - N1x;
                        break;
                    }
                case CornerOrigin.BottomLeft:
                    {
                        N2y = controlHeight - N2y;
                        N1y = controlHeight - N1y;
                        break;
                    }
                case CornerOrigin.BottomRight:
                    {
                        N2x = controlWidth - N2x;
                        N1x = controlWidth - N1x;
                        N2y = controlHeight - N2y;
                        N1y = controlHeight - N1y;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            startPoint = new Point(N2x / controlWidth, N2y / controlHeight);
            endPoint = new Point(N1x / controlWidth, N1y / controlHeight);
        }
    }
}
