// Stand-in for the maker's brand-identity WPF control library (message dialog, splash screen and
// about box), which no package registry serves. It holds only the members the program calls, each
// done with plain WPF windows and no artwork.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using JaldeMex.BrandIdentity.AboutBox;

namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>When set, the stand-in's windows open and close without fading.</summary>
        public static bool DisableAllAnimations { get; set; }
    }
}

namespace JaldeMex.BrandIdentity.AboutBox
{
    public class CopyrightInfo
    {
        public string Owner { get; }
        public string Year { get; }
        public CopyrightInfo(string owner, string year) { Owner = owner; Year = year; }
        public override string ToString() { return "Copyright © " + Year + " " + Owner; }
    }

    public class SoftwareInfo
    {
        public string Name { get; }
        public string Version { get; }
        public Uri Image { get; }
        public CopyrightInfo Copyright { get; }
        public SoftwareInfo(string name, string version, Uri image, CopyrightInfo copyright) { Name = name; Version = version; Image = image; Copyright = copyright; }
    }

    public static class SoftwareView
    {
        /// <summary>When set, the about box shows the whole description instead of its first line.</summary>
        public static bool IgnoreDescriptionTrimming { get; set; }
    }

    public class AboutDialog : Window
    {
        public AboutDialog()
        {
            Title = "About";
            Width = 360;
            ResizeMode = ResizeMode.NoResize;
        }

        public void SetModel(SoftwareInfo model)
        {
            Title = "About " + model.Name;
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = model.Name, FontSize = 18 });
            panel.Children.Add(new TextBlock { Text = model.Version, TextTrimming = SoftwareView.IgnoreDescriptionTrimming ? TextTrimming.None : TextTrimming.CharacterEllipsis });
            panel.Children.Add(new TextBlock { Text = model.Copyright?.ToString() });
            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => Close();
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}

namespace JaldeMex.BrandIdentity.Windows
{
    public enum MessageDialogButtonGroup { OK, Ok = OK, OKCancel, OkCancel = OKCancel, YesNo, YesNoCancel }

    public enum MessageDialogResult { None, OK, Ok = OK, Cancel, Yes, No }

    public enum MessageDialogImage { None, Information, Warning, Error, Question }

    public static class MessageDialog
    {
        public static MessageDialogResult Show(string title, string caption, string message)
        {
            return Show(title, caption, message, MessageDialogButtonGroup.OK, MessageDialogResult.OK, MessageDialogImage.Information);
        }

        public static MessageDialogResult Show(string title, string caption, string message, MessageDialogButtonGroup buttons, MessageDialogResult defaultResult, MessageDialogImage image)
        {
            return Show(title, caption, message, buttons, defaultResult, image, null);
        }

        /// <summary>
        /// Shows the message modally and returns the button pressed; closing the window answers
        /// Cancel, No or OK, whichever the group has.
        /// </summary>
        public static MessageDialogResult Show(string title, string caption, string message, MessageDialogButtonGroup buttons, MessageDialogResult defaultResult, MessageDialogImage image, Window owner)
        {
            MessageDialogResult[] results = buttons == MessageDialogButtonGroup.OKCancel ? new[] { MessageDialogResult.OK, MessageDialogResult.Cancel }
                : buttons == MessageDialogButtonGroup.YesNo ? new[] { MessageDialogResult.Yes, MessageDialogResult.No }
                : buttons == MessageDialogButtonGroup.YesNoCancel ? new[] { MessageDialogResult.Yes, MessageDialogResult.No, MessageDialogResult.Cancel }
                : new[] { MessageDialogResult.OK };
            MessageDialogResult answer = results[results.Length - 1];
            var window = new Window { Title = title, Width = 480, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner };
            if (owner != null && owner.IsVisible)
                window.Owner = owner;
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = (image == MessageDialogImage.None ? "" : image + ": ") + caption, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 8) });
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (MessageDialogResult result in results)
            {
                var button = new Button { Content = result.ToString(), Width = 80, Margin = new Thickness(4, 0, 0, 0), IsDefault = result == defaultResult };
                button.Click += (s, e) => { answer = result; window.Close(); };
                row.Children.Add(button);
            }
            panel.Children.Add(row);
            window.Content = panel;
            window.ShowDialog();
            return answer;
        }
    }

    public class ProgressInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public double Value { get; private set; }
        public string Message { get; private set; }

        public void UpdateProgress(double value, string message)
        {
            Value = value;
            Message = message;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
        }
    }

    /// <summary>A borderless window with the product's image, name, version, copyright and progress.</summary>
    public class SplashScreen : Window
    {
        public SplashScreen(SoftwareInfo software, ProgressInfo progress)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            DataContext = progress;
            var panel = new StackPanel { Margin = new Thickness(16), Width = 400 };
            try
            {
                panel.Children.Add(new Image { Source = new BitmapImage(software.Image), Height = 120 });
            }
            catch (Exception)
            {
                // A missing image leaves the text alone.
            }
            panel.Children.Add(new TextBlock { Text = software.Name, FontSize = 20 });
            panel.Children.Add(new TextBlock { Text = software.Version });
            panel.Children.Add(new TextBlock { Text = software.Copyright?.ToString() });
            var bar = new ProgressBar { Height = 8, Maximum = 100, Margin = new Thickness(0, 12, 0, 4) };
            bar.SetBinding(ProgressBar.ValueProperty, "Value");
            panel.Children.Add(bar);
            var text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, "Message");
            panel.Children.Add(text);
            Content = panel;
        }

        public void Close(bool fadeOut)
        {
            Close();
        }
    }
}
