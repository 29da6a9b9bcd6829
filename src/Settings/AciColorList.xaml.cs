/*
 * Lists the AutoCAD Color Index numbers 1 to 255 with their colours, as a reference for the color
 * numbers of the layer settings. 1-9 are the named colours, 10-249 run through 24 hues in steps of
 * 15 degrees (each hue at five brightness levels, full and half saturation), 250-255 are greys.
 */
using System.Windows;
using System.Windows.Media;
using LanvoRo.Localization;

namespace LanvoRo.Settings;

public partial class AciColorList : Window
{
    private static readonly byte[][] Named =
    {
        new byte[] { 255, 0, 0 }, new byte[] { 255, 255, 0 }, new byte[] { 0, 255, 0 }, new byte[] { 0, 255, 255 },
        new byte[] { 0, 0, 255 }, new byte[] { 255, 0, 255 }, new byte[] { 255, 255, 255 }, new byte[] { 128, 128, 128 },
        new byte[] { 192, 192, 192 }
    };
    private static readonly double[] Levels = { 1.0, 0.65, 0.5, 0.3, 0.15 };
    private static readonly byte[] Greys = { 51, 80, 105, 130, 190, 255 };

    public AciColorList()
    {
        InitializeComponent();
        Icon = AppConfig.Instance.IconWindow;
        Title = TranslationManager.Translate("Title_AciColors", "AutoCAD Color Index");
        ColorList.ItemsSource = Enumerable.Range(1, 255)
            .Select(i => new { Index = i, Brush = new SolidColorBrush(AciColor(i)) })
            .ToList();
    }

    private static Color AciColor(int index)
    {
        if (index < 10) return Color.FromRgb(Named[index - 1][0], Named[index - 1][1], Named[index - 1][2]);
        if (index >= 250) return Color.FromRgb(Greys[index - 250], Greys[index - 250], Greys[index - 250]);
        double hue = (index - 10) / 10 * 15.0;
        double value = Levels[(index % 10) / 2];
        double saturation = index % 2 == 0 ? 1.0 : 0.5;
        return FromHsv(hue, saturation, value);
    }

    private static Color FromHsv(double hue, double saturation, double value)
    {
        double chroma = value * saturation;
        double x = chroma * (1 - Math.Abs(hue / 60 % 2 - 1));
        double m = value - chroma;
        var (r, g, b) = (int)(hue / 60) switch
        {
            0 => (chroma, x, 0.0),
            1 => (x, chroma, 0.0),
            2 => (0.0, chroma, x),
            3 => (0.0, x, chroma),
            4 => (x, 0.0, chroma),
            _ => (chroma, 0.0, x)
        };
        byte Scale(double c) => (byte)Math.Round((c + m) * 255);
        return Color.FromRgb(Scale(r), Scale(g), Scale(b));
    }
}
