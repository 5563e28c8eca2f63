using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// One value of a chart element: &lt;data-point n="row name" v="value"/&gt;. A missing n stays
    /// empty, a missing v stays 0.
    /// </summary>
    public class ChartDataPoint : ObjectData
    {
        private string m_name = string.Empty;
        private double m_value;

        public ChartDataPoint(Dictionary<string, string> attributes, int dataId)
        {
            ID = dataId;
            if (attributes.ContainsKey("n"))
            {
                m_name = attributes["n"];
            }
            if (attributes.ContainsKey("v"))
            {
                m_value = Convert.ToDouble(attributes["v"], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Data points produce no elements; their name and value are only read by other code.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            return new List<UIElement>();
        }

        public string Name
        {
            get { return m_name; }
        }

        public double Value
        {
            get { return m_value; }
        }
    }
}
