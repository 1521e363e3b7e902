using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DorbeTix.Core.AsyncWork;
using DorbeTix.Core.Sockets.Print.Encoded;
using DorbeTix.Core.Sockets.Print.model;
using DorbeTix.Core.Sockets.Through;
using DorbeTix.MessageBoxs;
using DorbeTix.Models.System;
using DorbeTix.ViewModels.AutoInstallPage.CloudPrinterPages.AuthorizeCertificationPages;
using Avalonia.Interactivity;
using DorbeTix.Core.Sockets.Print;
using DorbeTix.Tcp;
using DorbeTix.Tcp.Action.CloudPrinterRennoBexAction;
using DorbeTix.Utils;
using DorbeTix.Views.Controls;
using Nito.AsyncEx;
using Serilog;
using static System.Net.Mime.MediaTypeNames;

namespace DorbeTix.Views.Pages;

public partial class AuthorizeCertificationPrinterView : UserControl
{
    /// <summary>
    /// All layout and bindings live in the paired axaml; this constructor only loads it.
    /// </summary>
    public AuthorizeCertificationPrinterView()
    {
        // Must run before any named control is touched.
        InitializeComponent();
    }
}
