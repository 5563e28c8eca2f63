using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Layout helpers for the vertical list of pages (each page height * zoom, followed by a
    /// spacer) and parsers of the shared attribute formats. Numbers are invariant-culture:
    /// "tr"  six numbers "M11 M12 M21 M22 OffsetX OffsetY", separated by spaces and/or commas;
    /// "fi", "st" (and gradient stop colours) hex "#RRGGBB", the '#' optional;
    /// "sda" dash lengths "4 2" or "4,2".
    /// </summary>
    public class Util
    {
        private static readonly char[] Separators = new char[] { ' ', ',' };

        /// <summary>
        /// Index of the page whose band (page plus the spacer below it) holds offset. An offset
        /// past the last page gives the last page.
        /// </summary>
        public static int GetPageFromScrollPosition(List<Size> pageSizes, double offset, double zoom, int spacing)
        {
            double pageEnd = 0;
            for (int i = 0; i < pageSizes.Count; i++)
            {
                pageEnd += pageSizes[i].Height * zoom + spacing;
                if (offset < pageEnd)
                {
                    return i;
                }
            }
            return pageSizes.Count - 1;
        }

        /// <summary>
        /// Offset of the top of page pageIdx, with 10 of spacing after every page, kept within the
        /// scrollable height.
        /// </summary>
        public static double GetScrollOffsetFromPage(List<Size> pageSizes, int pageIdx, double zoom, double scrollableHeight)
        {
            double offset = 0;
            for (int i = 0; i < pageIdx; i++)
            {
                offset += pageSizes[i].Height * zoom + 10;
            }
            return Math.Min(offset, scrollableHeight);
        }

        /// <summary>
        /// Inverse of the transform's matrix (Silverlight's Matrix has no Invert).
        /// </summary>
        public static Transform inverse(MatrixTransform transform)
        {
            Matrix m = transform.Matrix;
            double det = m.M11 * m.M22 - m.M12 * m.M21;
            MatrixTransform result = new MatrixTransform();
            result.Matrix = new Matrix(m.M22 / det, -m.M12 / det, -m.M21 / det, m.M11 / det,
                (m.M21 * m.OffsetY - m.M22 * m.OffsetX) / det, (m.M12 * m.OffsetX - m.M11 * m.OffsetY) / det);
            return result;
        }

        public static MatrixTransform parseTransformAttribute(string attribute)
        {
            string[] parts = attribute.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            MatrixTransform transform = new MatrixTransform();
            transform.Matrix = new Matrix(
                Convert.ToDouble(parts[0], CultureInfo.InvariantCulture),
                Convert.ToDouble(parts[1], CultureInfo.InvariantCulture),
                Convert.ToDouble(parts[2], CultureInfo.InvariantCulture),
                Convert.ToDouble(parts[3], CultureInfo.InvariantCulture),
                Convert.ToDouble(parts[4], CultureInfo.InvariantCulture),
                Convert.ToDouble(parts[5], CultureInfo.InvariantCulture));
            return transform;
        }

        /// <summary>
        /// One byte per pair of hex digits, in order, so "#FF8000" gives 255, 128, 0.
        /// </summary>
        public static byte[] parseColorAttribute(string attribute)
        {
            string hex = attribute.Trim().TrimStart('#');
            byte[] color = new byte[hex.Length / 2];
            for (int i = 0; i < color.Length; i++)
            {
                color[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return color;
        }

        public static DoubleCollection getDashArray(string attribute)
        {
            DoubleCollection dashArray = new DoubleCollection();
            foreach (string part in attribute.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
            {
                dashArray.Add(Convert.ToDouble(part, CultureInfo.InvariantCulture));
            }
            return dashArray;
        }
    }
}
