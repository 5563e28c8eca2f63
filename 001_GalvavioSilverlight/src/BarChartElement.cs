using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.DataVisualization.Charting;

namespace Galvavio.Silverlight
{
	/// <summary>
	/// Represents Bar Chart's element in visualizer file
	/// </summary>
    public class BarChartElement : ObjectData, IChart
    {
        private LegendChartItemData legend;
        private ChartDataPoint barChartDataPoint;
        private List<ChartColorInfo> colorInfoList = new List<ChartColorInfo>();

		/// <summary>
		/// Construct Bar chart element fr dataId
		/// </summary>
		/// <param name="dataId">Data Id</param>
        public BarChartElement(int dataId)
        {
            ID = dataId;
        }

		/// <summary>
		/// [Property] Chart element's barChartDataPoint
		/// </summary>
        public ChartDataPoint BarChartDataPoint 
        {
            get
            {
                return this.barChartDataPoint;
            }
        }

        /// <summary>
        /// If child is "ChartDataPoint", then add to barChartDataPoint otherwise, call parent add child and save color info(color info list)
        /// </summary>
        public override void AddChildren(ObjectData child)
        {
            // A bar element holds a single data point, so a later ChartDataPoint child replaces
            // the earlier one.
            if (child.getObjectType.Name == "ChartDataPoint")
            {
                this.barChartDataPoint = (ChartDataPoint)child;
                return;
            }
            
            // Only non-data-point children become part of the visual tree.
            base.AddChildren(child);

            // Shape children add one colour entry each, in the order they arrive, mirroring
            // LineChartElement.
            if (child.getObjectType.Name == "PathData")
            {
                colorInfoList.Add(new ChartColorInfo(((PathData)child).GradientFillId, ((PathData)child).SolidFillColor));
            }
            if (child.getObjectType.Name == "RectangleData")
            {
                colorInfoList.Add(new ChartColorInfo(((RectangleData)child).GradientFillId, ((RectangleData)child).SolidFillColor));
            }
            if (child.getObjectType.Name == "EllipseData")
            {
                colorInfoList.Add(new ChartColorInfo(((EllipseData)child).GradientFillId, ((EllipseData)child).SolidFillColor));
            }
            if (child.getObjectType.Name == "LineData")
            {
                colorInfoList.Add(new ChartColorInfo(((LineData)child).GradientFillId, ((LineData)child).SolidFillColor));
            }
        }

		/// <summary>
		/// Get the visual elements of this class including all children.
		/// </summary>
		/// <param name="pluginsBridge">Plugins Bridge</param>
		/// <returns>Visual Elements</returns>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // Visuals are concatenated in child order, so later children are drawn on top.
            List<UIElement> list = new List<UIElement>();

            foreach (ObjectData objData in m_children)
            {
                foreach (UIElement element in objData.GetVisualElement(pluginsBridge))
                {
                    list.Add(element);
                }
            }

            return list;
        }

		/// <summary>
		/// [Property] Legend
		/// </summary>
        public LegendChartItemData Legend
        {
            get 
            {
                return this.legend;
            }

            set
            {
                this.legend = value;
            }
        }

		/// <summary>
		/// [Property] Color Info List
		/// </summary>
        public List<ChartColorInfo> ColorInfoList
        {
            get
            {
                return this.colorInfoList;
            }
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
