using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using DorbeTix.ViewModels.Pages;

namespace DorbeTix.Views.Pages;

public partial class SDKDownView : UserControl
{
    /// <summary>
    /// Page for downloading device SDKs; its layout comes from the paired markup file.
    /// </summary>
    public SDKDownView()
    {
        // Must run first so named controls from the markup exist before use.
        InitializeComponent();
    }
}
