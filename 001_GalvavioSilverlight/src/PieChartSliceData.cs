using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Slice of a pie chart, &lt;chart-element t="s"&gt;: its shapes draw the slice and give its
    /// colours.
    /// </summary>
    public class PieChartSliceData : ObjectData, IChart
    {
        private LegendChartItemData m_legend;
        private List<ChartColorInfo> colorInfoList = new List<ChartColorInfo>();

        public PieChartSliceData(int dataId)
        {
            ID = dataId;
        }

        /// <summary>
        /// Every child is kept and drawn; each shape child also adds one colour entry, in the
        /// order the shapes arrive, as in BarChartElement and LineChartElement.
        /// </summary>
        public override void AddChildren(ObjectData child)
        {
            base.AddChildren(child);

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
        /// Visuals are concatenated in child order, so later children are drawn on top.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            List<UIElement> list = new List<UIElement>();
            foreach (ObjectData objData in m_children)
            {
                list.AddRange(objData.GetVisualElement(pluginsBridge));
            }
            return list;
        }

        /// <summary>
        /// Legend item of the same colour, linked by SaxParser when the chart-root closes.
        /// </summary>
        public LegendChartItemData Legend
        {
            get { return m_legend; }
            set { m_legend = value; }
        }

        /// <summary>
        /// Colour keys of the shapes of this element.
        /// </summary>
        public List<ChartColorInfo> ColorInfoList
        {
            get { return colorInfoList; }
        }

        public void AddLegendForChartElements(LegendChartData legendChartData)
        {
        }
    }
}
