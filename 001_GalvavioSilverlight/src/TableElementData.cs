/*
 * Base for table parts: reads position, size and transform from attributes and exposes them as
 * values and corner points.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace Galvavio.Silverlight
{
    public class TableElementData : ObjectData
    {
        protected double m_x;
        protected double m_y;
        protected double m_width;
        protected double m_height;

        #region public_methods
        public TableElementData(Dictionary<string, string> attributes, int dataId)
        {
            // The id comes from the caller, not from the attributes.
            ID = dataId;

            // Coordinates and size are each taken only as complete pairs. With just "x", or just
            // "w", both values of that pair stay 0.
            if (attributes.ContainsKey("x") && attributes.ContainsKey("y"))
            {
                m_x = Convert.ToDouble(attributes["x"], CultureInfo.InvariantCulture);
                m_y = Convert.ToDouble(attributes["y"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("w") && attributes.ContainsKey("h"))
            {
                m_height = Convert.ToDouble(attributes["h"], CultureInfo.InvariantCulture);
                m_width = Convert.ToDouble(attributes["w"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("tr"))
            {
                // Sets the transform field inherited from ObjectData, using the Matrix that Util
                // parses from "tr".
                m_transform = Util.parseTransformAttribute(attributes["tr"]).Matrix;
            }
        }

        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // Yields no elements here; TableData and TableRowData override this with real output.
            return null;
        }
        #endregion public_methods

        #region public_properties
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

        public Point TopLeftPoint
        {
            get { return new Point(m_x, m_y); }
        }

        public Point BottomRightPoint
        {
            // Adds size to position, so x 10 with width 5 gives a right edge at 15.
            get { return new Point(m_x + m_width, m_y + m_height); }
        }
        #endregion public_properties
    }
}
