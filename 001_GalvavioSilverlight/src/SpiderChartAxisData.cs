using System.Collections.Generic;
using System.Windows;
namespace Galvavio.Silverlight
{
    /// <summary>
    /// SpiderChartAxisData objet that represents a specific axis in SpiderChart.
    /// </summary>
    public class SpiderChartAxisData : ObjectData, IChart
    {
        /// <summary>
        /// Axis unique ID.
        /// </summary>
        private string m_axisId = string.Empty;
        /// <summary>
        /// SpiderChartAxisData constructor.
        /// </summary>
        /// <param name="dataId">ID of the SpiderChartAxisData instance.</param>
        /// <param name="attributes">Dictionary containing all the attributes of this object.</param>
        public SpiderChartAxisData(int dataId, Dictionary<string, string> attributes)
        {
            // With no id attribute, the axis id stays empty, and points with no id of their own
            // would refer to it.
            if (attributes.ContainsKey("id"))
            {
                m_axisId = attributes["id"];
            }
            this.ID = dataId;
        }

        /// <summary>
        /// Returns a list of generated UIElements for this ObjectData.
        /// </summary>
        /// <param name="pluginsBridge">Has references to all registered plugins.</param>
        /// <returns>A list of generated UyIELements for this ObjectData.</returns>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // The axis draws nothing itself; it only gathers elements from its children in child
            // order, and returns an empty list when it has none.
            List<UIElement> list = new List<UIElement>();
            foreach (ObjectData current in this.m_children)
            {
                list.AddRange(current.GetVisualElement(pluginsBridge));
            }
            return list;
        }

        /// <summary>
        /// Getter for the AxisID
        /// </summary>
        public string AxisId { get { return m_axisId; } }

        /// <summary>
        /// A spider chart axis adds no legend entries.
        /// </summary>
        /// <param name="legendChartData">The LegendChartData object of the chart.</param>
        public void AddLegendForChartElements(LegendChartData legendChartData)
        {
        }
    }
}
