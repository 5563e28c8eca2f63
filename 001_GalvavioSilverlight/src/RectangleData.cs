/*
 * Reads one rectangle's attributes once, in the constructor, into position, size, stroke, fill and
 * transform fields, then builds its single drawable element through the plugins bridge when asked.
 * Plain colours come from the attributes and gradient brushes from the shared brush map, keyed by
 * id; a gradient replaces the plain brush it overrides. The raw fill colour string and the
 * gradient id are kept as well, so chart elements can key their colours on them. Add-ins may
 * change any public property during customization, which runs before the clip and the element are
 * built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Rectangle: &lt;r x y w h sw sda tr fi fo st so fib stb&gt;. x/y is the top-left corner and w/h
    /// the size, each pair read only when both exist; stroke, fill and transform as for paths and
    /// ellipses (a "fib"/"stb" brush replaces the "fi"/"st" colour).
    /// </summary>
    public class RectangleData : ObjectData
    {
        double m_x;

        double m_y;

        double m_width;

        double m_height;

        double m_strokeWidth;

        DoubleCollection m_strokeDash;

        Brush m_fill;

        Brush m_stroke;

        ClipData m_clipData;

        Geometry m_clip;

        string gradientFillId = string.Empty;

        string solidFillColor = string.Empty;

        public RectangleData(Dictionary<string, string> attributes, int dataId, Dictionary<string, SilverlightBrush> brushResourceMap)
        {
            ID = dataId;

            // Both coordinates or neither: with only x given, X and Y both stay 0. The invariant
            // culture makes "12.5" parse the same in every locale.
            if (attributes.ContainsKey("x") && attributes.ContainsKey("y"))
            {
                m_x = Convert.ToDouble(attributes["x"], CultureInfo.InvariantCulture);
                m_y = Convert.ToDouble(attributes["y"], CultureInfo.InvariantCulture);
            }

            // The same pairing rule applies here: w="30" without h leaves Width and Height at 0.
            if (attributes.ContainsKey("w") && attributes.ContainsKey("h"))
            {
                m_width = Convert.ToDouble(attributes["w"], CultureInfo.InvariantCulture);
                m_height = Convert.ToDouble(attributes["h"], CultureInfo.InvariantCulture);
            }

            // Without sw the stroke width stays 0.
            if (attributes.ContainsKey("sw"))
            {
                m_strokeWidth = Convert.ToDouble(attributes["sw"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("sda"))
            {
                m_strokeDash = Util.getDashArray(attributes["sda"]);
            }

            if (attributes.ContainsKey("tr"))
            {
                // m_transform is inherited from ObjectData, and only the matrix of the parsed
                // transform is kept.
                m_transform = Util.parseTransformAttribute(attributes["tr"]).Matrix;
            }

            if (attributes.ContainsKey("fi"))
            {
                // The raw string is kept as well as the brush, because PieChartSliceData reads it
                // as a colour key.
                solidFillColor = attributes["fi"];
                byte[] color = Util.parseColorAttribute(attributes["fi"]);
                m_fill = new SolidColorBrush(Color.FromArgb(255, color[0], color[1], color[2]));
            }

            // Opacity goes on the brush, not the colour, whose alpha stays 255; fo="0.5" gives
            // Opacity 0.5. Without fi there is no brush, so fo is ignored.
            if (attributes.ContainsKey("fo") && m_fill != null)
            {
                m_fill.Opacity = Convert.ToDouble(attributes["fo"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("st"))
            {
                byte[] color = Util.parseColorAttribute(attributes["st"]);
                m_stroke = new SolidColorBrush(Color.FromArgb(255, color[0], color[1], color[2]));
            }

            if (attributes.ContainsKey("so") && m_stroke != null)
            {
                m_stroke.Opacity = Convert.ToDouble(attributes["so"], CultureInfo.InvariantCulture);
            }

            // This is read after fi and fo, so a gradient replaces the solid brush and loses its
            // fo opacity, while SolidFillColor still holds the fi string. An id missing from the
            // map makes the dictionary lookup throw KeyNotFoundException.
            if (attributes.ContainsKey("fib"))
            {
                gradientFillId = attributes["fib"];
                m_fill = brushResourceMap[attributes["fib"]].Brush;
            }

            // stb overrides the st brush and its so opacity in the same way, but its id is not
            // stored.
            if (attributes.ContainsKey("stb"))
            {
                m_stroke = brushResourceMap[attributes["stb"]].Brush;
            }
        }

        /// <summary>
        /// Customized first, then the clip and the element are built from the customized values.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // Customizing first lets add-ins change ClipData or other properties before they are
            // read below. If the bridge returned something other than a Geometry for the clip
            // data, the cast would throw.
            pluginsBridge.CustomizeObjectData(this);
            m_clip = (Geometry)pluginsBridge.GetVisualElement(m_clipData);
            UIElement visualElementData = (UIElement)pluginsBridge.GetVisualElement(this);
            List<UIElement> visualElemenList = new List<UIElement>();
            visualElemenList.Add(visualElementData);
            return visualElemenList;
        }

        #region public properties

        /// <summary>
        /// The constructor does not set this; it is assigned from outside and read when the element
        /// is built.
        /// </summary>
        public ClipData ClipData
        {
            get { return m_clipData; }
            set { m_clipData = value; }
        }

        public Geometry Clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public double Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public double Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public Brush Stroke
        {
            get { return m_stroke; }
            set { m_stroke = value; }
        }

        public Brush Fill
        {
            get { return m_fill; }
            set { m_fill = value; }
        }

        /// <summary>
        /// Holds an empty string, not null, when the attribute was absent; PieChartSliceData pairs
        /// it with SolidFillColor.
        /// </summary>
        public string GradientFillId
        {
            get { return gradientFillId; }
        }

        public string SolidFillColor
        {
            get { return solidFillColor; }
        }

        public double StrokeWidth
        {
            get { return m_strokeWidth; }
            set { m_strokeWidth = value; }
        }

        public DoubleCollection StrokeDash
        {
            get { return m_strokeDash; }
            set { m_strokeDash = value; }
        }
        #endregion
    }
}
