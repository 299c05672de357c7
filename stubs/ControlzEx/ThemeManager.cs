// Stand-in for ControlzEx.Theming's ThemeManager and Theme (the registry does not serve ControlzEx): a fixed list
// of Light/Dark themes in a few accents; changing the theme writes the accent and base brushes into the
// application's resources, where DynamicResource and TryFindResource pick them up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ControlzEx.Theming
{
    /// <summary>One base colour ("Light"/"Dark") combined with one accent colour ("Green", ...).</summary>
    public class Theme
    {
        internal Theme(string baseColorScheme, string colorScheme, Color accentColor)
        {
            BaseColorScheme = baseColorScheme;
            ColorScheme = colorScheme;
            AccentColor = accentColor;
            Name = baseColorScheme + "." + colorScheme;

            var showcase = new SolidColorBrush(accentColor);
            showcase.Freeze();
            ShowcaseBrush = showcase;
        }

        /// <summary>"Base.Accent", e.g. "Dark.Green".</summary>
        public string Name { get; }

        /// <summary>"Light" or "Dark".</summary>
        public string BaseColorScheme { get; }

        /// <summary>The accent name, e.g. "Green".</summary>
        public string ColorScheme { get; }

        /// <summary>A brush of the accent colour, for theme pickers.</summary>
        public Brush ShowcaseBrush { get; }

        internal Color AccentColor { get; }
    }

    /// <summary>Keys of the brushes the theme manager writes; Controls.xaml holds their defaults (Light.Blue).</summary>
    internal static class ThemeBrushKeys
    {
        public const string Accent = "MahApps.Brushes.Accent";
        public const string Accent3 = "MahApps.Brushes.Accent3";
        public const string Accent4 = "MahApps.Brushes.Accent4";
        public const string Background = "MahApps.Brushes.ThemeBackground";
        public const string Foreground = "MahApps.Brushes.ThemeForeground";
    }

    public class ThemeManager
    {
        private const string DefaultThemeName = "Light.Blue";

        private readonly List<Theme> themes = new List<Theme>();
        private Theme currentTheme;

        private ThemeManager()
        {
            var accents = new[]
            {
                new KeyValuePair<string, Color>("Blue", Color.FromRgb(0x1B, 0xA1, 0xE2)),
                new KeyValuePair<string, Color>("Green", Color.FromRgb(0x60, 0xA9, 0x17)),
                new KeyValuePair<string, Color>("Orange", Color.FromRgb(0xFA, 0x68, 0x00)),
                new KeyValuePair<string, Color>("Purple", Color.FromRgb(0x76, 0x4E, 0xC8)),
                new KeyValuePair<string, Color>("Red", Color.FromRgb(0xE5, 0x14, 0x00)),
            };
            foreach (string baseColor in new[] { "Light", "Dark" })
            {
                foreach (KeyValuePair<string, Color> accent in accents)
                {
                    themes.Add(new Theme(baseColor, accent.Key, accent.Value));
                }
            }
        }

        public static ThemeManager Current { get; } = new ThemeManager();

        public IReadOnlyList<Theme> Themes
        {
            get { return themes; }
        }

        /// <summary>Applies the theme named "Base.Accent"; returns it, or null (and changes nothing) if unknown.</summary>
        public Theme ChangeTheme(FrameworkElement target, string themeName)
        {
            Theme theme = themes.FirstOrDefault(t => string.Equals(t.Name, themeName, StringComparison.OrdinalIgnoreCase));
            if (theme == null)
            {
                return null;
            }

            ResourceDictionary resources = Application.Current != null ? Application.Current.Resources : target?.Resources;
            if (resources != null)
            {
                bool dark = theme.BaseColorScheme == "Dark";
                resources[ThemeBrushKeys.Accent] = FrozenBrush(theme.AccentColor, 0xFF);
                resources[ThemeBrushKeys.Accent3] = FrozenBrush(theme.AccentColor, 0x99);
                resources[ThemeBrushKeys.Accent4] = FrozenBrush(theme.AccentColor, 0x59);
                resources[ThemeBrushKeys.Background] = FrozenBrush(dark ? Color.FromRgb(0x25, 0x25, 0x25) : Colors.White, 0xFF);
                resources[ThemeBrushKeys.Foreground] = FrozenBrush(dark ? Colors.White : Colors.Black, 0xFF);
            }

            currentTheme = theme;
            return theme;
        }

        /// <summary>Keeps the base colour in force and changes the accent.</summary>
        public Theme ChangeThemeColorScheme(FrameworkElement target, string colorScheme)
        {
            return ChangeTheme(target, DetectTheme(target).BaseColorScheme + "." + colorScheme);
        }

        /// <summary>Keeps the accent in force and changes the base colour ("Light"/"Dark").</summary>
        public Theme ChangeThemeBaseColor(FrameworkElement target, string baseColorScheme)
        {
            return ChangeTheme(target, baseColorScheme + "." + DetectTheme(target).ColorScheme);
        }

        /// <summary>The theme last applied, or the default one (Light.Blue, as in Controls.xaml).</summary>
        public Theme DetectTheme(FrameworkElement target)
        {
            return currentTheme ?? themes.First(t => t.Name == DefaultThemeName);
        }

        private static SolidColorBrush FrozenBrush(Color color, byte alpha)
        {
            var brush = new SolidColorBrush(Color.FromArgb(alpha, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }
    }
}
