/*
 * Tag kept on a selectable TextBlock: the object it came from and its reading-order index.
 */
using System.Windows;
using System.Windows.Controls;

namespace Galvavio.Silverlight
{
	public class SelectionInfo
	{
		public ObjectData GeneratingObject;
		public int SelectionIndex;
	}
}
