/*
 * Defines four named display-mode values, numbered 0 to 3 in declaration order.
 */
namespace Galvavio.Silverlight
{
	public enum displayModeEnum
	{
		onePage,
		allPages,
		bookPages,
		thumbPages
	}
}
