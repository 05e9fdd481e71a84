/*
 * Drives the first-login form, where the user confirms company, region, contact and a verification
 * code before reaching the index page. Initialization prefills fields and selections from the
 * user's first-login record, while the loaders fill province, city and county lists and store the
 * chosen IDs. A code is sent by phone when the selected nation is CN or none is selected, and by
 * email otherwise. A CountDown then rewrites Remain, which blocks re-sending until it completes.
 * Commit verifies the code, posts the form and navigates; isSubmitted and isConfirmed stop each
 * action running twice at once.
 */
using QuadaFen.Api;
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Controls;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// 用户首次登录界面 逻辑
    /// </summary>
    public class FirstLoginViewModel : BaseViewModel
    {
        #region 公共函数

        /// <summary>
        /// Builds a fresh CountDown before LoadAsync runs, because LoadAsync starts and subscribes
        /// to whatever the countDown field holds.
        /// </summary>
        public void Count()
        {
            countDown = new CountDown();
            LoadAsync();
        }

        private readonly EquipmentDataStore equipmentDataStore = new EquipmentDataStore();
        private readonly IDAuthenticationDataStore iDAuthenticationDataStore = new IDAuthenticationDataStore();

        #region 页面UI和交互相关

        /// <summary>
        /// Phone and email start as empty strings, so the regex checks behind the send and commit
        /// commands have a string to test before anything is typed.
        /// </summary>
        string phone = string.Empty;
        string code = string.Empty;
        string email = string.Empty;
        /// <summary>
        /// Shows the send-button text. While a countdown runs it holds the seconds left instead,
        /// and ValidatePhone and ValidateEmail treat any text other than FirstLoginSendCode as a
        /// running countdown.
        /// </summary>
        string remain = AppResources.FirstLoginSendCode;
        bool isEnabled = true;
        /// <summary>
        /// isSubmitted blocks a second send while one is pending or counting down; isConfirmed does
        /// the same for commit.
        /// </summary>
        bool isSubmitted;
        bool isConfirmed;
        /// <summary>
        /// Set by the city and county loaders when the chosen parent has children; commit requires
        /// City or District only when these are true.
        /// </summary>
        private bool isHaveCounties = false;
        private bool isHaveCity = false;
        private bool isCodeBtnEnable = true;
        /// <summary>
        /// Matches a whole string of 11 digits that starts with 1 and has 3 to 9 as its second
        /// digit. 13812345678 passes; 12812345678 and 1381234567 fail.
        /// </summary>
        private readonly Regex phoneRegex = new Regex("^1[3456789]\\d{9}$");
        private readonly Regex emailRegex = new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        /// <summary>
        /// Not anchored, so any text that contains six digits in a row passes. 123456, 1234567 and
        /// a123456b match; 12345 does not.
        /// </summary>
        private readonly Regex codeRegex = new Regex(@"[0-9]{6,6}");

        private string customerCompany;
        /// <summary>
        /// 集团公司
        /// </summary>
        public string CustomerCompany
        {
            get => customerCompany;
            set => SetProperty(ref customerCompany, value);
        }

        /// <summary>
        /// Country, Province, City and District hold the IDs chosen through the loaders, apart from
        /// the Selected* objects. These IDs are what commit posts, and within this class Country is
        /// set only by ExecuteLoadProvince.
        /// </summary>
        private string country;
        /// <summary>
        /// 国家
        /// </summary>
        public string Country
        {
            get => country;
            set => SetProperty(ref country, value);
        }

        private string province;
        /// <summary>
        /// 省
        /// </summary>
        public string Province
        {
            get => province;
            set => SetProperty(ref province, value);
        }

        private string city;
        /// <summary>
        /// 市
        /// </summary>
        public string City
        {
            get => city;
            set => SetProperty(ref city, value);
        }

        private string district;
        /// <summary>
        /// 区
        /// </summary>
        public string District
        {
            get => district;
            set => SetProperty(ref district, value);
        }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string Phone
        {
            get => phone;
            set => SetProperty(ref phone, value);
        }

        /// <summary>
        /// Verification code typed by the user. CommitCommand can run only while it satisfies
        /// codeRegex.
        /// </summary>
        public string Code
        {
            get => code;
            set => SetProperty(ref code, value);
        }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        public string Remain
        {
            get => remain; set => SetProperty(ref remain, value);
        }

        /// <summary>
        /// 输入框是否激活
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled; set => SetProperty(ref isEnabled, value);
        }

        /// <summary>
        /// 发送验证码按钮是否可用
        /// </summary>
        public bool IsCodeBtnEnable
        {
            get => isCodeBtnEnable; set => SetProperty(ref isCodeBtnEnable, value);
        }

        public Command SendPhoneCodeCommand { get; }
        public Command SendCodeCommand { get; }
        public Command SendEmailCodeCommand { get; }
        public Command CommitCommand { get; }

        public ObservableCollection<Nation> NationList { get; set; }

        private Nation selectedNation;
        /// <summary>
        /// 国家下拉选择框当前选中的值
        /// </summary>
        public Nation SelectedNation
        {
            get => selectedNation;
            set => SetProperty(ref selectedNation, value);
        }

        public ObservableCollection<Province> ProvinceList { get; set; }

        private Province selectedProvince;
        /// <summary>
        /// 省下拉选择框当前选中的值
        /// </summary>
        public Province SelectedProvince
        {
            get => selectedProvince;
            set => SetProperty(ref selectedProvince, value);
        }

        public ObservableCollection<City> CityList { get; set; }

        private City selectedCity;
        /// <summary>
        /// 城市下拉选择框当前选中的值
        /// </summary>
        public City SelectedCity
        {
            get => selectedCity;
            set => SetProperty(ref selectedCity, value);
        }

        public ObservableCollection<Counties> CountiesList { get; set; }

        private Counties selectedCounties;
        /// <summary>
        /// 区县下拉选择框当前选中的值
        /// </summary>
        public Counties SelectedCounties
        {
            get => selectedCounties;
            set => SetProperty(ref selectedCounties, value);
        }

        /// <summary>
        /// 选择器控件
        /// </summary>
        public PickerColor picker;

        /// <summary>
        /// 初始化任务
        /// </summary>
        public Task Initialization { get; private set; }

        /// <summary>
        /// 倒计时对象
        /// </summary>
        private CountDown countDown;
        /// <summary>
        /// 初始化viewmodel函数对象
        /// </summary>
        /// <param name="picker"></param>
        public FirstLoginViewModel(PickerColor picker)
        {
            Logger.o.Info("FirstLoginViewModel()");
            isSubmitted = false;
            isConfirmed = false;
            isHaveCounties = false;
            isHaveCity = false;

            NationList = new ObservableCollection<Nation>();
            ProvinceList = new ObservableCollection<Province>();
            CityList = new ObservableCollection<City>();
            CountiesList = new ObservableCollection<Counties>();

            // The send button is enabled only while ValidatePhoneOrEmail holds.
            SendCodeCommand = new Command(
                () => { SendCodeCommandFunction(); },
                () => ValidatePhoneOrEmail());
            // Any property change, such as a keystroke in Phone or a countdown tick updating
            // Remain, makes the send button re-check ValidatePhoneOrEmail.
            PropertyChanged +=
                (_, __) => SendCodeCommand.ChangeCanExecute();

            CommitCommand = new Command(
                () => { CommitCommandFunction(); },
                () => ValidatCommit());

            // Likewise makes the commit button re-check the code format after every property
            // change.
            PropertyChanged += (_, __) => CommitCommand.ChangeCanExecute();

            this.picker = picker;

            // Starts the prefill without awaiting it; Initialize reruns it and replaces the stored
            // Task.
            Initialization = InitializeAsync();
        }

        /// <summary>
        /// 初始化函数
        /// </summary>
        public void Initialize()
        {
            Initialization = InitializeAsync();
        }

        protected async Task InitializeAsync()
        {
            Logger.o.Info("FirstLoginViewModel.InitializeAsync");

            // Only NationList is cleared here. The province, city and county lists keep earlier
            // entries if this runs again.
            NationList.Clear();

            var resultuserlogin = await ApiHelper.GetUserFirstLogin();

            // An empty CustomerBelonged leaves CustomerCompany unchanged.
            if (!string.IsNullOrEmpty(resultuserlogin.CustomerBelonged))
            {
                CustomerCompany = resultuserlogin.CustomerBelonged;
            }

            var resultnationlist = await equipmentDataStore.GetNationList(0);

            // Each nation is copied into a new Nation. The one whose Id equals the record's
            // NationCode, or CN when that code is null, becomes SelectedNation; if several match,
            // the last one wins.
            foreach (Nation item in resultnationlist)
            {
                Nation itemresult = new Nation();
                itemresult.Id = item.Id;
                itemresult.NationName = item.NationName;
                NationList.Add(itemresult);

                if (item.Id == (resultuserlogin.NationCode ?? "CN"))
                {
                    SelectedNation = itemresult;
                }

            }

            // The record's province becomes the selection even when its Id or name is empty, but
            // it joins ProvinceList only when both are present. In that case the selection need
            // not be an item of the list. City and county below follow the same pattern.
            Province itemProvince = new Province();
            itemProvince.Id = resultuserlogin.ProvinceId;
            itemProvince.ProvinceName = resultuserlogin.ProvinceName;
            if (!string.IsNullOrEmpty(itemProvince.Id) && !string.IsNullOrEmpty(itemProvince.ProvinceName))
            {
                ProvinceList.Add(itemProvince);
            }
            SelectedProvince = itemProvince;

            City itemCity = new City();
            itemCity.Id = resultuserlogin.CityId;
            itemCity.CityName = resultuserlogin.Cityname;
            if (!string.IsNullOrEmpty(itemCity.Id) && !string.IsNullOrEmpty(itemCity.CityName))
            {
                CityList.Add(itemCity);
            }
            SelectedCity = itemCity;

            Counties itemCountie = new Counties();
            itemCountie.Id = resultuserlogin.CountyId;
            itemCountie.CountiesName = resultuserlogin.CountyName;
            if (!string.IsNullOrEmpty(itemCountie.Id) && !string.IsNullOrEmpty(itemCountie.CountiesName))
            {
                CountiesList.Add(itemCountie);
            }
            SelectedCounties = itemCountie;

            if (!string.IsNullOrEmpty(resultuserlogin.Email))
            {
                Email = resultuserlogin.Email;
            }

            if (!string.IsNullOrEmpty(resultuserlogin.Mobile))
            {
                Phone = resultuserlogin.Mobile;
            }
        }

        /// <summary>
        /// 加载省的数据
        /// </summary>
        /// <param name="countryId">国家ID</param>
        /// <returns></returns>
        public async Task ExecuteLoadProvince(string countryId)
        {
            // Clears the provinces and records countryId in Country before the await, so Country
            // changes even if the fetch then throws.
            ProvinceList.Clear();
            Country = countryId;

            var result = await iDAuthenticationDataStore.GetProvinceList(countryId);
            foreach (Province item in result)
            {
                Province itemresult = new Province();

                itemresult.Id = item.Id;
                itemresult.ProvinceName = item.ProvinceName;

                // A row whose ID is already in the list is skipped, so no entry is added twice.
                if (!ProvinceList.Any(p => p.Id == item.Id))
                {
                    ProvinceList.Add(itemresult);
                }

            }
        }

        /// <summary>
        /// 加载市的数据
        /// </summary>
        /// <param name="provinceId">省ID</param>
        /// <returns></returns>
        public async Task ExecuteLoadCity(string provinceId)
        {
            CityList.Clear();
            // Compared with the previous province ID before Province is overwritten. Choosing a
            // different province drops the chosen City and District and the county flag, so a city
            // from another province is not posted. Choosing the same province again keeps them.
            if (Province != provinceId)
            {
                City = null;
                District = null;
                isHaveCounties = false;
            }
            Province = provinceId;
            // Reset until the new list arrives; it becomes true below only when the province has
            // at least one city.
            isHaveCity = false;

            var result = await iDAuthenticationDataStore.GetCityList(provinceId);
            foreach (City item in result)
            {
                City itemresult = new City();

                itemresult.Id = item.Id;
                itemresult.CityName = item.CityName;

                if (!CityList.Any(c => c.Id == item.Id))
                {
                    CityList.Add(itemresult);
                }
            }

            // Example: a province that returns no cities leaves isHaveCity false, and commit then
            // accepts an empty City.
            if (CityList.Count > 0)
            {
                isHaveCity = true;
            }
        }

        /// <summary>
        /// 加载区县的数据
        /// </summary>
        /// <param name="cityId">市ID</param>
        /// <returns></returns>
        public async Task ExecuteLoadcounties(string cityId)
        {
            CountiesList.Clear();
            // Stores the city ID and resets the county flag; District keeps its current value.
            City = cityId;
            isHaveCounties = false;

            var result = await iDAuthenticationDataStore.GetCountiesList(cityId);
            foreach (Counties item in result)
            {
                Counties itemresult = new Counties();

                itemresult.Id = item.Id;
                itemresult.CountiesName = item.CountiesName;

                if (!CountiesList.Any(c => c.Id == item.Id))
                {
                    CountiesList.Add(itemresult);
                }

            }
            // Becomes true only for a city with counties, which makes District required at commit.
            if (CountiesList.Count > 0)
            {
                isHaveCounties = true;
            }

        }

        public string GetCountiesID(string countiesID)
        {
            // Stores the chosen county ID in District and returns that same ID.
            District = countiesID;
            return District;
        }

        /// <summary>
        /// 判断是否输入的是11位手机号
        /// </summary>
        /// <returns></returns>
        public bool ValidatePhone()
        {
            // Both conditions must hold. For example, 13812345678 fails while Remain shows 45s,
            // because a countdown is running.
            return phoneRegex.IsMatch(Phone) && Remain.Equals(AppResources.FirstLoginSendCode);
        }

        /// <summary>
        /// 判断是否输入的是正确格式的邮箱
        /// </summary>
        /// <returns></returns>
        public bool ValidateEmail()
        {
            return emailRegex.IsMatch(Email) && Remain.Equals(AppResources.FirstLoginSendCode);
        }

        public bool ValidateEmailFormat()
        {
            return emailRegex.IsMatch(Email);
        }

        /// <summary>
        /// 判断是否输入的是六位验证码
        /// </summary>
        /// <returns></returns>
        public bool ValidatCommit()
        {
            return codeRegex.IsMatch(Code);
        }

        /// <summary>
        /// 判断是否输入是的11位手机号或者正确格式的邮箱
        /// </summary>
        /// <returns></returns>
        public bool ValidatePhoneOrEmail()
        {
            // Picks the check by nation: the phone check for CN or no selection, the email check
            // for any other nation.
            if (isCN())
            {
                return ValidatePhone();
            }
            else
            {
                return ValidateEmail();
            }
        }

        /// <summary>
        /// 发送验证码事件
        /// </summary>
        private void SendCodeCommandFunction()
        {
            // isSubmitted is set before the async send starts, so rapid repeated taps send only
            // once. It is cleared after a failed send or when the countdown completes.
            if (isCN())
            {
                if (!isSubmitted)
                {
                    isSubmitted = true;
                    SendPhoneCodeCommandFunction();
                }
            }
            else
            {
                if (!isSubmitted)
                {
                    isSubmitted = true;
                    SendEmailCodeCommandFunction();
                }
            }
        }

        /// <summary>
        /// 判断所选国家是不是中国
        /// </summary>
        /// <returns></returns>
        public bool isCN()
        {
            // No selection counts as CN. The Id is trimmed and upper-cased, so " cn" also matches.
            return selectedNation == null || selectedNation.Id.Trim().ToUpper().Equals("CN");
        }

        /// <summary>
        /// 发送手机验证码事件
        /// </summary>
        private async void SendPhoneCodeCommandFunction()
        {
            Logger.o.Info("FirstLoginViewModel.SendPhoneCodeCommandFunction");

            // Disabled before the request so the button cannot be tapped while the request is
            // pending. It is enabled again after a failure here, or when the countdown completes.
            IsCodeBtnEnable = false;

            if (await ApiHelper.GetVerifyCode(Phone))
            {
                await PopupAlert.Display("", AppResources.SendCode, AppResources.Return, true);
                // Starts the countdown once the success popup's Task has completed.
                Count();
            }
            else
            {
                await PopupAlert.Display(AppResources.Warning, AppResources.CodeSendFailed, AppResources.Return, true);
                isSubmitted = false;
                IsCodeBtnEnable = true;
            }
        }

        /// <summary>
        /// 发送邮箱验证码事件
        /// </summary>
        private async void SendEmailCodeCommandFunction()
        {
            Logger.o.Info("FirstLoginViewModel.SendEmailCodeCommandFunction");
            // This path leaves IsCodeBtnEnable as it is; repeat sends are held off by isSubmitted
            // and by the Remain check in ValidateEmail.
            if (await ApiHelper.GetEmailVerifyCode(Email))
            {
                await PopupAlert.Display("", AppResources.SendCode, AppResources.Return, true);
                Count();
            }
            else
            {
                await PopupAlert.Display(AppResources.Warning, AppResources.CodeSendFailed, AppResources.Return, true);
                isSubmitted = false;
            }
        }

        /// <summary>
        /// 提交按钮事件
        /// </summary>
        private async void CommitCommandFunction()
        {
            Logger.o.Info("FirstLoginViewModel.CommitCommandFunction");

            // Blocks a second commit while one is awaiting. Each branch below clears isConfirmed
            // once it finishes, so the user can try again.
            if (!isConfirmed)
            {
                isConfirmed = true;
                // The CN branch needs company, Country, Province and Phone. A CN user missing any
                // of them skips the next branch, which requires a non-CN nation, and lands on the
                // FillAll popup.
                if (isCN() && !string.IsNullOrEmpty(CustomerCompany) && !string.IsNullOrEmpty(Country) && !string.IsNullOrEmpty(Province) && !string.IsNullOrEmpty(Phone))
                {
                    //判断时国内用户还是国外用户（用选择的国家来判断）
                    isConfirmed = true;
                    // City is required only when the chosen province has cities, and District only
                    // when the chosen city has counties.
                    if ((string.IsNullOrEmpty(City) && isHaveCity) || (string.IsNullOrEmpty(District) && isHaveCounties))
                    {
                        await PopupAlert.Display(AppResources.SubmitFailed, AppResources.FillAll, AppResources.Return, true);
                        isConfirmed = false;
                    }
                    else if (!string.IsNullOrEmpty(Email) && !ValidateEmailFormat())
                    {
                        // Email is optional for CN users but must be well formed when entered.
                        await PopupAlert.Display(AppResources.SubmitFailed, AppResources.WrongEmailFormat, AppResources.Return, true);
                        isConfirmed = false;
                    }
                    else if (await ApiHelper.ChangeUserMobile(Code, Phone))
                    {
                        // Runs only after ChangeUserMobile accepts the code and phone. A
                        // successful post then navigates to the absolute //IndexPage route.
                        if (await ApiHelper.PostFirstLoginInfo(CustomerCompany, Country, Province, City, District, Email, Phone))
                        {
                            isConfirmed = false;

                            await PopupAlert.Display(AppResources.Submittedsuccessfully, AppResources.ValidationSuccessful, AppResources.Close, true);
                            await Shell.Current.GoToAsync("//IndexPage");
                        }
                        else
                        {
                            isConfirmed = false;
                            await PopupAlert.Display(AppResources.Warning, AppResources.ValidationFail, AppResources.Return, true);
                        }
                    }
                    else
                    {
                        // A rejected code only clears the guard; no popup is shown by this method.
                        isConfirmed = false;
                    }

                }
                else if (!string.IsNullOrEmpty(CustomerCompany) && !string.IsNullOrEmpty(Country) && !string.IsNullOrEmpty(Email) && !isCN())
                {
                    // The non-CN branch needs Email instead of Phone. Province, City and District
                    // are posted as they stand, possibly empty.
                    isConfirmed = true;
                    if (!string.IsNullOrEmpty(Email) && !ValidateEmailFormat())
                    {
                        await PopupAlert.Display(AppResources.SubmitFailed, AppResources.WrongEmailFormat, AppResources.Return, true);
                        isConfirmed = false;
                    }
                    else if (await ApiHelper.PostEmailVerifyCode(Email, Code))
                    {
                        // Reached only after PostEmailVerifyCode accepts the email and code.
                        if (await ApiHelper.PostFirstLoginInfo(CustomerCompany, Country, Province, City, District, Email, Phone))
                        {
                            isConfirmed = false;
                            await PopupAlert.Display(AppResources.Submittedsuccessfully, AppResources.ValidationSuccessful, AppResources.Close, true);
                            await Shell.Current.GoToAsync("//IndexPage");
                        }
                        else
                        {
                            await PopupAlert.Display(AppResources.Warning, AppResources.ValidationFail, AppResources.Return, true);
                            isConfirmed = false;
                        }
                    }
                    else
                    {
                        await PopupAlert.Display(AppResources.SubmitFailed, AppResources.ValidationFail, AppResources.Return, true);
                        isConfirmed = false;
                    }
                }
                else
                {
                    // Reached when a field required for the selected nation is missing.
                    await PopupAlert.Display(AppResources.SubmitFailed, AppResources.FillAll, AppResources.Return, true);
                    isConfirmed = false;
                }
            }
        }
        #endregion

        #region 倒计时
        void OnCountdownTicked()
        {
            // Shows the seconds left; for example, a remainTime of 42 gives "42s". Because Remain
            // no longer equals FirstLoginSendCode, the send command's CanExecute turns false.
            Remain = string.Format(countDown.remainTime + "s");
            // Disables the inputs bound to IsEnabled for as long as the countdown runs.
            IsEnabled = false;
        }

        void OnCountdownCompleted()
        {
            // Restoring the label lets ValidatePhone and ValidateEmail pass again. Together with
            // clearing isSubmitted and re-enabling the button, this allows a new send.
            Remain = AppResources.FirstLoginSendCode;
            // Detaches the handlers from this CountDown; Count creates a new instance for the next
            // send.
            UnloadAsync();
            IsEnabled = true;
            isSubmitted = false;
            IsCodeBtnEnable = true;
        }

        public override Task LoadAsync()
        {
            Logger.o.Info("FirstLoginViewModel.LoadAsync");


            countDown.Start();
            // The handlers attach to the instance Count just created; UnloadAsync detaches them
            // when the countdown completes.
            countDown.Ticked += OnCountdownTicked;
            countDown.Completed += OnCountdownCompleted;

            return base.LoadAsync();
        }

        public override Task UnloadAsync()
        {
            // Detaches from whatever countDown holds now, which must be the instance LoadAsync
            // subscribed to.
            countDown.Ticked -= OnCountdownTicked;
            countDown.Completed -= OnCountdownCompleted;

            return base.UnloadAsync();
        }
        #endregion
        #endregion
    }
}
