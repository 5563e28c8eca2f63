/*
 * Holds parsed drawing data for spider chart series, plain points, ellipses and table cells. Each
 * type turns its string attributes into values and produces UI elements on request. Constructors
 * read numbers with the invariant culture and leave a field at its default when its key is
 * missing. The series and the table cell walk their children and collect whatever those return.
 * The ellipse and the cell hand themselves to the PluginsBridge, which may customize the object
 * and builds the actual element, while a point contributes no element at all.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Spider chart serie class
    /// </summary>
    public class SpiderChartSerieData : ObjectData, IChart
    {
        /// <summary>
        /// Spider point children are kept here instead of in the inherited children list, so
        /// GetVisualElement below never renders them; they are reachable only through the PointData
        /// property.
        /// </summary>
        List<SpiderChartPointData> m_pointData = new List<SpiderChartPointData>();

        public SpiderChartSerieData(int dataId)
        {
            ID = dataId;
        }

        /// <summary>
        /// Flattens the elements of every child in the inherited children list, in child order; an
        /// empty child list yields an empty list.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            List<UIElement> visualElemenList = new List<UIElement>();
            foreach (ObjectData child in m_children)
            {
                foreach (UIElement element in child.GetVisualElement(pluginsBridge))
                {
                    visualElemenList.Add(element);
                }
            }
            return visualElemenList;
        }

        public override void AddChildren(ObjectData child)
        {
            // Matches the exact simple type name, so a subclass of SpiderChartPointData would fall
            // through to the base list instead.
            if (child.getObjectType.Name == "SpiderChartPointData")
            {
                m_pointData.Add((SpiderChartPointData)child);
            }
            else
            {
                base.AddChildren(child);
            }
        }

        public List<SpiderChartPointData> PointData
        {
            get { return m_pointData; }
        }

        public void AddLegendForChartElements(LegendChartData legendChartData)
        {
        }
    }

    public class PointData : ObjectData
    {
        double m_x;

        double m_y;

        /// <summary>
        /// Both x and y must be present; if either is missing, both coordinates stay 0. The
        /// invariant culture makes "1.5" parse the same under every locale.
        /// </summary>
        public PointData(Dictionary<string, string> attributes)
        {
            if (attributes.ContainsKey("x") && attributes.ContainsKey("y"))
            {
                m_x = Convert.ToDouble(attributes["x"], System.Globalization.CultureInfo.InvariantCulture);
                m_y = Convert.ToDouble(attributes["y"], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A point carries coordinates only and produces no element itself.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            return new List<UIElement>();
        }

        #region public properties
        public double X
        {
            get { return m_x; }
        }

        public double Y
        {
            get { return m_y; }
        }
        #endregion
    }

    public class EllipseData : ObjectData
    {
        double m_centerX;

        double m_centerY;

        double m_radiusX;

        double m_radiusY;

        double m_strokeWidth;

        /// <summary>
        /// Built from the "sda" attribute by Util.getDashArray; stays null when the attribute is
        /// absent.
        /// </summary>
        DoubleCollection m_strokeDash;

        Brush m_fill;

        Brush m_stroke;

        /// <summary>
        /// Clip source assigned by the parser after construction; it is resolved into m_clip only
        /// at render time.
        /// </summary>
        ObjectData m_clipData;

        string gradientFillId = string.Empty;

        string solidFillColor = string.Empty;

        System.Windows.Media.Geometry m_clip;

        /// <summary>
        /// Every attribute is optional. The order of the blocks matters: "fo" and "so" only change
        /// an opacity if "fi" or "st" already made a brush, and "fib" and "stb" come last, so a
        /// brush from the resource map replaces any solid one. Even then, solidFillColor keeps the
        /// "fi" text.
        /// </summary>
        public EllipseData(Dictionary<string, string> attributes, int dataId, Dictionary<string, SilverlightBrush> brushResourceMap)
        {
            ID = dataId;

            if (attributes.ContainsKey("cx") && attributes.ContainsKey("cy"))
            {
                m_centerX = Convert.ToDouble(attributes["cx"], System.Globalization.CultureInfo.InvariantCulture);
                m_centerY = Convert.ToDouble(attributes["cy"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("rx") && attributes.ContainsKey("ry"))
            {
                m_radiusX = Convert.ToDouble(attributes["rx"], System.Globalization.CultureInfo.InvariantCulture);
                m_radiusY = Convert.ToDouble(attributes["ry"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("sw"))
            {
                m_strokeWidth = Convert.ToDouble(attributes["sw"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("sda"))
            {
                m_strokeDash = Util.getDashArray(attributes["sda"]);
            }

            if (attributes.ContainsKey("tr"))
            {
                // Only the matrix of the parsed transform is kept.
                m_transform = Util.parseTransformAttribute(attributes["tr"]).Matrix;
            }

            if (attributes.ContainsKey("fi"))
            {
                solidFillColor = attributes["fi"];
                // The parsed bytes are used as red, green and blue; alpha is fixed at 255, and
                // transparency is carried by the brush opacity instead.
                byte[] color = Util.parseColorAttribute(attributes["fi"]);
                m_fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, color[0], color[1], color[2]));
            }

            if (attributes.ContainsKey("fo") && m_fill != null)
            {
                m_fill.Opacity = Convert.ToDouble(attributes["fo"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("st"))
            {
                byte[] color = Util.parseColorAttribute(attributes["st"]);
                m_stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, color[0], color[1], color[2]));
            }

            if (attributes.ContainsKey("so") && m_stroke != null)
            {
                m_stroke.Opacity = Convert.ToDouble(attributes["so"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("fib"))
            {
                gradientFillId = attributes["fib"];
                // The id must already be in the map, which the parser fills at the end tag of the
                // matching brush element; an unknown id throws KeyNotFoundException.
                m_fill = brushResourceMap[attributes["fib"]].Brush;
            }

            if (attributes.ContainsKey("stb"))
            {
                m_stroke = brushResourceMap[attributes["stb"]].Brush;
            }
        }                

        /// <summary>
        /// Lets the bridge customize this object first, then resolves the clip data into a
        /// geometry, so Clip is set before the ellipse itself goes to the bridge to build its
        /// element. Events are attached only when the bridge's RegisterEventsForEllipse flag is
        /// set. The returned list always has exactly one entry.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            pluginsBridge.CustomizeObjectData(this);
            m_clip = (System.Windows.Media.Geometry)pluginsBridge.GetVisualElement(m_clipData);
            UIElement visualElementData = (UIElement)pluginsBridge.GetVisualElement(this);
            if (pluginsBridge.RegisterEventsForEllipse)
            {
                pluginsBridge.AddEventsToVisualElement(visualElementData);
            }
            List<UIElement> visualElemenList = new List<UIElement>();
            visualElemenList.Add(visualElementData);
            return visualElemenList;
        }

        #region public properties

        public ObjectData ClipData
        {
            get { return m_clipData; }
            set { m_clipData = value; }
        }

        public System.Windows.Media.Geometry Clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public double CenterX
        {
            get { return m_centerX; }
            set { m_centerX = value; }
        }

        public double CenterY
        {
            get { return m_centerY; }
            set { m_centerY = value; }
        }

        public double RadiusX
        {
            get { return m_radiusX; }
            set { m_radiusX = value; }
        }

        public double RadiusY
        {
            get { return m_radiusY; }
            set { m_radiusY = value; }
        }

        public Matrix Transform
        {
            get { return m_transform; }
            set { m_transform = value; }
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
        /// The "fib" id, or empty when the fill did not come from the brush map.
        /// </summary>
        public string GradientFillId
        {
            get { return gradientFillId; }
        }

        /// <summary>
        /// The raw "fi" text, or empty when no solid fill was given.
        /// </summary>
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

    public class TableCellData : TableElementData
    {
        public TableCellData(Dictionary<string, string> attributes, int dataId) : base(attributes, dataId) { }

        /// <summary>
        /// Concatenates the Text of direct TextData children in child order. Nested text and other
        /// children are ignored, and a cell without text gives an empty string.
        /// </summary>
        public string GetCellText()
        {
            string result = string.Empty;

            foreach (ObjectData objectData in m_children)
            {
                if (objectData.getObjectType.Name == "TextData")
                {
                    result += ((TextData)objectData).Text;
                }
            }

            return result;
        }

        /// <summary>
        /// Children's elements come first, and the cell's own element is appended last, only when
        /// the bridge returned one.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            pluginsBridge.CustomizeObjectData(this);
            UIElement visualElementData = (UIElement)pluginsBridge.GetVisualElement(this);
            pluginsBridge.AddEventsToVisualElement(visualElementData);
            List<UIElement> visualElemenList = new List<UIElement>();
            foreach (ObjectData child in m_children)
            {
                visualElemenList.AddRange(child.GetVisualElement(pluginsBridge));
            }
            if (visualElementData != null)
            {
                visualElemenList.Add(visualElementData);
            }
            return visualElemenList;
        }
    }
}
