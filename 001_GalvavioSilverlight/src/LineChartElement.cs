using System.Collections.Generic;
using System.Linq;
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
	/// Represents Chart's item in Visualizer file
	/// </summary>
    public class LineChartElement : ObjectData, IChart
    {
        private LegendChartItemData legend;

		/// <summary>
		/// List of data point. Each data point includes row's name and row's value
		/// </summary>
        private List<ChartDataPoint> lineChartDataPoint = new List<ChartDataPoint>();

		/// <summary>
		/// List of color info. Between X1 and X2 axis and row's color.
		/// </summary>
        private List<ChartColorInfo> colorInfoList = new List<ChartColorInfo>();

		/// <summary>
		/// Construct line chart element from data id
		/// </summary>
		/// <param name="dataId">Data Id</param>
        public LineChartElement(int dataId)
        {
            ID = dataId;
        }

        /// <summary>
        /// If chlid is "ChartDataPoint" add to lineChartDataPoint otherwise, call parent add and save colorInfoList.
        /// </summary>
        public override void AddChildren(ObjectData child)
        {
            // Children are routed by the runtime type name, so a subclass of one of these types
            // with another name falls through to the generic branch and adds no colour entry.
            if (child.getObjectType.Name == "ChartDataPoint")
            {
                // Data points are kept apart from m_children, so they never produce visuals in
                // GetVisualElement.
                lineChartDataPoint.Add((ChartDataPoint)child);
                return;
            }
            
            // Every child that is not a data point is rendered, whether or not it also adds a
            // colour entry.
            base.AddChildren(child);

            // Each shape child adds one colour entry in arrival order, so ColorInfoList lines up
            // with the order the shapes were added.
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
		/// Get the visual elements of this class including all children
		/// </summary>
		/// <param name="pluginsBridge">plugin Bridge</param>
		/// <returns>Visual Elements</returns>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            List<UIElement> list = new List<UIElement>();

            // Children are drawn in insertion order, so a shape added later sits above earlier
            // ones.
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
		/// [Property] LineChartDataPoint
		/// </summary>
        public List<ChartDataPoint> GetLineChartDataPoint
        {
            get
            {
                return this.lineChartDataPoint;
            }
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
		/// [Property] colorInfoList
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
