/*
 * Holds one menu entry for an accent color: its name, border and fill brushes, and raw Color.
 */
using System.Windows.Media;

namespace Smart_Switch
{
    public class AccentColorMenuData
    {
        public string ColorName { get; set; }
        public Brush BorderColorBrush { get; set; }
        public Brush ColorBrush { get; set; }

        public Color onlyColor { get; set; }
    }
}
