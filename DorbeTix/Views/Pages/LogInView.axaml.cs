using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Text.RegularExpressions;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;
using Avalonia;

namespace DorbeTix.Views.Pages;

public partial class LogInView : UserControl
{
    public LogInView()
    {
        InitializeComponent();

        // در زمان ایجاد view نمایش داده می‌شوند
        this.AttachedToVisualTree += (s, e) =>
        {
            var phoneNumber = this.FindControl<TextBox>("PhoneNumber");
            if (phoneNumber != null)
            {
                // Tunnel routing runs this before the TextBox's own KeyDown handling, so setting
                // Handled keeps the key from reaching the editor; clearing ContextMenu below also
                // removes the right-click copy and paste route.
                phoneNumber.AddHandler(KeyDownEvent, this.OnUserNameTextBoxKeyDown, RoutingStrategies.Tunnel);
                // غیرفعال کردن منوی راست کلیک
                phoneNumber.ContextMenu = null;
            }
            var passwordTextBox = this.FindControl<TextBox>("PasswordTextBox");
            if (passwordTextBox != null)
            {
                passwordTextBox.AddHandler(KeyDownEvent, this.OnPasswordBoxKeyDown, RoutingStrategies.Tunnel);
                // غیرفعال کردن منوی راست کلیک
                passwordTextBox.ContextMenu = null;
            }
        };
        
        this.AttachedToVisualTree += OnAttachedToVisualTree;
    }


    /// <summary>
    /// async void because it is an event handler; an exception after the await is not returned to
    /// any caller.
    /// </summary>
    private async void OnAttachedToVisualTree(object sender, VisualTreeAttachmentEventArgs e)
    {
        // تأخیر کوتاه برای اطمینان از رندر کامل view
        var userNameTextBox = this.FindControl<TextBox>("PhoneNumber");
        // The focus request waits for this delay and then runs at Render priority so it comes
        // after the view is rendered, as the note above says.
        await Task.Delay(100); // 100 میلی‌ثانیه تأخیر
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            userNameTextBox?.Focus();
        }, DispatcherPriority.Render);
    }

    private void NumberOnly_TextInput(object sender,TextInputEventArgs e)
    {
        if (!Regex.IsMatch(e.Text, "^[0-9]+$"))
        {
            e.Handled = true; // بلاک کردن تمام کاراکترهای غیر عددی
        }
    }
   
    /// <summary>
    /// Only Ctrl with C, V or X is blocked; all other keys, including Ctrl+A, still reach the
    /// password box.
    /// </summary>
    private void OnPasswordBoxKeyDown(object sender, KeyEventArgs e)
    {
        // جلوگیری از فعال شدن کلیدهای ترکیبی برای کپی، برش، و چسباندن
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            if (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X) e.Handled = true ; // Ctrl + V
        }
    }
    /// <summary>
    /// Only Ctrl with C, V or X is blocked: the account may be an e-mail address, so letters, '.',
    /// '@' and Enter (the login key binding) reach the box.
    /// </summary>
    private void OnUserNameTextBoxKeyDown(object sender, KeyEventArgs e)
    {
        // بررسی اینکه کلید فشرده شده عدد است یا نه
        bool isNumeric = (e.Key >= Key.D0 && e.Key <= Key.D9) || // کلیدهای عددی از بالا
                         (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9); // کلیدهای عددی کیبرد عددی
                                                                         // Ignore keys that do not modify text
        bool isNonModifierKeys =     e.Key == Key.Delete ||
                                     e.Key == Key.Back ||
                                     e.Key == Key.Tab ||
                                     e.Key == Key.Left ||
                                     e.Key == Key.Right ||
                                     e.Key == Key.Home ||
                                     e.Key == Key.End;

        // غیرفعال کردن کلیدهای ترکیبی برای کپی، برش و چسباندن
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            if (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X) e.Handled = true ; // Ctrl + V
          
        }
    }

 
}
