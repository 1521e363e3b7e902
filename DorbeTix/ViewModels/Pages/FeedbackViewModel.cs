/*
 * Backs a feedback form where the user enters contact details and a description, can attach one
 * self-check image, one video and one other file, and then submits. Each Select command opens a
 * file picker through FileHelpers, rejects files over the size limit, and stores the local path
 * and a preview bitmap. Each slot also has a Has flag that blocks a second pick until the matching
 * Remove command clears it. Submit validates the text fields, uploads each attached file with one
 * shared upload token, and posts the text and resulting URLs through HttpHelper. IsUpdating guards
 * against overlapping submissions, and results are applied back on the UI thread.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Logs;
using System;
using System.Threading.Tasks;
using Avalonia.Platform;
using Avalonia.Threading;
using System.IO;
using Avalonia.Platform.Storage;
using Newtonsoft.Json.Linq;
using DorbeTix.Views;
using Serilog;
using DorbeTix.Models;
using System.Linq;
using System.Text.RegularExpressions;
using Avalonia.Platform.Storage;
using DorbeTix.Helpers.HttpHelpers;


namespace DorbeTix.ViewModels.Pages;

public partial class FeedbackViewModel : ViewModelBase
{
    private readonly GlobalVariable _globalVariable;
    private readonly PublicHelper _publicHelper;
    private readonly LogHelper _logHelper;

    private string _name;
    private string _phoneNumber;
    private string _companyName;
    private string _projectCount;
    private string _contentDescription;

    /// <summary>
    /// Each attachment slot has four parts: a preview bitmap, a Has flag checked by the Select
    /// command, the local path that Submit uploads, and the file name used in the upload key.
    /// </summary>
    private Bitmap _faultVideoThumbnail;
    private bool _hasFaultVideo;
    private string _faultVideoPath;
    private string _faultVideoName;


    private Bitmap _selfCheckPageImage;
    private bool _hasSelfCheckPageImage;
    private string _selfCheckPageImagePath;
    private string _selfCheckPageImageName;

    private Bitmap _attachmentImage;
    private bool _hasAttachment;
    private string _attachmentPath;
    private string _attachmentName;

    /// <summary>
    /// True while Submit is running; Submit shows a tip and returns instead of starting again while
    /// it is set.
    /// </summary>
    private bool _isUpdating;

    public string Name { get => _name; set => SetProperty(ref _name, value); }
    public string PhoneNumber { get => _phoneNumber; set => SetProperty(ref _phoneNumber, value); }
    public string CompanyName { get => _companyName; set => SetProperty(ref _companyName, value); }
    public string ProjectCount { get => _projectCount; set => SetProperty(ref _projectCount, value); }
    public string ContentDescription { get => _contentDescription; set => SetProperty(ref _contentDescription, value); }

    public Bitmap FaultVideoThumbnail { get => _faultVideoThumbnail; set => SetProperty(ref _faultVideoThumbnail, value); }
    public bool HasFaultVideo { get => _hasFaultVideo; set => SetProperty(ref _hasFaultVideo, value); }
    public string FaultVideoPath { get => _faultVideoPath; set => SetProperty(ref _faultVideoPath, value); }
    public string FaultVideoName { get => _faultVideoName; set => SetProperty(ref _faultVideoName, value); }

    public Bitmap SelfCheckPageImage { get => _selfCheckPageImage; set => SetProperty(ref _selfCheckPageImage, value); }
    public bool HasSelfCheckPageImage { get => _hasSelfCheckPageImage; set => SetProperty(ref _hasSelfCheckPageImage, value); }
    public string SelfCheckPageImagePath { get => _selfCheckPageImagePath; set => SetProperty(ref _selfCheckPageImagePath, value); }
    public string SelfCheckPageImageName { get => _selfCheckPageImageName; set => SetProperty(ref _selfCheckPageImageName, value); }

    public Bitmap AttachmentImage { get => _attachmentImage; set => SetProperty(ref _attachmentImage, value); }
    public bool HasAttachment { get => _hasAttachment; set => SetProperty(ref _hasAttachment, value); }
    public string AttachmentPath { get => _attachmentPath; set => SetProperty(ref _attachmentPath, value); }
    public string AttachmentName { get => _attachmentName; set => SetProperty(ref _attachmentName, value); }

    public bool IsUpdating { get => _isUpdating; set => SetProperty(ref _isUpdating, value); }

    public FeedbackViewModel(GlobalVariable globalVariable, PublicHelper publicHelper, LogHelper logHelper)
    {
        _globalVariable = globalVariable;
        _publicHelper = publicHelper;
        _logHelper = logHelper;
        // The log folder is relative: Path.Combine with an empty first part returns
        // "Logs/Feedback" unchanged, so it resolves against the process working directory.
        _logHelper.Init(Path.Combine("", "Logs/Feedback"), nameof(FeedbackViewModel));
    }

    /// <summary>
    /// Resets every form field to its empty state after the base class has run its own setup.
    /// Submit repeats the same reset after a successful submission, so the two lists must be kept
    /// in step.
    /// </summary>
    public override void InitBinding()
    {
        base.InitBinding();
        Name = string.Empty;
        PhoneNumber = string.Empty;
        CompanyName = string.Empty;
        ProjectCount = string.Empty;
        ContentDescription = string.Empty;
        SelfCheckPageImage = null;
        HasSelfCheckPageImage = false;
        SelfCheckPageImagePath = null;
        SelfCheckPageImageName = string.Empty;
        FaultVideoThumbnail = null;
        HasFaultVideo = false;
        FaultVideoPath = null;
        FaultVideoName = string.Empty;
        AttachmentImage = null;
        HasAttachment = false;
        AttachmentPath = null;
        AttachmentName = string.Empty;
        IsUpdating = false;
    }

    [RelayCommand]
    public async Task SelectSelfCheckPageImage()
    {
        // Only one self-check image is kept; a new pick is ignored until RemoveSelfCheckPageImage
        // clears the flag.
        if (HasSelfCheckPageImage) return;
        var files = await FileHelpers.SelectFile(
        "Select_Image".GetLanguage(_globalVariable),
        "Image_File".GetLanguage(_globalVariable),
        new[] { "*.jpg", "*.jpeg", "*.png", "*.bmp" },
        new[] { "image/jpeg", "image/png", "image/bmp" }
        );
        SelfCheckPageImageName = files?[0].Name ?? string.Empty;
        // Proceeds only when the picker returned a file with a local path. If the picker is
        // cancelled, files is null, the expression yields null, and nothing further happens.
        if (!string.IsNullOrEmpty(files?[0].Path.LocalPath))
        {
            try
            {
                // 检查文件大小
                var fileSize = await files[0].GetBasicPropertiesAsync();
                // 20971520 bytes is 20 × 1024 × 1024, so a file of exactly 20 MB passes and one
                // byte more is rejected with a tip.
                const ulong maxFileSize = 20971520; // 20MB

                if (fileSize.Size > maxFileSize)
                {
                    await _publicHelper.Tipsshow("File_Too_Large".GetLanguage(_globalVariable));
                    return;
                }
                SelfCheckPageImagePath = files[0].Path.LocalPath;
                // The Bitmap decodes the file at pick time, so a file that cannot be decoded as an
                // image throws here and reaches the catch block before the flag is set.
                SelfCheckPageImage = new Bitmap(files[0].Path.LocalPath);
                HasSelfCheckPageImage = true;
            }
            catch (Exception ex)
            {
                _publicHelper.Tipsshow(
                string.Format("Load_Image_Failed_WithMsg".GetLanguage(_globalVariable), ex.Message)
                );
                _logHelper.WriteError(nameof(FeedbackViewModel), ex);
            }
        }
    }

    [RelayCommand]
    private void RemoveSelfCheckPageImage()
    {
        // Clearing the flag lets a new image be picked and makes Submit skip the image upload.
        SelfCheckPageImage = null;
        HasSelfCheckPageImage = false;
        SelfCheckPageImagePath = null;
    }

    [RelayCommand]
    public async Task SelectFaultVideo()
    {
        // Only one video is kept; a new pick is ignored until RemoveFaultVideo clears the flag.
        if (HasFaultVideo) return;

        var files = await FileHelpers.SelectFile(
            "Select_Video".GetLanguage(_globalVariable),
            "Video_File".GetLanguage(_globalVariable),
            new[] { "*.mp4", "*.avi", "*.mov", "*.wmv", "*.mkv" },
            new[] { "video/mp4", "video/avi", "video/mov", "video/wmv", "video/mkv" }
        );
        FaultVideoName = files?[0].Name ?? string.Empty;
        if (!string.IsNullOrEmpty(files?[0].Path.LocalPath))
        {
            try
            {
                // 检查文件大小
                var fileSize = await files[0].GetBasicPropertiesAsync();
                // Same 20 MB limit as the self-check image.
                const ulong maxFileSize = 20971520; // 20MB

                if (fileSize.Size > maxFileSize)
                {
                    await _publicHelper.Tipsshow("File_Too_Large".GetLanguage(_globalVariable));
                    return;
                }
                FaultVideoPath = files[0].Path.LocalPath;
                // The video itself is never decoded; a fixed icon bundled in the app's resources
                // serves as its preview.
                FaultVideoThumbnail = new Bitmap(AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/video_logo.png")));
                HasFaultVideo = true;
            }
            catch (Exception ex)
            {
                _publicHelper.Tipsshow(
                    string.Format("Load_Video_Failed_WithMsg".GetLanguage(_globalVariable), ex.Message)
                );
                _logHelper.WriteError(nameof(FeedbackViewModel), ex);
            }
        }
    }

    private async Task<string> ExtractVideoThumbnailAsync(string videoPath)
    {
        var tempPath = Path.Combine(Path.GetTempPath(), $"thumbnail_{Path.GetFileNameWithoutExtension(videoPath)}_{Guid.NewGuid()}.png");
        try
        {
            // 如果文件已存在，直接返回
            if (File.Exists(tempPath) && new FileInfo(tempPath).Length > 0)
            {
                return tempPath;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"提取缩略图错误: {ex.Message}");
        }

        return null;
    }

    [RelayCommand]
    public void RemoveFaultVideo()
    {
        // Clearing HasFaultVideo makes Submit skip the video upload and lets SelectFaultVideo pick
        // again.
        FaultVideoPath = null;
        FaultVideoThumbnail = null;
        HasFaultVideo = false;
    }

    [RelayCommand]
    public async Task SelectAttachmento()
    {
        // Any file type can be picked here; the preview icon is chosen afterwards from the
        // extension.
        if (HasAttachment) return;
        var files = await FileHelpers.SelectFile(
            "Select_Attachment".GetLanguage(_globalVariable),
            "Attachment".GetLanguage(_globalVariable),
            new[] { "*" },
            new[] { "Attachmento/*" }
        );
        AttachmentName = files?[0].Name ?? string.Empty;
        if (!string.IsNullOrEmpty(files?[0].Path.LocalPath))
        {
            try
            {
                // 检查文件大小
                var fileSize = await files[0].GetBasicPropertiesAsync();
                const ulong maxFileSize = 20971520; // 20MB

                if (fileSize.Size > maxFileSize)
                {
                    await _publicHelper.Tipsshow("File_Too_Large".GetLanguage(_globalVariable));
                    return;
                }
                AttachmentPath = files[0].Path.LocalPath;
                // The extension comes from the file name and is lower-cased, so "Report.DOCX"
                // gives ".docx" and the Word icon, while "data.tar.gz" gives ".gz" and falls to
                // the generic icon.
                var fileExtension = Path.GetExtension(AttachmentName).ToLowerInvariant();
                Bitmap bitmap;
                switch (fileExtension)
                {
                    case ".txt":
                        bitmap = new Bitmap(AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/txt_file.png")));
                        break;
                    case ".doc":
                        bitmap = new Bitmap(AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/word_file.png")));
                        break;
                    case ".docx":
                        bitmap = new Bitmap(AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/word_file.png")));
                        break;
                    case ".xls":
                        bitmap = new Bitmap(AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/excel_file.png")));
                        break;
                    case ".xlsx":
                        bitmap = new Bitmap(AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/excel_file.png")));
                        break;
                    case ".pdf":
                        bitmap = new Bitmap(AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/pdf_file.png")));
                        break;
                    default:
                        bitmap = new Bitmap(AssetLoader.Open(new Uri("avares://DorbeTix/Assets/Images/file_logo.png")));
                        break;
                }
                AttachmentImage = bitmap;
                HasAttachment = true;
            }
            catch (Exception ex)
            {
                _publicHelper.Tipsshow(
                    string.Format("Load_Attachment_Failed_WithMsg".GetLanguage(_globalVariable), ex.Message)
                );
                _logHelper.WriteError(nameof(FeedbackViewModel), ex);
            }
        }
    }


    [RelayCommand]
    public void RemoveAttachment()
    {
        // Empties the attachment slot so a new file can be chosen and Submit skips its upload.
        AttachmentPath = null;
        AttachmentImage = null;
        HasAttachment = false;
        AttachmentName = null;
    }

    [RelayCommand]
    public async Task Submit()
    {
        try
        {
            // Checks run in a fixed order and stop at the first failure with a localized tip:
            // login, name, phone, description, then the in-progress guard. CompanyName and
            // ProjectCount are optional.
            if (SignInPublic.userName == "")
            {
                _publicHelper.Tipsshow("Please_Login_First".GetLanguage(_globalVariable));
                return;
            }

            if (string.IsNullOrEmpty(Name))
            {
                _publicHelper.Tipsshow("Please_Enter_Name".GetLanguage(_globalVariable));
                return;
            }

            if (string.IsNullOrEmpty(PhoneNumber))
            {
                _publicHelper.Tipsshow("Please_Enter_Phone".GetLanguage(_globalVariable));
                return;
            }

            if (string.IsNullOrEmpty(ContentDescription))
            {
                _publicHelper.Tipsshow("Please_Enter_Desc".GetLanguage(_globalVariable));
                return;
            }

            // The in-progress check comes after field validation, so a second click while a
            // submission runs still gets field tips before the "Submitting" tip.
            if (IsUpdating)
            {
                _publicHelper.Tipsshow("Submitting".GetLanguage(_globalVariable));
                return;
            }

            IsUpdating = true;
            // Uploads and the request run off the UI thread. The outer await keeps IsUpdating set
            // until the whole body has finished, including the UI-thread handling of the result.
            await Task.Run(async () =>
            {
                _logHelper.WriteInfo(nameof(FeedbackViewModel), $"开始提交反馈信息:{IsUpdating}");
                // 上传图片
                var imageUrl = string.Empty;
                var videoUrl = string.Empty;
                var attachmentUrl = string.Empty;
                // One token is fetched per submission and shared by all three uploads, even when
                // no file is attached.
                var token = await AuthorizeHelper.ObtainSevenCowCloudTokenAsync();

                // The upload key combines a folder for today's date (yyyy_MM_dd), the current Unix
                // seconds and the original file name, so sending the same file again in a later
                // second yields a distinct key.
                if (HasSelfCheckPageImage)
                {
                    // Without a token, the lambda returns before any request is sent. IsUpdating
                    // is still reset afterwards, and no tip is shown.
                    if (token == null) return;
                    // 上传到七牛云
                    var ret = AuthorizeHelper.ImageUpload($"cloud_developer/image/{DateTime.Today.ToString("yyyy_MM_dd")}/{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}_{SelfCheckPageImageName}", SelfCheckPageImagePath, token.token);
                    // The stored URL is the token's base URL and the returned key, joined by "/".
                    imageUrl = token.url + "/" + ret.key;
                }

                if (HasFaultVideo)
                {
                    // Same token check and key pattern as the image, under the prefix shown here.
                    if (token == null) return;
                    // 上传到七牛云
                    var retVideo = AuthorizeHelper.ImageUpload($"hanyinguanjia/feedback/{DateTime.Today.ToString("yyyy_MM_dd")}/{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}_{FaultVideoName}", FaultVideoPath, token.token);
                    videoUrl = token.url + "/" + retVideo.key;
                }

                if (HasAttachment)
                {
                    if (token == null) return;
                    // 上传到七牛云
                    var retAttachment = AuthorizeHelper.ImageUpload($"hanyinguanjia/feedback/{DateTime.Today.ToString("yyyy_MM_dd")}/{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}_{AttachmentName}", AttachmentPath, token.token);
                    attachmentUrl = token.url + "/" + retAttachment.key;
                }

                // A blank or non-numeric ProjectCount fails TryParse and leaves cc at 0: "12" is
                // sent as 12, while "12a" or "" is sent as 0.
                int.TryParse(ProjectCount, out var cc);

                // An empty string is passed for each file URL whose slot had nothing attached.
                var response = await HttpHelper.AddSuggestion(Name, PhoneNumber, CompanyName, cc, ContentDescription, imageUrl, videoUrl, attachmentUrl);

                // A null response means success; any text returned is treated as an error message.
                // Either is shown, and the form reset, on the UI thread that owns the bound properties.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (response == null)
                    {
                        _publicHelper.Tipsshow("Submit_Success".GetLanguage(_globalVariable));

                        // 清空输入
                        Name = string.Empty;
                        PhoneNumber = string.Empty;
                        CompanyName = string.Empty;
                        ProjectCount = string.Empty;
                        ContentDescription = string.Empty;
                        SelfCheckPageImage = null;
                        HasSelfCheckPageImage = false;
                        SelfCheckPageImagePath = null;
                        SelfCheckPageImageName = string.Empty;
                        FaultVideoThumbnail = null;
                        HasFaultVideo = false;
                        FaultVideoPath = null;
                        FaultVideoName = string.Empty;
                        AttachmentImage = null;
                        HasAttachment = false;
                        AttachmentPath = null;
                        AttachmentName = string.Empty;
                    }
                    else if (response.Contains("The value is not a phone number or telephone type."))
                    {
                        _publicHelper.Tipsshow("Please_Enter_Valid_Phone".GetLanguage(_globalVariable));
                        // Only the rejected phone number is cleared; the rest is kept for the retry.
                        PhoneNumber = string.Empty;
                    }
                    else
                    {
                        // Any other returned text gets a generic failure tip, and the form is left
                        // as typed.
                        _publicHelper.Tipsshow("Submit_Fail".GetLanguage(_globalVariable));
                    }
                });
            });
            // Reached only when nothing threw; after an exception, the catch block resets the flag
            // instead.
            IsUpdating = false;
        }
        catch (Exception ex)
        {
            // The error is only logged and the user sees no tip. IsUpdating is cleared on the UI
            // thread so the form can be submitted again.
            _logHelper.WriteError(nameof(FeedbackViewModel), ex);
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                IsUpdating = false;
                _logHelper.WriteInfo(nameof(FeedbackViewModel), $"开始提交反馈信息异常:{IsUpdating}");
            });
        }
    }

    [RelayCommand]
    public async Task PhoneNumberChange()
    {
        try
        {
            // Runs when the phone text changes and strips every non-digit, so "12-34 5" becomes
            // "12345". An all-digit or empty value matches ^\d*$ and is left alone, so the
            // property is not set again. A null PhoneNumber makes Regex.IsMatch throw
            // ArgumentNullException, which the catch block logs.
            if (!Regex.IsMatch(PhoneNumber, @"^\d*$"))
            {
                // 替换文本中所有非数字字符为空字符串
                var onlyDigits = Regex.Replace(PhoneNumber, "[^\\d]", "");
                // 更新绑定到 TextBox 的属性
                PhoneNumber = onlyDigits;
            }

        }
        catch (Exception ex)
        {
            _logHelper.WriteError(nameof(FeedbackViewModel), ex);
        }
    }
}
