using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Cubic Bezier segment of a path or clip: &lt;cu x1 y1 x2 y2 x3 y3/&gt; (two control points and
    /// the end point). Each point is read only when both its coordinates exist, otherwise it stays
    /// at (0, 0).
    /// </summary>
    public class CurveData : ObjectData
    {
        private Point m_point1;
        private Point m_point2;
        private Point m_point3;

        public CurveData(Dictionary<string, string> attributes)
        {
            m_point1 = ReadPoint(attributes, "x1", "y1");
            m_point2 = ReadPoint(attributes, "x2", "y2");
            m_point3 = ReadPoint(attributes, "x3", "y3");
        }

        private static Point ReadPoint(Dictionary<string, string> attributes, string x, string y)
        {
            if (attributes.ContainsKey(x) && attributes.ContainsKey(y))
            {
                return new Point(Convert.ToDouble(attributes[x], CultureInfo.InvariantCulture), Convert.ToDouble(attributes[y], CultureInfo.InvariantCulture));
            }
            return new Point();
        }

        /// <summary>
        /// Like PointData, a segment is drawn by its path, not on its own.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            return new List<UIElement>();
        }

        public Point Point1
        {
            get { return m_point1; }
        }

        public Point Point2
        {
            get { return m_point2; }
        }

        public Point Point3
        {
            get { return m_point3; }
        }
    }
}
