using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.DataVisualization.Charting;

namespace Galvavio.Silverlight
{
	/// <summary>
	/// Represents area chart data in visualizer file
	/// </summary>
    public class AreaChartData : ObjectData, IChart
    {
		/// <summary>
		/// Constuctor of Area Data chart from data Id
		/// </summary>
		/// <param name="dataId">Data Id</param>
        public AreaChartData(int dataId)
        {
            ID = dataId;
        }

		/// <summary>
		/// Get the visual elements of this class including all children.
		/// </summary>
		/// <param name="pluginsBridge">PlugIns Bridge</param>
		/// <returns>VisualElements</returns>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // Unlike the line and bar elements, every child is rendered here, with no data point
            // or colour bookkeeping.
            List<UIElement> list = new List<UIElement>();

            foreach (ObjectData objData in m_children)
            {
                // Child visuals are appended in order, so the last child ends up topmost.
                list.AddRange(objData.GetVisualElement(pluginsBridge));
            }

            return list;
        }

		/// <summary>
		/// Add legend for chart elements
		/// </summary>
		/// <param name="legendChartData">Legend Chart Data</param>
        public void AddLegendForChartElements(LegendChartData legendChartData)
        {
        }
    }
}
