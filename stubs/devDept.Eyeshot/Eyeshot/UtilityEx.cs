// Stand-in for Eyeshot's devDept.Eyeshot.UtilityEx: the font helper the project calls.
namespace devDept.Eyeshot
{
    public static class UtilityEx
    {
        public static System.Drawing.Font GetFont(System.Windows.Media.FontFamily family, System.Windows.FontStyle style, System.Windows.FontWeight weight, double size)
        {
            var s = System.Drawing.FontStyle.Regular;
            if (style == System.Windows.FontStyles.Italic) s |= System.Drawing.FontStyle.Italic;
            if (weight.ToOpenTypeWeight() >= 600) s |= System.Drawing.FontStyle.Bold;
            return new System.Drawing.Font(family.Source, (float)size, s);
        }
    }
}
