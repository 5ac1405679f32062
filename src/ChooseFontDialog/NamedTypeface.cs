/*
 * Holds a WPF Typeface that is fixed at construction and derives its display name from
 * TypefaceExtensions.Name on each read.
 */
namespace ChooseFontDialog
{
    using System.Windows.Media;

    public class NamedTypeface
    {
        public NamedTypeface(Typeface typeface)
        {
            this.Typeface = typeface;
        }

        public Typeface Typeface { get; private set; }

        public string Name
        {
            get
            {
                // Not cached: the name is computed again on every access.
                return TypefaceExtensions.Name(this.Typeface);
            }
        }
    }
}
