/*
 * Drives a three-step certification wizard: step 1 picks the customer type, step 2 fills in the
 * form and submits it, and step 3 shows the submitted-for-review view. CurrentStep and
 * CurrentStepContent move together. Each step's child view model is created once in InitTabItem
 * and then reused, so InitTabItem has to run before InitBinding or the step commands touch those
 * fields. InitBinding places the wizard from the shared AuthorizeHelper.AuthorizeStatus. NextStep
 * checks the current step through ValidateCurrentStep and, on step 2, gets the tokens, uploads the
 * images and submits the form. PreviousStep walks back one step and keeps the data already
 * entered.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Models;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DorbeTix.ViewModels.Pages
{
    public partial class AuthorizeCertificationViewModel : ViewModelBase
    {
        /// <summary>
        /// Services handed in by the constructor: _globalVariable supplies the language for every
        /// GetLanguage lookup, _publicHelper shows the tip messages, and _globalEvent raises the
        /// sign-in, notice and view-switch events.
        /// </summary>
        private readonly GlobalVariable _globalVariable;
        private readonly IGlobalEvent _globalEvent;
        private readonly PublicHelper _publicHelper;

        /// <summary>
        /// Child view models for steps 1, 2 and 3. They are null until InitTabItem creates them and
        /// are then kept, so moving back and forward between steps keeps what the user entered.
        /// </summary>
        private SelectCustomerTypeViewModel _selectCustomerTypeViewModel;
        private FillCertificationInfoViewModel _fillCertificationInfoViewModel;
        private SubmitForReviewViewModel _submitForReviewViewModel;

        /// <summary>
        /// 当前步骤，初始值为1
        /// </summary>
        private int _currentStep = 1;
        /// <summary>
        /// The setter notifies every property derived from the step, even when SetProperty finds
        /// the value unchanged, so the bound step flags, line widths and button text stay in sync.
        /// For example, step 2 gives ConnectionLine1Width 326 and ConnectionLine2Width 0, while
        /// step 3 gives 326 for both.
        /// </summary>
        public int CurrentStep
        {
            get => _currentStep;
            set
            {
                SetProperty(ref _currentStep, value);
                OnPropertyChanged(nameof(CanNavigateBack));
                OnPropertyChanged(nameof(ConnectionLine1Width));
                OnPropertyChanged(nameof(ConnectionLine2Width));
                OnPropertyChanged(nameof(SubmitButtonText));
                OnPropertyChanged(nameof(StepThree));
                OnPropertyChanged(nameof(StepTwo));
            }
        }

        /// <summary>
        /// 步骤1完成状态
        /// </summary>
        private bool _step1Completed;
        public bool Step1Completed
        {
            get => _step1Completed;
            set => SetProperty(ref _step1Completed, value);
        }

        /// <summary>
        /// 步骤2完成状态
        /// </summary>
        private bool _step2Completed;
        public bool Step2Completed
        {
            get => _step2Completed;
            set => SetProperty(ref _step2Completed, value);
        }

        /// <summary>
        /// 步骤3完成状态
        /// </summary>
        private bool _step3Completed;
        public bool Step3Completed
        {
            get => _step3Completed;
            set => SetProperty(ref _step3Completed, value);
        }

        // 当前步骤内容属性
        private ViewModelBase _currentStepContent;
        public ViewModelBase CurrentStepContent
        {
            get => _currentStepContent;
            set => SetProperty(ref _currentStepContent, value);
        }

        /// <summary>
        /// 提交中状态
        /// </summary>
        private bool _IsSubmit;
        public bool IsSubmit
        {
            get => _IsSubmit;
            set => SetProperty(ref _IsSubmit, value);
        }

        /// <summary>
        /// 是否处于第一步
        /// </summary>
        public bool CanNavigateBack => CurrentStep == 1;



        /// <summary>
        /// 当前是否为步骤二、步骤三
        /// </summary>
        public bool StepTwo => CurrentStep == 2;
        /// <summary>
        /// True only on step 3. Like StepTwo, it is recomputed on each read and is announced by the
        /// CurrentStep setter.
        /// </summary>
        public bool StepThree => CurrentStep == 3;


        /// <summary>
        /// 第一条连接线宽度(进入步骤2后变为326)
        /// </summary>
        public double ConnectionLine1Width => CurrentStep >= 2 ? 326 : 0;
        /// <summary>
        /// 第二条连接线宽度(进入步骤3后变为326)
        /// </summary>
        public double ConnectionLine2Width => CurrentStep >= 3 ? 326 : 0;

        /// <summary>
        /// 根据当前步骤返回提交按钮文本
        /// </summary>
        public string SubmitButtonText
        {
            get
            {
                // Step 3 shows the localized Certification label. Steps 1 and 2, and any other
                // value, show Next.
                return CurrentStep switch
                {
                    3 => "Certification".GetLanguage(_globalVariable),
                    _ => "Next".GetLanguage(_globalVariable)
                };
            }
        }

        public ICommand SelectTabCommand { get; }

        /// <summary>
        /// Only stores the services. The step view models are built later, in InitTabItem.
        /// </summary>
        public AuthorizeCertificationViewModel(GlobalVariable globalVariable, IGlobalEvent globalEvent, PublicHelper publicHelper)
        {
            _globalVariable = globalVariable;
            _globalEvent = globalEvent;
            _publicHelper = publicHelper;
        }
        /// <summary>
        /// Yields once through the short delay, then builds the three step view models and shows
        /// step 1. Only the fill-in step receives the shared services.
        /// </summary>
        public override async Task InitTabItem()
        {
            await Task.Delay(1);

            _selectCustomerTypeViewModel = new SelectCustomerTypeViewModel();
            _fillCertificationInfoViewModel = new FillCertificationInfoViewModel(_globalVariable, _publicHelper);
            _submitForReviewViewModel = new SubmitForReviewViewModel();

            // 初始显示第一个Tab
            CurrentStepContent = _selectCustomerTypeViewModel;
            // Raised even though CurrentStep has not changed, so the bound button re-reads its
            // localized text.
            OnPropertyChanged(nameof(SubmitButtonText));
        }

        /// <summary>
        /// Places the wizard each time the page is bound. A stored status of 3 jumps straight to
        /// step 3 and the review view. Otherwise a wizard on step 2 keeps its form and only raises
        /// NofI_UpdateNotice, and any other step restarts at step 1.
        /// </summary>
        public override void InitBinding()
        {
            if (AuthorizeHelper.AuthorizeStatus != null)
            {
                // A status other than 3 falls through to the normal placement below.
                if (AuthorizeHelper.AuthorizeStatus?.status == 3)
                {
                    CurrentStep = 3;
                    Step2Completed = true;
                    Step3Completed = false;
                    CurrentStepContent = _submitForReviewViewModel;
                    // base.InitBinding is called on both paths, including this early return.
                    base.InitBinding();
                    return;
                }
            }
            // Only step 2 is left untouched, so a half-filled form survives rebinding. Steps 1 and
            // 3 both restart at step 1, with Step1Completed set and the other two flags cleared.
            if (CurrentStep != 2)
            {
                CurrentStep = 1;
                Step1Completed = true;
                Step2Completed = false;
                Step3Completed = false;
                CurrentStepContent = _selectCustomerTypeViewModel;
            }
            else
            {
                _globalEvent.NofI_UpdateNotice();
            }

            base.InitBinding();
        }

        /// <summary>
        /// 切换标签页 <see cref="NextStepCommand"/>
        /// </summary>
        [RelayCommand]
        private async Task NextStep()
        {
            // Generated as NextStepCommand. Nothing happens unless ValidateCurrentStep passes, and
            // that check also sends a signed-out user to sign-in.
            if (!ValidateCurrentStep()) return;

            // Step 1 only advances, step 2 performs the whole submission, and step 3 just marks
            // completion.
            switch (CurrentStep)
            {
                case 1:
                    Step1Completed = true;
                    CurrentStep = 2;
                    // Copies the choice made in step 1, so the form, ValidateCurrentStep and the
                    // branch below all use the selected customer type.
                    _fillCertificationInfoViewModel.IsIndividualUser = _selectCustomerTypeViewModel.IsPersonAuthorize; // 同步状态
                    CurrentStepContent = _fillCertificationInfoViewModel;
                    break;
                case 2:
                    // IsSubmit marks the busy state and is cleared again both when no cloud token
                    // is found and once the submission result is known. The 100 ms wait comes
                    // before any network call.
                    IsSubmit = true;
                    await Task.Delay(100);
                    // Step2Completed is set here, before the token and upload calls run.
                    Step2Completed = true;

                    // cloudToken carries the upload token and the base url for image links. When
                    // it is null, the uploads receive a null token and each link starts with just
                    // "/".
                    SevenCowCloudTokenData cloudToken = await AuthorizeHelper.ObtainSevenCowCloudTokenAsync();
                    // A fresh login supplies cloud_token. When the call or the field is null, the
                    // value already held in AuthorizeHelper.CloudToken is kept.
                    string? cloudToken1 = (await AuthorizeHelper.AuthorizedLoginAsync(SignInPublic.userId, SignInPublic.token))?.cloud_token;
                    if(cloudToken1 != null)
                    {
                        AuthorizeHelper.CloudToken = cloudToken1;
                    }
                    // With no cloud token at all, the submission stops here and the review
                    // submission prompt is shown.
                    if (string.IsNullOrEmpty(AuthorizeHelper.CloudToken))
                    {
                        IsSubmit = false;
                        _publicHelper.Tipsshow("Review_Submission_Prompt".GetLanguage(_globalVariable));
                        return;
                    }
                    // msg stays empty only when the server call returns an empty result. Any text,
                    // including the local "upload failed" marker, counts as failure.
                    var msg = "";
                    if (_fillCertificationInfoViewModel.IsIndividualUser)
                    {
                        // The object key is cloud_developer/image/, then a folder named for
                        // today's local date as yyyy_MM_dd, then the current UTC Unix seconds, an
                        // underscore and the chosen file name, e.g. <folder>/<seconds>_front.png.
                        // Uploads made in the same second differ only by file name.
                        var idCardEmblem = AuthorizeHelper.ImageUpload($"cloud_developer/image/{DateTime.Today.ToString("yyyy_MM_dd")}/{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}_{_fillCertificationInfoViewModel.IdCardEmblemImageName}", _fillCertificationInfoViewModel.IdCardEmblemImagePath, cloudToken?.token);
                        // The stored link is the token's base url, a slash and the key returned by
                        // the upload.
                        string url2 = cloudToken?.url + "/" + idCardEmblem?.key;

                        var idCardPortrait = AuthorizeHelper.ImageUpload($"cloud_developer/image/{DateTime.Today.ToString("yyyy_MM_dd")}/{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}_{_fillCertificationInfoViewModel.IdCardPortraitImageName}", _fillCertificationInfoViewModel.IdCardPortraitImagePath, cloudToken?.token);
                        string url3 = cloudToken?.url + "/" + idCardPortrait?.key;

                        // The ! on the region selections relies on ValidateCurrentStep having
                        // already rejected a null province, city or district.
                        IndividualModel individual = new IndividualModel
                        {
                            AuthenticatorName = _fillCertificationInfoViewModel.IndividualAuthenticatorName,
                            IDCard = _fillCertificationInfoViewModel.IndividualIDCard,
                            BusinessArea = _fillCertificationInfoViewModel.IndividualBusinessArea,
                            Province = _fillCertificationInfoViewModel.SelectedIndividualProvince!.Name,
                            City = _fillCertificationInfoViewModel.SelectedIndividualCity!.Name,
                            District = _fillCertificationInfoViewModel.SelectedIndividualDistrict!.Name,
                            IdCardEmblemUrl = url2,
                            IdCardPortraitUrl = url3
                        };
                        // Type 1 is individual and 2 is enterprise. The model for the other type
                        // is passed as null.
                        // A failed upload (null, also without an upload token) is not submitted; it ends as a
                        // failed submission.
                        msg = idCardEmblem == null || idCardPortrait == null ? "upload failed" : await AuthorizeHelper.UpdateAuthenticationAsync(1, individual, null, AuthorizeHelper.CloudToken ?? "");
                    }
                    else
                    {
                        // The enterprise path uploads one image, the business licence, under a
                        // fixed file name after the seconds prefix.
                        var businessLicense = AuthorizeHelper.ImageUpload($"cloud_developer/image/{DateTime.Today.ToString("yyyy_MM_dd")}/{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}_营业执照.jpg", _fillCertificationInfoViewModel.BusinessLicenseImagePath, cloudToken?.token);
                        string url1 = cloudToken?.url + "/" + businessLicense?.key;

                        // As in the individual branch, validation ran first, so the region
                        // selections are not null here.
                        EnterpriseModel enterprise = new EnterpriseModel
                        {
                            SocialCreditCode = _fillCertificationInfoViewModel.SocialCreditCode,
                            AuthenticatorName = _fillCertificationInfoViewModel.EnterpriseAuthenticatorName,
                            BusinessArea = _fillCertificationInfoViewModel.EnterpriseBusinessArea,
                            Province = _fillCertificationInfoViewModel.SelectedEnterpriseProvince!.Name,
                            City = _fillCertificationInfoViewModel.SelectedEnterpriseCity!.Name,
                            District = _fillCertificationInfoViewModel.SelectedEnterpriseDistrict!.Name,
                            BusinessLicenseUrl = url1,
                            Name = _fillCertificationInfoViewModel.EnterpriseName,
                            ShortName = _fillCertificationInfoViewModel.EnterpriseShortName
                        };
                        // The server is called only after a successful upload. Type 2 sends the
                        // enterprise model and null for the individual one.
                        msg = businessLicense == null ? "upload failed" : await AuthorizeHelper.UpdateAuthenticationAsync(2, null, enterprise, AuthorizeHelper.CloudToken ?? "");
                    }
                    IsSubmit = false;
                    if (string.IsNullOrEmpty(msg))
                    {

                        // On success the wizard moves to step 3, awaits Exec_UpdateNotice, and
                        // then shows the review view.
                        CurrentStep = 3;
                        Step3Completed = true;
                        await _globalEvent.Exec_UpdateNotice();
                        CurrentStepContent = _submitForReviewViewModel;
                    }
                    else
                    {
                        // Any failure keeps the wizard on step 2 with the entered data and shows
                        // the AuditResults tip, not the text of msg.
                        _publicHelper.Tipsshow("AuditResults".GetLanguage(_globalVariable));
                    }
                    break;
                // Step 3 only sets its completion flag, since there is no later step.
                case 3:
                    // 完成认证逻辑
                    Step3Completed = true;
                    break;
            }
        }


        /// <summary>
        /// 上一步 <see cref="PreviousStepCommand"/>
        /// </summary>
        [RelayCommand]
        private void PreviousStep()
        {
            // Generated as PreviousStepCommand. It steps back by one and reuses that step's view
            // model, so entered data is kept. On step 1 it does nothing, and the completion flags
            // are never cleared.
            switch (CurrentStep)
            {
                case 2:
                    CurrentStep = 1;
                    CurrentStepContent = _selectCustomerTypeViewModel;
                    break;
                case 3:
                    CurrentStep = 2;
                    CurrentStepContent = _fillCertificationInfoViewModel;
                    break;
            }
        }

        /// <summary>
        /// Decides whether NextStep may proceed. An empty userName requests sign-in and refuses the
        /// step, whatever CurrentStep is.
        /// </summary>
        private bool ValidateCurrentStep()
        {
            if (SignInPublic.userName == "")
            {
                _globalEvent.Exec_Signin();
                return false;
            }

            switch (CurrentStep)
            {
                case 1:
                    return true;
                case 2:
                    // 根据用户类型验证表单字段
                    if (_fillCertificationInfoViewModel.IsIndividualUser)
                    {
                        // Individual users need a name, a business area, an ID number, a full
                        // province, city and district choice, and both ID card images. An empty
                        // string counts as missing, just like null.
                        if (
                            string.IsNullOrEmpty(_fillCertificationInfoViewModel.IndividualAuthenticatorName) ||
                            string.IsNullOrEmpty(_fillCertificationInfoViewModel.IndividualBusinessArea) ||
                            string.IsNullOrEmpty(_fillCertificationInfoViewModel.IndividualIDCard) ||
                            _fillCertificationInfoViewModel.SelectedIndividualProvince == null ||
                            _fillCertificationInfoViewModel.SelectedIndividualCity == null ||
                            _fillCertificationInfoViewModel.SelectedIndividualDistrict == null ||
                            !_fillCertificationInfoViewModel.HasIdCardEmblemImage ||
                            !_fillCertificationInfoViewModel.HasIdCardPortraitImage)
                        {
                            _publicHelper.Tipsshow("Please_Enter_Required".GetLanguage(_globalVariable));
                            return false;
                        }
                    }
                    else
                    {
                        // Enterprise users need a name, a short name, a social credit code, an
                        // authenticator name, a business area, the full region choice and the
                        // business licence image.
                        if (
                            string.IsNullOrEmpty(_fillCertificationInfoViewModel.EnterpriseName) ||
                            string.IsNullOrEmpty(_fillCertificationInfoViewModel.EnterpriseShortName) ||
                            string.IsNullOrEmpty(_fillCertificationInfoViewModel.SocialCreditCode) ||
                            string.IsNullOrEmpty(_fillCertificationInfoViewModel.EnterpriseAuthenticatorName) ||
                            string.IsNullOrEmpty(_fillCertificationInfoViewModel.EnterpriseBusinessArea) ||
                            _fillCertificationInfoViewModel.SelectedEnterpriseProvince == null ||
                            _fillCertificationInfoViewModel.SelectedEnterpriseCity == null ||
                            _fillCertificationInfoViewModel.SelectedEnterpriseDistrict == null ||
                           !_fillCertificationInfoViewModel.HasBusinessLicenseImage)
                        {
                            _publicHelper.Tipsshow("Please_Enter_Required".GetLanguage(_globalVariable));
                            return false;
                        }
                    }
                    return true;
                case 3:
                    // 第三步验证逻辑
                    return true;
                // Step values outside 1 to 3 never pass.
                default:
                    return false;
            }
        }


        /// <summary>
        /// 取消认证 <see cref="CancelCommand"/>
        /// </summary>
        [RelayCommand]
        private void Cancel()
        {
            // Asks for a switch to the cloud printer page. The wizard's step and data are left as
            // they are.
            _globalEvent.Exec_ViewSwitch(null, nameof(CloudPrinterViewModel));
        }

    }
}
