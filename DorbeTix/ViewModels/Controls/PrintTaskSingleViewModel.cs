/*
 * Bindable row for one print-queue job: identifiers, document and user names, status, page counts,
 * size and submit time. Each setter passes through SetProperty so a bound view receives changes.
 * The class holds data only and performs no calculation.
 */
using DorbeTix.Models.Enums;

namespace DorbeTix.ViewModels.Controls;

/// <summary>
/// PrintTaskSingleViewModel
/// </summary>
public class PrintTaskSingleViewModel : ViewModelBase
{
    private int _id;

    public int Id
    {
        get => _id; set
        {
            SetProperty(ref _id, value);
        }
    }

    private int _jobId;

    public int JobId
    {
        get => _jobId; set
        {
            SetProperty(ref _jobId, value);
        }
    }
    private string _documentName;

    public string DocumentName
    {
        get => _documentName; set
        {
            SetProperty(ref _documentName, value);
        }
    }

    private string _userName;

    public string UserName
    {
        get => _userName; set
        {
            SetProperty(ref _userName, value);
        }
    }

    /// <summary>
    /// Holds a PrintTaskStatusEnum value, not text; any wording shown comes from how the view
    /// renders the enum.
    /// </summary>
    private PrintTaskStatusEnum _statusMessage;

    public PrintTaskStatusEnum StatusMessage
    {
        get => _statusMessage; set
        {
            SetProperty(ref _statusMessage, value);
        }
    }

    /// <summary>
    /// Pages and PagesPrinted are set independently; nothing here keeps PagesPrinted at or below
    /// Pages.
    /// </summary>
    private int _pages;

    public int Pages
    {
        get => _pages; set
        {
            SetProperty(ref _pages, value);
        }
    }

    private int _pagesPrinted;

    public int PagesPrinted
    {
        get => _pagesPrinted; set
        {
            SetProperty(ref _pagesPrinted, value);
        }
    }

    private int _size;

    public int Size
    {
        get => _size; set
        {
            SetProperty(ref _size, value);
        }
    }

    private DateTime _submitTime;

    public DateTime SubmitTime
    {
        get => _submitTime; set
        {
            SetProperty(ref _submitTime, value);
        }
    }
}
