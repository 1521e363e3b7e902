/*
 * Avalonia user control with no logic beyond loading its markup layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Controls;

public partial class NetworkPrinterFunctionView : UserControl
{
	public NetworkPrinterFunctionView()
	{
		// Builds the layout from markup; without it the control shows nothing.
		InitializeComponent();
	}
}
