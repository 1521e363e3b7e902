using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

// PENDING: stands for the code-built views until their pieces are merged (FillCertificationInfoView: certification
// area; SDKDownView: SDK area). Their piece files are left out of the build in DorbeTix.csproj until then.
public partial class SDKDownView : UserControl { }
