// Stand-in for MahApps.Metro's MetroWindow, WindowCommands, FlyoutsControl and Flyout (the registry does not serve
// MahApps.Metro): a plain Window whose code-built template shows RightWindowCommands in a strip at the top right
// and lays the Flyouts over the content, each at the right edge while IsOpen.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using ControlzEx.Theming;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// This stub is a plain Window that keeps the system title bar and frame. MahApps' MetroWindow
    /// draws its own title bar and window buttons through a custom window chrome.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(
            nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow),
            new PropertyMetadata(null, OnPartChanged));

        public static readonly DependencyProperty FlyoutsProperty = DependencyProperty.Register(
            nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow),
            new PropertyMetadata(null, OnPartChanged));

        public MetroWindow()
        {
            Template = CreateTemplate();

            // Follow the theme brushes when the application has them (Controls.xaml, ThemeManager).
            if (TryFindResource(ThemeBrushKeys.Background) != null)
            {
                SetResourceReference(BackgroundProperty, ThemeBrushKeys.Background);
            }
            if (TryFindResource(ThemeBrushKeys.Foreground) != null)
            {
                SetResourceReference(ForegroundProperty, ThemeBrushKeys.Foreground);
            }
        }

        public WindowCommands RightWindowCommands
        {
            get { return (WindowCommands)GetValue(RightWindowCommandsProperty); }
            set { SetValue(RightWindowCommandsProperty, value); }
        }

        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                IEnumerator content = base.LogicalChildren;
                while (content != null && content.MoveNext())
                {
                    children.Add(content.Current);
                }
                if (RightWindowCommands != null)
                {
                    children.Add(RightWindowCommands);
                }
                if (Flyouts != null)
                {
                    children.Add(Flyouts);
                }
                return children.GetEnumerator();
            }
        }

        private static void OnPartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (MetroWindow)d;
            if (e.OldValue != null)
            {
                window.RemoveLogicalChild(e.OldValue);
            }
            if (e.NewValue != null)
            {
                window.AddLogicalChild(e.NewValue);
            }
        }

        // Border > AdornerDecorator > Grid { DockPanel { commands (top, right), content }, flyouts over both }.
        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetBinding(Border.BackgroundProperty, TemplatedParentBinding(BackgroundProperty));
            border.SetBinding(Border.BorderBrushProperty, TemplatedParentBinding(BorderBrushProperty));
            border.SetBinding(Border.BorderThicknessProperty, TemplatedParentBinding(BorderThicknessProperty));

            var adorner = new FrameworkElementFactory(typeof(AdornerDecorator));
            border.AppendChild(adorner);

            var grid = new FrameworkElementFactory(typeof(Grid));
            adorner.AppendChild(grid);

            var dock = new FrameworkElementFactory(typeof(DockPanel));
            grid.AppendChild(dock);

            var commands = new FrameworkElementFactory(typeof(ContentPresenter));
            commands.SetValue(DockPanel.DockProperty, Dock.Top);
            commands.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            commands.SetBinding(ContentPresenter.ContentProperty, TemplatedParentBinding(RightWindowCommandsProperty));
            dock.AppendChild(commands);

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            dock.AppendChild(content);

            var flyouts = new FrameworkElementFactory(typeof(ContentPresenter));
            flyouts.SetBinding(ContentPresenter.ContentProperty, TemplatedParentBinding(FlyoutsProperty));
            grid.AppendChild(flyouts);

            var template = new ControlTemplate(typeof(MetroWindow));
            template.VisualTree = border;
            return template;
        }

        private static Binding TemplatedParentBinding(DependencyProperty property)
        {
            return new Binding(property.Name) { RelativeSource = RelativeSource.TemplatedParent };
        }
    }

    /// <summary>The buttons shown at the top right of a MetroWindow, in a row.</summary>
    public class WindowCommands : ItemsControl
    {
        static WindowCommands()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }
    }

    /// <summary>Holds a window's Flyouts; they overlap in one cell, each at the right edge.</summary>
    public class FlyoutsControl : ItemsControl
    {
        static FlyoutsControl()
        {
            var panel = new FrameworkElementFactory(typeof(Grid));
            ItemsPanelProperty.OverrideMetadata(typeof(FlyoutsControl), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }
    }

    /// <summary>
    /// Only Right exists here, while MahApps' Position also has Left, Top and Bottom. The Position
    /// property is stored but never read by the layout, and every flyout stays at the right edge
    /// through the HorizontalAlignment its constructor sets.
    /// </summary>
    public enum Position
    {
        Right
    }

    /// <summary>
    /// A panel laid over the window content at the right edge; shown while IsOpen. Its look (header with a close
    /// button) is the default style in Controls.xaml.
    /// </summary>
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(ButtonBase))]
    public class Flyout : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(Flyout), new PropertyMetadata(null));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Right));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly RoutedEvent ClosingFinishedEvent = EventManager.RegisterRoutedEvent(
            nameof(ClosingFinished), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Flyout));

        private ButtonBase closeButton;

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
            HorizontalAlignment = HorizontalAlignment.Right;
        }

        /// <summary>Raised after the flyout has been closed (IsOpen went from true to false).</summary>
        public event RoutedEventHandler ClosingFinished
        {
            add { AddHandler(ClosingFinishedEvent, value); }
            remove { RemoveHandler(ClosingFinishedEvent, value); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (closeButton != null)
            {
                closeButton.Click -= CloseButton_Click;
            }
            base.OnApplyTemplate();
            closeButton = GetTemplateChild("PART_CloseButton") as ButtonBase;
            if (closeButton != null)
            {
                closeButton.Click += CloseButton_Click;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            bool open = (bool)e.NewValue;
            // Visibility flips at once. MahApps' Flyout animates its showing and hiding unless
            // animations are turned off.
            flyout.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            if (!open)
            {
                // The event is raised in the same call that handles IsOpen turning false. MahApps
                // raises ClosingFinished only after the flyout's hide animation has ended.
                flyout.RaiseEvent(new RoutedEventArgs(ClosingFinishedEvent, flyout));
            }
        }
    }
}
