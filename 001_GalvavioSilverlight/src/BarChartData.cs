/*
 * Acts as a container chart: GetVisualElement asks each child in m_children for its visual
 * elements with the same PluginsBridge and joins them, in child order, into one flat list, and the
 * IChart legend method adds nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Documents;

namespace Galvavio.Silverlight
{
    public class BarChartData : ObjectData, IChart
    {
        public BarChartData(int dataId) 
        {
            ID = dataId;
        }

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
