using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using SLMitsuControls;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Gradient brush resource: &lt;br id t w h x y r1 r2 co&gt; followed by its stops
    /// &lt;gp o c a/&gt;. id is the key that "fib"/"stb" name. t: "l" linear (the default), "w" the
    /// linear wing of a conical gradient, "r" radial. w/h is the size of the filled shape, x/y the
    /// centre of the gradient and r1/r2 its radii, all in the shape's units (without w/h the size
    /// is 1 by 1, so the others are fractions of the shape's box). co is the corner the
    /// gradient starts from: "tl" (the default), "tr", "bl", "br". A stop has o its offset (0 to 1),
    /// c its colour ("#RRGGBB") and a its opacity (0 to 1, default 1).
    /// </summary>
    public class SilverlightBrush
    {
        private string m_brushId = string.Empty;
        private GradientBrush m_brush;

        public SilverlightBrush(Dictionary<string, string> attributes)
        {
            if (attributes.ContainsKey("id"))
            {
                m_brushId = attributes["id"];
            }
            double width = 1;
            double height = 1;
            if (attributes.ContainsKey("w") && attributes.ContainsKey("h"))
            {
                width = ReadDouble(attributes, "w");
                height = ReadDouble(attributes, "h");
            }
            double x = ReadDouble(attributes, "x");
            double y = ReadDouble(attributes, "y");
            double r1 = ReadDouble(attributes, "r1");
            double r2 = ReadDouble(attributes, "r2");
            string type = attributes.ContainsKey("t") ? attributes["t"] : "l";

            if (type == "r")
            {
                // Radial: centre and radii relative to the shape's box.
                RadialGradientBrush radialBrush = new RadialGradientBrush();
                radialBrush.Center = new Point(x / width, y / height);
                radialBrush.GradientOrigin = radialBrush.Center;
                radialBrush.RadiusX = r1 / width;
                radialBrush.RadiusY = r2 / height;
                m_brush = radialBrush;
            }
            else
            {
                Point startPoint;
                Point endPoint;
                if (type == "w")
                {
                    LinearGradientHelper.ComputePointsFromTop(width, height, x, y, r1, r2, ReadCorner(attributes), out startPoint, out endPoint);
                }
                else
                {
                    LinearGradientHelper.ComputePoints(width, height, x, y, r1, r2, ReadCorner(attributes), out startPoint, out endPoint);
                }
                LinearGradientBrush linearBrush = new LinearGradientBrush();
                linearBrush.StartPoint = startPoint;
                linearBrush.EndPoint = endPoint;
                m_brush = linearBrush;
            }
        }

        private static double ReadDouble(Dictionary<string, string> attributes, string key)
        {
            if (attributes.ContainsKey(key))
            {
                return Convert.ToDouble(attributes[key], CultureInfo.InvariantCulture);
            }
            return 0;
        }

        private static CornerOrigin ReadCorner(Dictionary<string, string> attributes)
        {
            if (attributes.ContainsKey("co"))
            {
                switch (attributes["co"])
                {
                    case "tr":
                        return CornerOrigin.TopRight;
                    case "bl":
                        return CornerOrigin.BottomLeft;
                    case "br":
                        return CornerOrigin.BottomRight;
                }
            }
            return CornerOrigin.TopLeft;
        }

        /// <summary>
        /// Adds one stop; stops are kept in the order they come.
        /// </summary>
        public void AddBrushStopPoint(Dictionary<string, string> attributes)
        {
            GradientStop stop = new GradientStop();
            stop.Offset = ReadDouble(attributes, "o");
            byte alpha = 255;
            if (attributes.ContainsKey("a"))
            {
                alpha = (byte)(255 * Convert.ToDouble(attributes["a"], CultureInfo.InvariantCulture));
            }
            if (attributes.ContainsKey("c"))
            {
                byte[] color = Util.parseColorAttribute(attributes["c"]);
                stop.Color = Color.FromArgb(alpha, color[0], color[1], color[2]);
            }
            m_brush.GradientStops.Add(stop);
        }

        public string BrushId
        {
            get { return m_brushId; }
        }

        public Brush Brush
        {
            get { return m_brush; }
        }
    }
}
