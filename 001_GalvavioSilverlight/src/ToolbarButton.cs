using System.Windows;
using System.Windows.Controls;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Button of the toolbar: Enabled switches it on and off, IsSelected marks the open mode or
    /// panel (bold label).
    /// </summary>
    public class ToolbarButton : Button
    {
        private bool m_isSelected;

        public ToolbarButton()
        {
            Margin = new Thickness(2);
        }

        public bool Enabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                m_isSelected = value;
                FontWeight = value ? FontWeights.Bold : FontWeights.Normal;
            }
        }
    }
}
