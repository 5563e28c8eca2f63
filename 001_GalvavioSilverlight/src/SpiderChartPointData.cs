using System;
using System.Collections.Generic;
using System.Windows;
using System.Globalization;
using System.Windows.Controls;
namespace Galvavio.Silverlight
{
    /// <summary>
    /// SpiderChartPointData Object implements a specific value in a SpiderChart.
    /// </summary>
    public class SpiderChartPointData : ObjectData
    {
        /// <summary>
        /// Value of the point.
        /// </summary>
        private double m_value;

        /// <summary>
        /// Reference to an Axis Id, this point also represents a value on the specific axis.
        /// </summary>
        private string m_axisId = string.Empty;

        /// <summary>
        /// SpiderChartPointData constructor.
        /// </summary>
        /// <param name="dataId">ID of the SpiderChartAxisData instance.</param>
        /// <param name="attributes">Dictionary containing all the attributes of this object.</param>
        public SpiderChartPointData(int dataId, Dictionary<string, string> attributes)
        {
            // Here the id attribute names the axis this point belongs to; it is not the numeric ID
            // of this item.
            this.ID = dataId;
            if (attributes.ContainsKey("id"))
            {
                m_axisId = attributes["id"];
            }
            // A point with no v attribute keeps the value 0. Invariant culture so a decimal point
            // parses the same on every locale.
            if (attributes.ContainsKey("v"))
            {
                m_value = Convert.ToDouble(attributes["v"], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Getter for AxisID
        /// </summary>
        public string AxisId
        {
            get
            {
                return m_axisId;
            }
        }

        /// <summary>
        /// Getter for Value.
        /// </summary>
        public double Value 
        { 
            get 
            { 
                return m_value; 
            } 
        }

        /// <summary>
        /// Returns a list of generated UIElements for this ObjectData.
        /// </summary>
        /// <param name="pluginsBridge">List of plugins registered</param>
        /// <returns>List of generated UIElements for this ObjectData.</returns>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // Points produce no elements of their own; their axis id and value are only read by
            // other code, so this is always empty.
            return new List<UIElement>();
        }
    }
}
