/*
 * Code-behind for a reset-password page. Once the control is in the visual tree, it finds three
 * named text boxes, hooks tunnel-phase key handlers on them and removes their context menus, so
 * Ctrl+C, Ctrl+X and Ctrl+V never reach them. A separate text-input handler drops typed text that
 * is not made only of digits.
 */
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace DorbeTix.Views.Pages
{
    public partial class ResetPasswordView : UserControl
    {

        public ResetPasswordView()
        {
            InitializeComponent();
            // The lookups wait until the control is attached to the visual tree. A name that is
            // not found simply skips that box's setup.
            AttachedToVisualTree += (s, e) =>
            {
                var usernameTextBox = this.FindControl<TextBox>("PhoneNumber");
                if (usernameTextBox != null)
                {
                     // Tunnel routing runs this handler before the TextBox's own key handling, so
                     // marking the key handled stops the shortcut. Clearing ContextMenu closes the
                     // right-click copy and paste route as well.
                     usernameTextBox.AddHandler(InputElement.KeyDownEvent, OnUserNameTextBoxKeyDown, RoutingStrategies.Tunnel);
                     usernameTextBox.ContextMenu = null;
                }

                var passwordBox = this.FindControl<TextBox>("Password");
                if (passwordBox != null)
                {
                    passwordBox.AddHandler(InputElement.KeyDownEvent, OnPasswordBoxKeyDown, RoutingStrategies.Tunnel);
                    passwordBox.ContextMenu = null;
                }
                var confirmPasswordBox = this.FindControl<TextBox>("ConfirmPassword");
                if (confirmPasswordBox != null)
                {
                    // The confirm box shares the password handler, so both get the same clipboard
                    // blocking.
                    confirmPasswordBox.AddHandler(InputElement.KeyDownEvent, OnPasswordBoxKeyDown, RoutingStrategies.Tunnel);
                    confirmPasswordBox.ContextMenu = null;
                }
            };

        }

        private void OnPasswordBoxKeyDown(object? sender, KeyEventArgs e)
        {

            // HasFlag only checks that Control is among the modifiers, so Ctrl+Shift+V is blocked
            // too.
            if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
            {
                // 阻止复制、剪切、粘贴
                if (e.Key == Key.C || e.Key == Key.X || e.Key == Key.V)
                {
                    e.Handled = true;
                }
            }

        }

        //过滤输入为电话号码
        private void NumberOnly_TextInput(object? sender, TextInputEventArgs e)
        {

            // 应用实际的过滤逻辑
            if (!Regex.IsMatch(e.Text, "^[0-9]+$"))
            {
                // Handled input is discarded as a whole chunk. For example, "12" passes, but "1a"
                // or "-" inserts nothing.
                e.Handled = true;
            }
        }

        private void OnUserNameTextBoxKeyDown(object? sender, KeyEventArgs e)
        {

            bool isNumber = e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9;

            // Digits and editing keys, like every other key (the account may be an e-mail
            // address), reach the box; only Ctrl+C/X/V is swallowed below.
            bool isAllowed = e.Key == Key.Back                    // 允许Back删除
                             || e.Key == Key.Delete              // 允许Delete删除
                             || e.Key == Key.Left || e.Key == Key.Right // 允许左右箭头键
                             || e.Key == Key.Home || e.Key == Key.End   // 允许Home和End键
                             || e.Key == Key.Tab; // 允许Tab键

            // Same Ctrl+C/X/V rule as the password boxes.
            if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
            {
                // 阻止复制、剪切、粘贴
                if (e.Key == Key.C || e.Key == Key.X || e.Key == Key.V)
                {
                    e.Handled = true;
                }
            }

        }
    }
}
