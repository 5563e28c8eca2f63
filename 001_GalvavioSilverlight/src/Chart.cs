using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Root of one chart, &lt;chart-root&gt;, holding its &lt;chart t="..."&gt; containers. When it
    /// closes, SaxParser links its legend items to its pie slices.
    /// </summary>
    public class ChartData : ObjectData
    {
        public ChartData(int dataId)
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
    }
}
