/*
 * Backs a certification form where the user enters either enterprise or individual details and
 * attaches photos of a business license and both sides of an ID card. Region choice is a cascade:
 * the constructor starts loading provinces, and each province or city setter refills the
 * collection one level down from that item's Children and clears the lower selections. Each of the
 * three images has the same group of members: a Bitmap, a Has flag, a path and a file name. A
 * select command fills these from a file picker, and a remove command disposes the bitmap and
 * resets them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Models;

namespace DorbeTix.ViewModels.Pages;

public partial class FillCertificationInfoViewModel : ViewModelBase
{
    /// <summary>
    /// Passed to GetLanguage so that picker titles and error text come from localized resource
    /// keys.
    /// </summary>
    private readonly GlobalVariable _globalVariable;
    /// <summary>
    /// Used only to show the image load failure tip in the select commands.
    /// </summary>
    private readonly PublicHelper _publicHelper;

    #region 属性

    #region 企业

    private bool _isIndividualUser;
    public bool IsIndividualUser
    {
        get => _isIndividualUser;
        set => SetProperty(ref _isIndividualUser, value);
    }

    /// <summary>
    /// 所有地区列表（原始数据）
    /// </summary>
    public List<RegionItemModel> AllRegions { get; set; }

    /// <summary>
    /// 企业信息-企业名称
    /// </summary>
    private string _enterpriseName;
    public string EnterpriseName
    {
        get => _enterpriseName;
        set => SetProperty(ref _enterpriseName, value);
    }

    /// <summary>
    /// 企业信息-企业简称
    /// </summary>
    private string _enterpriseShortName;
    public string EnterpriseShortName
    {
        get => _enterpriseShortName;
        set => SetProperty(ref _enterpriseShortName, value);
    }

    /// <summary>
    /// 企业信息-统一社会信用代码
    /// </summary>
    private string _socialCreditCode;
    public string SocialCreditCode
    {
        get => _socialCreditCode;
        set => SetProperty(ref _socialCreditCode, value);
    }

    /// <summary>
    /// 企业信息-企业法人名称
    /// </summary>
    private string _enterpriseAuthenticatorName;
    public string EnterpriseAuthenticatorName
    {
        get => _enterpriseAuthenticatorName;
        set => SetProperty(ref _enterpriseAuthenticatorName, value);
    }

    /// <summary>
    /// 企业信息-企业经营领域
    /// </summary>
    private string _enterpriseBusinessArea;
    public string EnterpriseBusinessArea
    {
        get => _enterpriseBusinessArea;
        set => SetProperty(ref _enterpriseBusinessArea, value);
    }

    /// <summary>
    /// 选中的省份
    /// </summary>
    private RegionItemModel _selectedEnterpriseProvince;
    public RegionItemModel SelectedEnterpriseProvince
    {
        get => _selectedEnterpriseProvince;
        // The cascade runs on every assignment, because the result of SetProperty is ignored.
        // Setting the same province again therefore still rebuilds the cities and resets the city
        // and district. A null province leaves both lower lists empty.
        set
        {
            SetProperty(ref _selectedEnterpriseProvince, value);

            // 级联加载：更新城市列表
            EnterpriseCities.Clear();
            if (value?.Children != null)
            {
                foreach (var c in value.Children)
                {
                    EnterpriseCities.Add(c);
                }
            }

            // 重置下级选择
            SelectedEnterpriseCity = null;
            // Setting the city to null above already runs the city setter, which empties the
            // districts and nulls the district, so these two steps leave the same end state.
            EnterpriseDistricts.Clear();
            SelectedEnterpriseDistrict = null;
        }
    }

    /// <summary>
    /// 选中的城市
    /// </summary>
    private RegionItemModel _selectedEnterpriseCity;
    public RegionItemModel SelectedEnterpriseCity
    {
        get => _selectedEnterpriseCity;
        // The city is rebuilt from its Children the same way as the province, one level lower. A
        // null or childless city leaves the district list empty.
        set
        {
            SetProperty(ref _selectedEnterpriseCity, value);

            // 级联加载：更新区县列表
            EnterpriseDistricts.Clear();
            if (value?.Children != null)
            {
                foreach (var d in value.Children)
                {
                    EnterpriseDistricts.Add(d);
                }
            }

            // 重置下级选择
            SelectedEnterpriseDistrict = null;
        }
    }

    /// <summary>
    /// 选中的区县
    /// </summary>
    private RegionItemModel _selectedEnterpriseDistrict;
    /// <summary>
    /// The lowest level has no cascade, so setting it only raises change notification.
    /// </summary>
    public RegionItemModel SelectedEnterpriseDistrict
    {
        get => _selectedEnterpriseDistrict;
        set => SetProperty(ref _selectedEnterpriseDistrict, value);
    }

    /// <summary>
    /// 营业执照图片
    /// </summary>
    private Bitmap? _businessLicenseImage;

    /// <summary>
    /// It is kept in step with HasBusinessLicenseImage and BusinessLicenseImagePath by the select
    /// and remove commands below, not by this setter.
    /// </summary>
    public Bitmap? BusinessLicenseImage
    {
        get => _businessLicenseImage;
        set => SetProperty(ref _businessLicenseImage, value);
    }

    private bool _hasBusinessLicenseImage;
    /// <summary>
    /// True only after a bitmap has decoded successfully. While true, the select command returns at
    /// once, so the remove command must run before another file can be picked.
    /// </summary>
    public bool HasBusinessLicenseImage
    {
        get => _hasBusinessLicenseImage;
        set => SetProperty(ref _hasBusinessLicenseImage, value);
    }

    /// <summary>
    /// 营业执照的图片路径
    /// </summary>
    private string _businessLicenseImagePath;
    public string BusinessLicenseImagePath
    {
        get => _businessLicenseImagePath;
        set => SetProperty(ref _businessLicenseImagePath, value);
    }

    /// <summary>
    /// 营业执照-选择的文件名
    /// </summary>
    private string _businessLicenseImageName;
    public string BusinessLicenseImageName
    {
        get => _businessLicenseImageName;
        set => SetProperty(ref _businessLicenseImageName, value);
    }

    #endregion

    #region 个人

    /// <summary>
    /// 个人信息-个人实名
    /// </summary>
    private string _individualAuthenticatorName;
    public string IndividualAuthenticatorName
    {
        get => _individualAuthenticatorName;
        set => SetProperty(ref _individualAuthenticatorName, value);
    }

    /// <summary>
    /// 个人信息-个人从业领域
    /// </summary>
    private string _individualBusinessArea;
    public string IndividualBusinessArea
    {
        get => _individualBusinessArea;
        set => SetProperty(ref _individualBusinessArea, value);
    }

    /// <summary>
    /// 个人信息-身份证号
    /// </summary>
    private string _individualIDCard;
    public string IndividualIDCard
    {
        get => _individualIDCard;
        set => SetProperty(ref _individualIDCard, value);
    }

    /// <summary>
    /// 选中的个人Province
    /// </summary>
    private RegionItemModel _selectedIndividualProvince;
    public RegionItemModel SelectedIndividualProvince
    {
        get => _selectedIndividualProvince;
        // Mirrors the enterprise cascade but uses the Individual collections, so changing one
        // form's region does not disturb the other.
        set
        {
            SetProperty(ref _selectedIndividualProvince, value);

            // 级联加载：更新城市列表
            IndividualCities.Clear();
            if (value?.Children != null)
            {
                foreach (var c in value.Children)
                {
                    IndividualCities.Add(c);
                }
            }

            // 重置下级选择
            SelectedIndividualCity = null;
            IndividualDistricts.Clear();
            SelectedIndividualDistrict = null;
        }
    }

    /// <summary>
    /// 选中的个人城市
    /// </summary>
    private RegionItemModel _selectedIndividualCity;
    public RegionItemModel SelectedIndividualCity
    {
        get => _selectedIndividualCity;
        set
        {
            SetProperty(ref _selectedIndividualCity, value);

            // 级联加载：更新区县列表
            IndividualDistricts.Clear();
            if (value?.Children != null)
            {
                foreach (var d in value.Children)
                {
                    IndividualDistricts.Add(d);
                }
            }

            // 重置下级选择
            SelectedIndividualDistrict = null;
        }
    }

    /// <summary>
    /// 选中的个人区县
    /// </summary>
    private RegionItemModel _selectedIndividualDistrict;
    public RegionItemModel SelectedIndividualDistrict
    {
        get => _selectedIndividualDistrict;
        set => SetProperty(ref _selectedIndividualDistrict, value);
    }

    /// <summary>
    /// 身份证-国徽面-图片
    /// </summary>
    private Bitmap? _idCardEmblemImage;

    public Bitmap? IdCardEmblemImage
    {
        get => _idCardEmblemImage;
        set => SetProperty(ref _idCardEmblemImage, value);
    }

    private bool _hasIdCardEmblemImage;
    public bool HasIdCardEmblemImage
    {
        get => _hasIdCardEmblemImage;
        set => SetProperty(ref _hasIdCardEmblemImage, value);
    }

    /// <summary>
    /// 身份证-国徽面-图片路径
    /// </summary>
    private string _idCardEmblemImagePath;
    public string IdCardEmblemImagePath
    {
        get => _idCardEmblemImagePath;
        set => SetProperty(ref _idCardEmblemImagePath, value);
    }

    /// <summary>
    /// 身份证-国徽面-选择的文件名
    /// </summary>
    private string _idCardEmblemImageName;
    public string IdCardEmblemImageName
    {
        get => _idCardEmblemImageName;
        set => SetProperty(ref _idCardEmblemImageName, value);
    }

    /// <summary>
    /// 身份证-人像面-图片
    /// </summary>
    private Bitmap? _idCardPortraitImage;

    public Bitmap? IdCardPortraitImage
    {
        get => _idCardPortraitImage;
        set => SetProperty(ref _idCardPortraitImage, value);
    }

    private bool _hasIdCardPortraitImage;
    public bool HasIdCardPortraitImage
    {
        get => _hasIdCardPortraitImage;
        set => SetProperty(ref _hasIdCardPortraitImage, value);
    }

    /// <summary>
    /// 身份证-人像面-图片路径
    /// </summary>
    private string _idCardPortraitImagePath;
    public string IdCardPortraitImagePath
    {
        get => _idCardPortraitImagePath;
        set => SetProperty(ref _idCardPortraitImagePath, value);
    }

    /// <summary>
    /// 身份证-人像面-选择的文件名
    /// </summary>
    private string _idCardPortraitImageName;
    public string IdCardPortraitImageName
    {
        get => _idCardPortraitImageName;
        set => SetProperty(ref _idCardPortraitImageName, value);
    }

    #endregion

    // 企业认证
    public ObservableCollection<RegionItemModel> EnterpriseProvinces { get; set; } = new();
    /// <summary>
    /// Its contents are replaced on each province change with the same RegionItemModel instances
    /// found in the selected province's Children.
    /// </summary>
    public ObservableCollection<RegionItemModel> EnterpriseCities { get; set; } = new();
    public ObservableCollection<RegionItemModel> EnterpriseDistricts { get; set; } = new();

    // 个人认证
    public ObservableCollection<RegionItemModel> IndividualProvinces { get; set; } = new();
    public ObservableCollection<RegionItemModel> IndividualCities { get; set; } = new();
    public ObservableCollection<RegionItemModel> IndividualDistricts { get; set; } = new();

    #endregion

    /// <summary>
    /// InitRegions is not awaited here, so the province lists are still empty when the constructor
    /// returns and fill in later as the fetch completes.
    /// </summary>
    public FillCertificationInfoViewModel(GlobalVariable globalVariable, PublicHelper publicHelper)
    {
        _globalVariable = globalVariable;
        _publicHelper = publicHelper;

        InitRegions();
    }

    #region 地区选择

    public async void InitRegions()
    {
        // 地区选择-企业
        EnterpriseProvinces.Clear();
        // The result is iterated directly, one top level item per province entry.
        var regions = await AuthorizeHelper.GetRegionsAsync(null);
        foreach (var province in regions)
        {
            EnterpriseProvinces.Add(province);
        }

        // 地区选择-个人
        IndividualProvinces.Clear();
        // Copied from EnterpriseProvinces rather than fetched again, so both forms list the same
        // RegionItemModel instances from a single request.
        foreach (var province in EnterpriseProvinces)
        {
            IndividualProvinces.Add(province);
        }
    }

    #endregion

    #region 身份证-国徽面-选择图片

    /// <summary>
    /// The RelayCommand attribute generates a SelectIdCardEmblemImageCommand property for the view
    /// to bind to. This pattern repeats for the other select and remove methods.
    /// </summary>
    [RelayCommand]
    private async Task SelectIdCardEmblemImage()
    {
        // An image is already loaded, so picking is skipped until RemoveIdCardEmblemImage clears
        // the flag.
        if (HasIdCardEmblemImage)
        {
            return;
        }

        var files = await FileHelpers.SelectFile(
            "Select_Image".GetLanguage(_globalVariable),
            "Image_File".GetLanguage(_globalVariable),
            new[] { "*.jpg", "*.jpeg", "*.png", "*.bmp" },
            new[] { "image/jpeg", "image/png", "image/bmp" });
        // A null result ends the command with nothing changed.
        if (files == null)
        {
            return;
        }

        // Only the first selected file is used. Its name is stored before the path check, so the
        // name can be set even when no image ends up loaded.
        IdCardEmblemImageName = files[0].Name ?? string.Empty;
        // With no local path there is nothing to decode, so the command returns and the image,
        // flag and path stay unset.
        if (string.IsNullOrEmpty(files[0]?.Path.LocalPath))
        {
            return;
        }

        try
        {
            IdCardEmblemImagePath = files[0].Path.LocalPath;
            // The Bitmap constructor reads and decodes the file immediately, so an unreadable or
            // corrupt file throws here and lands in the catch.
            IdCardEmblemImage = new Bitmap(files[0].Path.LocalPath);
            // The flag is set last, so it becomes true only after the decode has succeeded.
            HasIdCardEmblemImage = true;
        }
        catch (Exception e)
        {
            // A decode failure is shown to the user with the exception text. The image property
            // and the flag are left as they were, and the path is cleared, so all three stay empty.
            IdCardEmblemImagePath = null;
            _publicHelper.Tipsshow(string.Format("Load_Image_Failed_WithMsg".
                GetLanguage(_globalVariable), e.Message));
            return;
        }
    }

    [RelayCommand]
    private void RemoveIdCardEmblemImage()
    {
        // Disposing before nulling releases the bitmap's resources, since the property is the only
        // reference this class keeps. After this, the select command accepts a new file again.
        IdCardEmblemImage?.Dispose();
        IdCardEmblemImage = null;
        HasIdCardEmblemImage = false;
        // The stored file name is left as it was. Only the image, the flag and the path are reset.
        IdCardEmblemImagePath = null;
    }

    #endregion

    #region 身份证-人像面-选择图片

    /// <summary>
    /// Works the same way as SelectIdCardEmblemImage, but fills the portrait side members.
    /// </summary>
    [RelayCommand]
    private async Task SelectIdCardPortraitImage()
    {
        if (HasIdCardPortraitImage)
        {
            return;
        }

        var files = await FileHelpers.SelectFile(
            "Select_Image".GetLanguage(_globalVariable),
            "Image_File".GetLanguage(_globalVariable),
            new[] { "*.jpg", "*.jpeg", "*.png", "*.bmp" },
            new[] { "image/jpeg", "image/png", "image/bmp" });
        if (files == null)
        {
            return;
        }

        IdCardPortraitImageName = files[0].Name ?? string.Empty;
        // Unlike the emblem version, files[0] is dereferenced without a null conditional here.
        if (string.IsNullOrEmpty(files[0].Path.LocalPath))
        {
            return;
        }

        try
        {
            IdCardPortraitImagePath = files[0].Path.LocalPath;
            IdCardPortraitImage = new Bitmap(files[0].Path.LocalPath);
            HasIdCardPortraitImage = true;
        }
        catch (Exception e)
        {
            // On a decode failure only the path is cleared, and the exception message is shown in
            // the localized tip.
            IdCardPortraitImagePath = null;
            _publicHelper.Tipsshow(string.Format("Load_Image_Failed_WithMsg"
                .GetLanguage(_globalVariable), e.Message));
            return;
        }
    }

    [RelayCommand]
    private void RemoveIdCardPortraitImage()
    {
        // The same reset as for the emblem side: dispose, null the image, clear the flag and path,
        // and leave the name.
        IdCardPortraitImage?.Dispose();
        IdCardPortraitImage = null;
        HasIdCardPortraitImage = false;
        IdCardPortraitImagePath = null;
    }

    #endregion

    #region 营业执照-选择图片

    /// <summary>
    /// Works the same way as the two ID card commands, filling the business license members.
    /// </summary>
    [RelayCommand]
    private async Task SelectBusinessLicenseImage()
    {
        if (HasBusinessLicenseImage)
        {
            return;
        }

        var files = await FileHelpers.SelectFile(
            "Select_Image".GetLanguage(_globalVariable),
            "Image_File".GetLanguage(_globalVariable),
            new[] { "*.jpg", "*.jpeg", "*.png", "*.bmp" },
            new[] { "image/jpeg", "image/png", "image/bmp" });
        if (files == null)
        {
            return;
        }

        BusinessLicenseImageName = files[0].Name ?? string.Empty;
        if (string.IsNullOrEmpty(files[0].Path.LocalPath))
        {
            return;
        }

        try
        {
            // The path is stored before decoding so it can be cleared again if the Bitmap
            // constructor throws.
            BusinessLicenseImagePath = files[0].Path.LocalPath;
            BusinessLicenseImage = new Bitmap(files[0].Path.LocalPath);
            HasBusinessLicenseImage = true;
        }
        catch (Exception e)
        {
            // This leaves the license path empty to match the unset image and flag after a failed
            // load.
            BusinessLicenseImagePath = null;
            _publicHelper.Tipsshow(string.Format("Load_Image_Failed_WithMsg".
                GetLanguage(_globalVariable), e.Message));
            return;
        }
    }

    [RelayCommand]
    private void RemoveBusinessLicenseImage()
    {
        // Releases the decoded license image before dropping it, and clears the flag so the select
        // command runs again.
        BusinessLicenseImage?.Dispose();
        BusinessLicenseImage = null;
        HasBusinessLicenseImage = false;
        BusinessLicenseImagePath = null;
    }

    #endregion
}
