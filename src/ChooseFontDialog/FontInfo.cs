using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace ChooseFontDialog
{
    /// <summary>
    /// The named WPF brushes that a font chooser offers as colours.
    /// </summary>
    public static class FontInfo
    {
        public class NamedBrush
        {
            public NamedBrush(string name, Brush brush)
            {
                Name = name;
                Brush = brush;
            }

            public string Name { get; private set; }
            public Brush Brush { get; private set; }
        }

        /// <summary>
        /// Every brush of System.Windows.Media.Brushes, by its name.
        /// </summary>
        public static readonly NamedBrush[] NamedBrushes = typeof(Brushes)
            .GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Select(p => new NamedBrush(p.Name, (Brush)p.GetValue(null, null)))
            .ToArray();
    }
}
