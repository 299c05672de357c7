// Stand-in for MahApps.Metro's ToggleSwitch and NumericUpDown (the registry does not serve MahApps.Metro): plain
// controls with the members the programs use; their looks are the default styles in Controls.xaml.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>An on/off switch with a Header above it and Content beside it; clicking or Space flips IsOn.</summary>
    public class ToggleSwitch : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
            nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOnChanged));

        public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent(
            nameof(Toggled), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ToggleSwitch));

        static ToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }

        /// <summary>Raised whenever IsOn changes, by the user or by code.</summary>
        public event RoutedEventHandler Toggled
        {
            add { AddHandler(ToggledEvent, value); }
            remove { RemoveHandler(ToggledEvent, value); }
        }

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                Point p = e.GetPosition(this);
                if (p.X >= 0 && p.Y >= 0 && p.X <= ActualWidth && p.Y <= ActualHeight)
                {
                    IsOn = !IsOn;
                }
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Space)
            {
                IsOn = !IsOn;
                e.Handled = true;
            }
        }

        private static void OnIsOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var toggleSwitch = (ToggleSwitch)d;
            toggleSwitch.RaiseEvent(new RoutedEventArgs(ToggledEvent, toggleSwitch));
        }
    }

    /// <summary>
    /// A number box: a TextBox (PART_TextBox) with up/down buttons (PART_UpButton, PART_DownButton) that step by 1.
    /// Value is null while the box is empty and is kept within Minimum..Maximum.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_UpButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DownButton", Type = typeof(ButtonBase))]
    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).UpdateText(), CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

        private const double Step = 1;

        private TextBox textBox;
        private ButtonBase upButton;
        private ButtonBase downButton;

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (textBox != null)
            {
                textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            }
            if (upButton != null)
            {
                upButton.Click -= UpButton_Click;
            }
            if (downButton != null)
            {
                downButton.Click -= DownButton_Click;
            }

            base.OnApplyTemplate();

            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            upButton = GetTemplateChild("PART_UpButton") as ButtonBase;
            downButton = GetTemplateChild("PART_DownButton") as ButtonBase;

            if (textBox != null)
            {
                textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            }
            if (upButton != null)
            {
                upButton.Click += UpButton_Click;
            }
            if (downButton != null)
            {
                downButton.Click += DownButton_Click;
            }
            UpdateText();
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var control = (NumericUpDown)d;
            var value = (double?)baseValue;
            if (value == null)
            {
                return null;
            }
            return Math.Max(control.Minimum, Math.Min(control.Maximum, value.Value));
        }

        private void StepBy(double delta)
        {
            CommitText();
            double start = Value ?? Math.Max(Minimum, Math.Min(Maximum, 0));
            Value = start + delta;
        }

        private void CommitText()
        {
            if (textBox == null)
            {
                return;
            }
            string text = textBox.Text.Trim();
            if (text.Length == 0)
            {
                Value = null;
            }
            else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double parsed))
            {
                Value = parsed;
            }
            UpdateText();
        }

        private void UpdateText()
        {
            if (textBox != null)
            {
                textBox.Text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
            }
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitText();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    CommitText();
                    e.Handled = true;
                    break;
                case Key.Up:
                    StepBy(Step);
                    e.Handled = true;
                    break;
                case Key.Down:
                    StepBy(-Step);
                    e.Handled = true;
                    break;
            }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            StepBy(Step);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            StepBy(-Step);
        }
    }
}
