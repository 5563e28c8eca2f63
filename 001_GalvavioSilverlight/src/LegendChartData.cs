/*
 * Node for a chart legend container, whose children are the legend items. Its visuals are those of
 * its children, merged in order, and its legend hook leaves it unchanged.
 */
using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Legend of a chart, &lt;chart t="legend"&gt;, holding its items (&lt;chart-element
    /// t="l"&gt;).
    /// </summary>
    public class LegendChartData : ObjectData, IChart
    {
        public LegendChartData(int dataId)
        {
            ID = dataId;
        }

        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            List<UIElement> retVal = new List<UIElement>();
            // Children draw in the order they were added, so the item shapes keep their document
            // order.
            foreach (ObjectData child in m_children)
            {
                retVal.AddRange(child.GetVisualElement(pluginsBridge));
            }

            return retVal;
        }

        /// <summary>
        /// Returns at once and changes nothing.
        /// </summary>
        public void AddLegendForChartElements(LegendChartData legendChartData)
        {
        }
    }
}
