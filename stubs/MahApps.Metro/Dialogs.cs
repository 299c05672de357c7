// Stand-in for MahApps.Metro's dialogs (DialogManager, MetroDialogSettings, ProgressDialogController, ...; the
// registry does not serve MahApps.Metro): message dialogs are modal windows owned by the MetroWindow, progress
// dialogs are non-modal owned windows; while either is open, the whole MetroWindow is disabled.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ControlzEx.Theming;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative,
        AffirmativeAndNegativeAndSingleAuxiliary,
        AffirmativeAndNegativeAndDoubleAuxiliary
    }

    public enum MessageDialogResult
    {
        Canceled,
        Negative,
        Affirmative,
        FirstAuxiliary,
        SecondAuxiliary
    }

    public enum MetroDialogColorScheme
    {
        /// <summary>The window's colours.</summary>
        Theme,

        /// <summary>Background and foreground swapped.</summary>
        Inverted
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";

        public string NegativeButtonText { get; set; } = "Cancel";

        public string FirstAuxiliaryButtonText { get; set; }

        public string SecondAuxiliaryButtonText { get; set; }

        public MetroDialogColorScheme ColorScheme { get; set; } = MetroDialogColorScheme.Theme;

        /// <summary>Accepted for compatibility; the stand-in does not animate.</summary>
        public bool AnimateShow { get; set; } = true;

        /// <summary>Accepted for compatibility; the stand-in does not animate.</summary>
        public bool AnimateHide { get; set; } = true;

        /// <summary>Cancelling it closes an open message dialog (result: Negative, or Affirmative for that style).</summary>
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;
    }

    public static class DialogManager
    {
        /// <summary>
        /// Shows a modal message window with the buttons the style asks for; completes with the button clicked,
        /// Canceled on Escape or when the window is closed otherwise.
        /// </summary>
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }
            settings = settings ?? new MetroDialogSettings();
            MessageDialogResult cancelledResult = style == MessageDialogStyle.Affirmative
                ? MessageDialogResult.Affirmative
                : MessageDialogResult.Negative;

            var completion = new TaskCompletionSource<MessageDialogResult>();
            if (settings.CancellationToken.IsCancellationRequested)
            {
                completion.SetResult(cancelledResult);
                return completion.Task;
            }

            // Shown from the dispatcher queue, so that the caller's code up to its await runs first (also when it
            // is called while the window is still being created).
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var dialog = new MessageDialogWindow(window, title, message, style, settings);
                    using (settings.CancellationToken.Register(() => dialog.Dispatcher.BeginInvoke(
                        new Action(() => dialog.Finish(cancelledResult)))))
                    {
                        dialog.ShowDialog();
                    }
                    completion.TrySetResult(dialog.Result);
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            }));
            return completion.Task;
        }

        /// <summary>
        /// Shows a window with the message, a progress bar and (if cancelable) a cancel button raising the
        /// controller's Canceled event. May be called before the window is loaded.
        /// </summary>
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }
            var dialog = new ProgressDialogWindow(window, title, message, isCancelable, settings ?? new MetroDialogSettings());
            var controller = new ProgressDialogController(dialog);
            dialog.Show();
            return Task.FromResult(controller);
        }
    }

    /// <summary>Drives an open progress dialog (from the UI thread).</summary>
    public class ProgressDialogController
    {
        private readonly ProgressDialogWindow dialog;

        internal ProgressDialogController(ProgressDialogWindow dialog)
        {
            this.dialog = dialog;
            dialog.CancelRequested += (sender, e) => Canceled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raised when the user presses the cancel button (or closes the window) of a cancelable dialog.</summary>
        public event EventHandler Canceled;

        public double Minimum
        {
            get { return dialog.ProgressBar.Minimum; }
            set { dialog.ProgressBar.Minimum = value; }
        }

        public double Maximum
        {
            get { return dialog.ProgressBar.Maximum; }
            set { dialog.ProgressBar.Maximum = value; }
        }

        public void SetIndeterminate()
        {
            dialog.ProgressBar.IsIndeterminate = true;
        }

        public void SetCancelable(bool value)
        {
            dialog.SetCancelable(value);
        }

        public void SetProgress(double value)
        {
            dialog.ProgressBar.IsIndeterminate = false;
            dialog.ProgressBar.Value = value;
        }

        public void SetMessage(string message)
        {
            dialog.MessageText.Text = message ?? string.Empty;
        }

        /// <summary>Closes the dialog; calling it again does nothing.</summary>
        public Task CloseAsync()
        {
            dialog.CloseFromController();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Common layout: title, a body, a right-aligned row of buttons; colours from the theme brushes. While shown, the
    /// owner is disabled as a whole (also its window commands and flyouts), like MahApps' overlay does.
    /// </summary>
    internal abstract class DialogWindowBase : Window
    {
        // Dialogs open per owner, so that the owner is enabled again only when the last one closes.
        private static readonly Dictionary<MetroWindow, int> openDialogs = new Dictionary<MetroWindow, int>();

        private readonly MetroWindow dialogOwner;
        private readonly StackPanel buttonRow;
        private bool disablesOwner;

        protected DialogWindowBase(MetroWindow owner, string title, MetroDialogSettings settings)
        {
            dialogOwner = owner;
            Title = title ?? string.Empty;
            Width = 480;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (owner.IsLoaded)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            bool inverted = settings.ColorScheme == MetroDialogColorScheme.Inverted;
            SetThemeBrush(BackgroundProperty, inverted ? ThemeBrushKeys.Foreground : ThemeBrushKeys.Background);
            SetThemeBrush(ForegroundProperty, inverted ? ThemeBrushKeys.Background : ThemeBrushKeys.Foreground);

            var titleText = new TextBlock
            {
                Text = Title,
                FontSize = 20,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12)
            };
            Body = new StackPanel();
            buttonRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0)
            };

            var root = new StackPanel { Margin = new Thickness(20) };
            root.Children.Add(titleText);
            root.Children.Add(Body);
            root.Children.Add(buttonRow);
            Content = root;
        }

        protected StackPanel Body { get; }

        protected Button AddButton(string text, string fallback)
        {
            var button = new Button
            {
                Content = string.IsNullOrWhiteSpace(text) ? fallback : text,
                MinWidth = 80,
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(8, 2, 8, 2)
            };
            buttonRow.Children.Add(button);
            return button;
        }

        protected static TextBlock CreateMessageText(string message)
        {
            return new TextBlock { Text = message ?? string.Empty, TextWrapping = TextWrapping.Wrap };
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            openDialogs.TryGetValue(dialogOwner, out int count);
            openDialogs[dialogOwner] = count + 1;
            dialogOwner.IsEnabled = false;
            disablesOwner = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (disablesOwner)
            {
                disablesOwner = false;
                int count = openDialogs[dialogOwner] - 1;
                if (count == 0)
                {
                    openDialogs.Remove(dialogOwner);
                    dialogOwner.IsEnabled = true;
                }
                else
                {
                    openDialogs[dialogOwner] = count;
                }
            }
            base.OnClosed(e);
        }

        private void SetThemeBrush(DependencyProperty property, string key)
        {
            if (TryFindResource(key) != null)
            {
                SetResourceReference(property, key);
            }
        }
    }

    internal sealed class MessageDialogWindow : DialogWindowBase
    {
        private bool finished;

        internal MessageDialogWindow(MetroWindow owner, string title, string message, MessageDialogStyle style,
            MetroDialogSettings settings)
            : base(owner, title, settings)
        {
            Body.Children.Add(new ScrollViewer
            {
                Content = CreateMessageText(message),
                MaxHeight = 400,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            });

            Button affirmative = AddButton(settings.AffirmativeButtonText, "OK");
            affirmative.IsDefault = true;
            affirmative.Click += (sender, e) => Finish(MessageDialogResult.Affirmative);
            if (style != MessageDialogStyle.Affirmative)
            {
                AddButton(settings.NegativeButtonText, "Cancel").Click += (sender, e) => Finish(MessageDialogResult.Negative);
            }
            if (style == MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary
                || style == MessageDialogStyle.AffirmativeAndNegativeAndDoubleAuxiliary)
            {
                AddButton(settings.FirstAuxiliaryButtonText, "Other").Click += (sender, e) => Finish(MessageDialogResult.FirstAuxiliary);
            }
            if (style == MessageDialogStyle.AffirmativeAndNegativeAndDoubleAuxiliary)
            {
                AddButton(settings.SecondAuxiliaryButtonText, "More").Click += (sender, e) => Finish(MessageDialogResult.SecondAuxiliary);
            }

            Loaded += (sender, e) => affirmative.Focus();
            Closed += (sender, e) => finished = true;
        }

        /// <summary>Canceled unless a button (or the cancellation token) decided otherwise.</summary>
        internal MessageDialogResult Result { get; private set; } = MessageDialogResult.Canceled;

        internal void Finish(MessageDialogResult result)
        {
            if (finished)
            {
                return;
            }
            finished = true;
            Result = result;
            Close();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Finish(MessageDialogResult.Canceled);
            }
        }
    }

    internal sealed class ProgressDialogWindow : DialogWindowBase
    {
        private readonly MetroWindow owner;
        private readonly Button cancelButton;
        private bool closingFromController;
        private bool closed;

        internal ProgressDialogWindow(MetroWindow owner, string title, string message, bool isCancelable,
            MetroDialogSettings settings)
            : base(owner, title, settings)
        {
            this.owner = owner;

            MessageText = CreateMessageText(message);
            ProgressBar = new ProgressBar { Height = 8, Margin = new Thickness(0, 12, 0, 0), Minimum = 0, Maximum = 1 };
            Body.Children.Add(MessageText);
            Body.Children.Add(ProgressBar);

            cancelButton = AddButton(settings.NegativeButtonText, "Cancel");
            cancelButton.Click += (sender, e) => CancelRequested?.Invoke(this, EventArgs.Empty);
            SetCancelable(isCancelable);

            if (!owner.IsLoaded)
            {
                // Called while the owner is being created: own it once it is shown.
                RoutedEventHandler onOwnerLoaded = null;
                onOwnerLoaded = (sender, e) =>
                {
                    owner.Loaded -= onOwnerLoaded;
                    if (!closed)
                    {
                        Owner = owner;
                        Activate();
                    }
                };
                owner.Loaded += onOwnerLoaded;
            }
            owner.Closed += Owner_Closed;
        }

        internal event EventHandler CancelRequested;

        internal TextBlock MessageText { get; }

        internal ProgressBar ProgressBar { get; }

        internal void SetCancelable(bool value)
        {
            cancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void CloseFromController()
        {
            if (closed)
            {
                return;
            }
            closingFromController = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!closingFromController)
            {
                // Closed by the user: treated as the cancel button when there is one; the Canceled handler closes
                // it (later, since a window cannot be closed from its own Closing).
                e.Cancel = true;
                if (cancelButton.Visibility == Visibility.Visible)
                {
                    Dispatcher.BeginInvoke(new Action(() => CancelRequested?.Invoke(this, EventArgs.Empty)));
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            closed = true;
            owner.Closed -= Owner_Closed;
            base.OnClosed(e);
        }

        private void Owner_Closed(object sender, EventArgs e)
        {
            CloseFromController();
        }
    }
}
