/*
 * Attached properties that let WPF bindings reach a PasswordBox's password, which is not itself a
 * dependency property. Setting Attach to true subscribes PasswordChanged, and each keystroke then
 * copies the box's text into the attached Password property. When Password changes from a binding,
 * OnPasswordPropertyChanged writes the value back into the box. The private IsUpdating flag marks
 * changes that came from the box, so that no value is written back to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Evritor.UpgradeUtility
{
    /// <summary>
    /// Password helper class for password box binding
    /// </summary>
    public static class PasswordHelper
    {
        /// <summary>
        /// Defaults to an empty string. OnPasswordPropertyChanged runs on every change.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(PasswordHelper), new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        /// <summary>
        /// Defaults to false. The Attach callback adds or removes the PasswordChanged handler as
        /// the value flips.
        /// </summary>
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        /// <summary>
        /// Set to true only while PasswordChanged is pushing the box's text into Password.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
           DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordHelper));


        /// <summary>
        /// Set the attached value
        /// </summary>
        /// <param name="dp">Dependency Object</param>
        /// <param name="value">Value to set</param>
        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        /// <summary>
        /// Get The Attach Password Status
        /// </summary>
        /// <param name="dp"> Dependency Object</param>
        /// <returns>Status Of the Attach</returns>
        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        /// <summary>
        /// Set the attached value
        /// </summary>
        /// <param name="dp">Dependency Object</param>
        /// <param name="value">Value to set</param>
        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        /// <summary>
        /// The handler is removed before Password is assigned, so that assignment cannot raise
        /// PasswordChanged again, and it is added back afterwards whether or not Attach is true.
        /// Removing before adding also keeps the handler from being subscribed twice.
        /// </summary>
        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
                // When IsUpdating is true, the change came from the box itself and the box already
                // holds this value, so it is not assigned again.
                if (!GetIsUpdating(passwordBox))
                {
                    passwordBox.Password = (string)e.NewValue;
                }
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        /// <summary>
        /// Handles both directions of a change: going from true to false removes the handler, and
        /// going from false to true adds it. Senders that are not PasswordBox are ignored.
        /// </summary>
        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            if (passwordBox == null)
                return;

            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        /// <summary>
        /// Wrapping SetPassword in the IsUpdating flag means the OnPasswordPropertyChanged it
        /// triggers skips writing back into the box.
        /// </summary>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            if (passwordBox != null)
            {
                SetIsUpdating(passwordBox, true);
                SetPassword(passwordBox, passwordBox.Password);
                SetIsUpdating(passwordBox, false);
            }
        }

    }
}
