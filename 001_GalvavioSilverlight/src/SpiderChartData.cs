using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Spider chart, &lt;chart t="spider"&gt;, holding its axes (t="sa") and series (t="ss"); their
    /// shapes draw the chart, the points (t="sd") only carry the values.
    /// </summary>
    public class SpiderChartData : ObjectData, IChart
    {
        public SpiderChartData(int dataId)
        {
            ID = dataId;
        }

        /// <summary>
        /// Flattens the visuals of every child in m_children order into one list. A chart with no
        /// children yields an empty list and never null.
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
