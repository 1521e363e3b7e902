using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using DorbeTix.Models.Enums;

namespace DorbeTix.Views.Pages;

public partial class GeneralPrintDiagnosisView : UserControl
{
    /// <summary>A step's state as text in the loaded language.</summary>
    public static readonly FuncValueConverter<DiagnosisStepStateEnum, string> StateText =
        new(state => Helpers.Localizer.Localizer.Instance?["Diagnosis_" + state] ?? state.ToString());

    /// <summary>Passed blue, failed red, waiting and running grey.</summary>
    public static readonly FuncValueConverter<DiagnosisStepStateEnum, IBrush> StateBrush =
        new(state => new SolidColorBrush(Color.Parse(state == DiagnosisStepStateEnum.Passed ? "#FF3F80F1" : state == DiagnosisStepStateEnum.Failed ? "#FFF15A3F" : "#FF68758D")));

    public GeneralPrintDiagnosisView()
    {
        InitializeComponent();
    }
}
