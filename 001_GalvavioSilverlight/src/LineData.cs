/*
 * Holds one parsed straight line: its endpoints, stroke width, transform, fill and stroke brushes,
 * and the two colour keys that LegendChartItemData copies into a ChartColorInfo. The constructor
 * reads the attributes once, in a fixed order in which later brush attributes override earlier
 * ones. GetVisualElement then lets PluginsBridge customize the line, resolves its clip and builds
 * its single element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Straight line: &lt;l x1 y1 x2 y2 sw tr fi fo st so fib stb&gt;. x1/y1 and x2/y2 are the two
    /// endpoints (Left and Right), each pair read only when both exist; stroke, fill and transform
    /// as for paths and ellipses.
    /// </summary>
    public class LineData : ObjectData
    {
        double m_leftX;

        double m_leftY;

        double m_rightX;

        double m_rightY;

        double m_strokeWidth;

        Brush m_fill;

        Brush m_stroke;

        ClipData m_clipData;

        Geometry m_clip;

        /// <summary>
        /// Raw fib text, empty when there is none; read through GradientFillId for legend colour
        /// keys.
        /// </summary>
        string gradientFillId = string.Empty;

        /// <summary>
        /// Raw fi text as written, kept even when fib later replaces the solid brush, so both keys
        /// can be set at once.
        /// </summary>
        string solidFillColor = string.Empty;

        public LineData(Dictionary<string, string> attributes, int dataId, Dictionary<string, SilverlightBrush> brushResourceMap)
        {
            ID = dataId;

            if (attributes.ContainsKey("x1") && attributes.ContainsKey("y1"))
            {
                m_leftX = Convert.ToDouble(attributes["x1"], CultureInfo.InvariantCulture);
                m_leftY = Convert.ToDouble(attributes["y1"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("x2") && attributes.ContainsKey("y2"))
            {
                m_rightX = Convert.ToDouble(attributes["x2"], CultureInfo.InvariantCulture);
                m_rightY = Convert.ToDouble(attributes["y2"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("sw"))
            {
                m_strokeWidth = Convert.ToDouble(attributes["sw"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("tr"))
            {
                m_transform = Util.parseTransformAttribute(attributes["tr"]).Matrix;
            }

            if (attributes.ContainsKey("fi"))
            {
                solidFillColor = attributes["fi"];
                // Only the first three bytes are used, as red, green and blue; alpha is fixed at
                // 255, and any translucency comes from fo.
                byte[] color = Util.parseColorAttribute(attributes["fi"]);
                m_fill = new SolidColorBrush(Color.FromArgb(255, color[0], color[1], color[2]));
            }

            // fo needs a brush from fi and is ignored without one; a later fib brush replaces this
            // one and drops the opacity.
            if (attributes.ContainsKey("fo") && m_fill != null)
            {
                m_fill.Opacity = Convert.ToDouble(attributes["fo"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("st"))
            {
                byte[] color = Util.parseColorAttribute(attributes["st"]);
                m_stroke = new SolidColorBrush(Color.FromArgb(255, color[0], color[1], color[2]));
            }

            // Likewise, so only touches the solid stroke from st, and stb below replaces it.
            if (attributes.ContainsKey("so") && m_stroke != null)
            {
                m_stroke.Opacity = Convert.ToDouble(attributes["so"], CultureInfo.InvariantCulture);
            }

            // Read after fi and fo, so a gradient brush wins; the id must be a key of
            // brushResourceMap, or the indexer throws KeyNotFoundException.
            if (attributes.ContainsKey("fib"))
            {
                gradientFillId = attributes["fib"];
                m_fill = brushResourceMap[attributes["fib"]].Brush;
            }

            if (attributes.ContainsKey("stb"))
            {
                // Same rule as fib: an unknown stb id throws.
                m_stroke = brushResourceMap[attributes["stb"]].Brush;
            }
        }

        /// <summary>
        /// Customized first, then the clip and the element are built from the customized values.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // Customizing comes first, so an add-in's changes to the clip, points or brushes are
            // in place before anything is built.
            pluginsBridge.CustomizeObjectData(this);
            m_clip = (Geometry)pluginsBridge.GetVisualElement(m_clipData);
            // The factory's DependencyObject is cast to UIElement; the list always holds exactly
            // this one entry.
            UIElement visualElementData = (UIElement)pluginsBridge.GetVisualElement(this);
            List<UIElement> visualElemenList = new List<UIElement>();
            visualElemenList.Add(visualElementData);
            return visualElemenList;
        }

        #region public properties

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

        /// <summary>
        /// Endpoint from x1/y1; stays at (0, 0) unless both attributes were present.
        /// </summary>
        public double LeftX
        {
            get { return m_leftX; }
            set { m_leftX = value; }
        }

        public double LeftY
        {
            get { return m_leftY; }
            set { m_leftY = value; }
        }

        /// <summary>
        /// Endpoint from x2/y2, under the same both-or-neither rule.
        /// </summary>
        public double RightX
        {
            get { return m_rightX; }
            set { m_rightX = value; }
        }

        public double RightY
        {
            get { return m_rightY; }
            set { m_rightY = value; }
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

        public string GradientFillId
        {
            get { return gradientFillId; }
        }

        public string SolidFillColor
        {
            get { return solidFillColor; }
        }

        /// <summary>
        /// Read from sw; 0 when the attribute is absent.
        /// </summary>
        public double StrokeWidth
        {
            get { return m_strokeWidth; }
            set { m_strokeWidth = value; }
        }
        #endregion
    }
}
