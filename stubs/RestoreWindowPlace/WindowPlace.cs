// Stand-in for RestoreWindowPlace, written for this project from the add-in's calls; not the original library.
// The add-in calls new WindowPlace(configFilePath), Register(window, "MainWindow") right after InitializeComponent,
// and Save() from the window's Closing handler. Placements are kept in a small XML file of this stand-in's own:
//   <WindowPlacements><Window Key="MainWindow" Left="10" Top="20" Width="800" Height="600" State="Normal" /></WindowPlacements>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace RestoreWindowPlace
{
    /// <summary>Remembers the position, size and state of windows by key in one file.</summary>
    public class WindowPlace
    {
        private readonly string _filePath;
        private readonly Dictionary<string, Placement> _placements = new Dictionary<string, Placement>(StringComparer.Ordinal);
        private readonly Dictionary<string, Window> _windows = new Dictionary<string, Window>(StringComparer.Ordinal);

        /// <summary>Loads the placements saved in filePath, if that file exists and can be read.</summary>
        public WindowPlace(string filePath)
        {
            _filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            Load();
        }

        /// <summary>
        /// Restores the window's saved placement under key (when there is one that lies on the screen) and remembers
        /// the window so that Save() writes its placement.
        /// </summary>
        public void Register(Window window, string key)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            if (_placements.TryGetValue(key, out var placement))
                Apply(window, placement);

            _windows[key] = window;
            // The placement is taken when the window starts closing, so Save() after the window is closed still
            // writes where it was.
            window.Closing += (s, e) =>
            {
                var closing = Placement.Of(window);
                if (closing != null)
                    _placements[key] = closing;
            };
            window.Closed += (s, e) =>
            {
                if (_windows.TryGetValue(key, out var registered) && ReferenceEquals(registered, window))
                    _windows.Remove(key);
            };
        }

        /// <summary>Writes the placement of every registered window (and the ones loaded for other keys) to the file.</summary>
        public void Save()
        {
            foreach (var pair in _windows)
            {
                var placement = Placement.Of(pair.Value);
                if (placement != null)
                    _placements[pair.Key] = placement;
            }

            var directory = Path.GetDirectoryName(Path.GetFullPath(_filePath));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            var root = new XElement("WindowPlacements",
                _placements.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => new XElement("Window",
                    new XAttribute("Key", p.Key),
                    new XAttribute("Left", Format(p.Value.Left)),
                    new XAttribute("Top", Format(p.Value.Top)),
                    new XAttribute("Width", Format(p.Value.Width)),
                    new XAttribute("Height", Format(p.Value.Height)),
                    new XAttribute("State", p.Value.State.ToString()))));
            new XDocument(root).Save(_filePath);
        }

        private void Load()
        {
            if (!File.Exists(_filePath))
                return;
            try
            {
                var root = XDocument.Load(_filePath).Root;
                if (root == null)
                    return;
                foreach (var element in root.Elements("Window"))
                {
                    var key = (string)element.Attribute("Key");
                    if (key == null)
                        continue;
                    if (!TryParse(element, "Left", out var left) || !TryParse(element, "Top", out var top)
                        || !TryParse(element, "Width", out var width) || !TryParse(element, "Height", out var height))
                        continue;
                    Enum.TryParse((string)element.Attribute("State"), out WindowState state);
                    _placements[key] = new Placement(left, top, width, height, state);
                }
            }
            catch (Exception)
            {
                // An unreadable file is treated as no saved placement; Save() overwrites it.
                _placements.Clear();
            }
        }

        private static void Apply(Window window, Placement placement)
        {
            if (placement.Width > 0 && placement.Height > 0)
            {
                window.Width = placement.Width;
                window.Height = placement.Height;
            }

            // Keep the position only when at least part of the window's top edge lies on the virtual screen,
            // so a window saved on a monitor that is gone does not open out of reach.
            var screenLeft = SystemParameters.VirtualScreenLeft;
            var screenTop = SystemParameters.VirtualScreenTop;
            var screenRight = screenLeft + SystemParameters.VirtualScreenWidth;
            var screenBottom = screenTop + SystemParameters.VirtualScreenHeight;
            var onScreen = placement.Left + Math.Max(placement.Width, 100) > screenLeft + 20
                           && placement.Left < screenRight - 20
                           && placement.Top >= screenTop - 10
                           && placement.Top < screenBottom - 20;
            if (onScreen)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = placement.Left;
                window.Top = placement.Top;
            }

            // A minimised window comes back as a normal one.
            window.WindowState = placement.State == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
        }

        private static bool TryParse(XElement element, string name, out double value)
        {
            value = 0;
            var text = (string)element.Attribute(name);
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                   && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        private static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        private sealed class Placement
        {
            public Placement(double left, double top, double width, double height, WindowState state)
            {
                Left = left;
                Top = top;
                Width = width;
                Height = height;
                State = state;
            }

            public double Left { get; }
            public double Top { get; }
            public double Width { get; }
            public double Height { get; }
            public WindowState State { get; }

            /// <summary>The window's normal bounds and state, or null when it has none to give (closed or never shown).</summary>
            public static Placement Of(Window window)
            {
                var state = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState;
                var bounds = window.RestoreBounds;
                if (!bounds.IsEmpty && bounds.Width > 0 && bounds.Height > 0
                    && !double.IsInfinity(bounds.Left) && !double.IsNaN(bounds.Left))
                    return new Placement(bounds.Left, bounds.Top, bounds.Width, bounds.Height, state);

                double left = window.Left, top = window.Top;
                double width = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
                double height = window.ActualHeight > 0 ? window.ActualHeight : window.Height;
                if (double.IsNaN(left) || double.IsNaN(top) || double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0)
                    return null;
                return new Placement(left, top, width, height, state);
            }
        }
    }
}
