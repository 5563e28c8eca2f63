namespace Galvavio.Silverlight
{
    /// <summary>
    /// Common contract of the chart nodes (chart containers and chart elements).
    /// </summary>
    public interface IChart
    {
        /// <summary>
        /// Add legend for chart elements
        /// </summary>
        /// <param name="legendChartData">Legend Chart Data</param>
        void AddLegendForChartElements(LegendChartData legendChartData);
    }
}
