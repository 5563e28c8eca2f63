/*
 * An ObjectData kind with no visual output: GetVisualElement returns null instead of a list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Galvavio.Silverlight
{
	public class CloseData:ObjectData
	{
		public CloseData()
		{
	
		}
		public override List<UIElement> GetVisualElement (PluginsBridge pluginsBridge)
		{
            return null;
		}
	}
}
