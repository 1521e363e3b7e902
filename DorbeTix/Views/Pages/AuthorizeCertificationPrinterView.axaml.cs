/*
 * Code-behind for an Avalonia user control that has no logic beyond its constructor loading the
 * paired XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using DorbeTix.Views.Controls;
using Nito.AsyncEx;
using Serilog;
using static System.Net.Mime.MediaTypeNames;

namespace DorbeTix.Views.Pages;

public partial class AuthorizeCertificationPrinterView : UserControl
{
    public AuthorizeCertificationPrinterView()
    {
        InitializeComponent();
    }
}
