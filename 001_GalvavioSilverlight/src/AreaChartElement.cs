using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Element of an area chart, &lt;chart-element t="ae"&gt;: its shapes are drawn, its data
    /// points draw nothing.
    /// </summary>
    public class AreaChartElement : ObjectData, IChart
    {
        public AreaChartElement(int dataId)
        {
            ID = dataId;
        }

        /// <summary>
        /// Flattens the visuals of every child in m_children order into one list. An element with
        /// no children yields an empty list and never null.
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
