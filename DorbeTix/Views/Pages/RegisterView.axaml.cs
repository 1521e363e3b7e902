/*
 * Blocks clipboard use in the registration form's phone number, password and confirm-password
 * boxes. When the view joins the visual tree it finds those three named TextBoxes, adds tunnelling
 * key handlers that swallow Ctrl+C, Ctrl+V and Ctrl+X, and removes their context menus. A separate
 * text-input handler rejects any input that is not made entirely of digits.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia;
using System.Text.RegularExpressions;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace DorbeTix.Views.Pages
{
    public partial class RegisterView : UserControl
    {
        public RegisterView()
        {
            InitializeComponent();

            // FindControl looks up the named boxes once the view is in the visual tree; a box
            // whose name is not found is skipped.
            this.AttachedToVisualTree += (s, e) =>
            {
                var phoneNumberTextBox = this.FindControl<TextBox>("PhoneNumber");
                if (phoneNumberTextBox != null)
                {
                    // Tunnel routing runs the handler before the TextBox processes the key, so
                    // setting Handled stops the shortcut. Clearing ContextMenu removes the
                    // right-click copy and paste route.
                    phoneNumberTextBox.AddHandler(InputElement.KeyDownEvent, OnUserNameTextBoxKeyDown, RoutingStrategies.Tunnel, handledEventsToo: false);
                    phoneNumberTextBox.ContextMenu = null;
                }

                var passwordBox = this.FindControl<TextBox>("Password");
                if (passwordBox != null)
                {
                    passwordBox.AddHandler(InputElement.KeyDownEvent, OnPasswordBoxKeyDown, RoutingStrategies.Tunnel, handledEventsToo: false);
                    passwordBox.ContextMenu = null;
                }

                var confirmPasswordBox = this.FindControl<TextBox>("ConfirmPassword");
                if (confirmPasswordBox != null)
                {
                    // The confirm box reuses the password handler, so both boxes follow the same
                    // rule.
                    confirmPasswordBox.AddHandler(InputElement.KeyDownEvent, OnPasswordBoxKeyDown, RoutingStrategies.Tunnel, handledEventsToo: false);
                    confirmPasswordBox.ContextMenu = null;
                }
            };
        }
        private void OnPasswordBoxKeyDown(object sender, KeyEventArgs e)
        {
            // 禁止 Ctrl + C, Ctrl + V, Ctrl + X
            if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
            {
                // Only Control together with C, V or X is swallowed. Other keys and combinations
                // still reach the box.
                if (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X)
                {
                    e.Handled = true;
                }
            }
        }
        private void NumberOnly_TextInput(object sender, TextInputEventArgs e)
        {
            // The pattern must match the whole string with at least one ASCII digit. So "42" is
            // let through, while "4a" or empty text is blocked.
            if (!Regex.IsMatch(e.Text, "^[0-9]+$"))
            {
                // 非数字输入，标记为已处理，禁止输入
                e.Handled = true;
            }
        }
        private void OnUserNameTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // 允许 0-9, 小键盘 0-9, 退格, 删除, Tab, 左右, Home, End
            bool isAlphaNumeric = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool isAllowedKey = e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Tab ||
                                e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End;

            // 禁止 Ctrl + C, Ctrl + V, Ctrl + X
            if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
            {
                // This is the same shortcut check as the password handler.
                if (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
