/*
 * Describes a single point read from "x" and "y" attributes and turns it into one UI element
 * through the plugins bridge.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;

namespace Galvavio.Silverlight
{
    public class SegmentData : ObjectData
    {
        #region private_fields
        private double m_x;
        private double m_y;
        #endregion private_fields

        #region public_methods
        public SegmentData(Dictionary<string, string> attributes)
        {
            // Both attributes must be present; if either is missing, both coordinates stay 0.
            if (attributes.ContainsKey("x") && attributes.ContainsKey("y"))
            {
                // The invariant culture makes "1.5" parse as one and a half under any locale.
                m_x = Convert.ToDouble(attributes["x"], CultureInfo.InvariantCulture);
                m_y = Convert.ToDouble(attributes["y"], CultureInfo.InvariantCulture);
            }
        }

        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // The result is wrapped in a one-item list to match the ObjectData contract.
            UIElement ret = (UIElement)pluginsBridge.GetVisualElement(this);
            List<UIElement> list = new List<UIElement>();
            list.Add(ret);

            return list;
        }
        #endregion public_methods

        #region public_properties
        public double X
        {
            get { return m_x; }
        }

        public double Y
        {
            get { return m_y; }
        }
        #endregion public_properties
    }
}
