/*
 * Turns a pie chart into drawable elements by joining, in child order, the element lists that each
 * child builds through the plugins bridge.
 */
using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Pie chart, &lt;chart t="pie"&gt;, holding its slices (&lt;chart-element t="s"&gt;).
    /// </summary>
    public class PieChartData : ObjectData, IChart
    {
        public PieChartData(int dataId)
        {
            ID = dataId;
        }

        /// <summary>
        /// The chart itself gets no CustomizeObjectData call and adds no element of its own, so a
        /// chart with no children yields an empty list.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            List<UIElement> retVal = new List<UIElement>();
            foreach (ObjectData child in m_children)
            {
                retVal.AddRange(child.GetVisualElement(pluginsBridge));
            }

            return retVal;
        }

        public void AddLegendForChartElements(LegendChartData legendChartData)
        {
        }
    }
}
