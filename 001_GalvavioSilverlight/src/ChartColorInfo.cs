namespace Galvavio.Silverlight
{
    /// <summary>
    /// Colour key of one chart shape: the id of its gradient fill brush ("fib") and the text of its
    /// solid fill colour ("fi"); either is empty when the shape has none.
    /// </summary>
    public class ChartColorInfo
    {
        public string gradientFillId;
        public string solidFillColor;

        public ChartColorInfo(string gradientFillId, string solidFillColor)
        {
            this.gradientFillId = gradientFillId;
            this.solidFillColor = solidFillColor;
        }
    }
}
