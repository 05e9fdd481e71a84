using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuadaFen.Api.Dto;
using QuadaFen.Consts;
using QuadaFen.Models;
using QuadaFen.PlatformServices;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Forms;

namespace QuadaFen.Api
{
    /// <summary>
    /// REST client of the portal API. Every call goes to CurrentBaseUrl with the signed-in user's
    /// Bearer token and answers in the envelope {result, success, error}. A call that fails gives
    /// null, false or "error", as its callers expect; only ChangeLanguage throws, since its caller
    /// stores the language only when the change went through.
    /// </summary>
    public static class ApiHelper
    {
        private static readonly HttpClient client = new HttpClient
        {
            Timeout = TimeSpan.FromMilliseconds(Config.NetworkTimeoutMs)
        };

        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        private static readonly object signInLock = new object();
        private static Task<bool> signInTask;

        /// <summary>
        /// Root of the API, without a trailing '/'. AuthService points it at the sign-in's
        /// RedirectURL + "/api".
        /// </summary>
        public static string CurrentBaseUrl { get; set; } = Config.BaseUrl;

        /// <summary>
        /// Set from the debug menu: when true, every failed call is shown in a toast.
        /// </summary>
        public static bool IsErrorVisible { get; set; }

        #region Token

        /// <summary>
        /// Signs in with the unit-test client of Config, the only credentials the app holds; the
        /// only caller, LoginForTest, passes isTest true. Failures go to onError and give null.
        /// </summary>
        public static async Task<TokenResponse> GetTokenFromApiAsync(bool isTest, Action<Exception> onError)
        {
            Logger.o.Info("ApiHelper.GetTokenFromApiAsync");
            try
            {
                var body = new { clientId = Config.UnitTestClientId, secret = Config.UnitTestSecret };
                using (var response = await SendAsync(HttpMethod.Post, "TokenAuth/Authenticate", body, null))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HTTPException(response.StatusCode, "TokenAuth/Authenticate: " + response.ReasonPhrase);
                    }
                    return JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync(), jsonSettings);
                }
            }
            catch (Exception e)
            {
                Logger.o.Error(e);
                onError?.Invoke(e);
                return null;
            }
        }

        /// <summary>
        /// Gets a new access token for the refresh token and stores it in the profile. Failures go
        /// to onError: a network failure as an HTTPException with status code 0. When signInAgain
        /// is true, a refused refresh opens the sign-in; Utility.IsOffline passes false, so a
        /// network probe never does.
        /// </summary>
        public static async Task<bool> RefreshTokenFromApiAsync(bool signInAgain, Action<Exception> onError)
        {
            Logger.o.Info("ApiHelper.RefreshTokenFromApiAsync");
            try
            {
                var profile = AuthService.I.UserProfile;
                using (var response = await SendAsync(HttpMethod.Post, "TokenAuth/RefreshToken", new { refreshToken = profile.RefreshToken }, null))
                {
                    var envelope = Parse<RefreshTokenResponse>(await response.Content.ReadAsStringAsync());
                    if (!response.IsSuccessStatusCode || envelope == null || !envelope.success || string.IsNullOrEmpty(envelope.result?.accessToken))
                    {
                        throw new HTTPException(response.StatusCode, "TokenAuth/RefreshToken: " + (envelope?.error?.ToString() ?? response.ReasonPhrase));
                    }

                    // Only the access token is renewed; the refresh token and its time stay.
                    profile.Token = envelope.result.accessToken;
                    profile.LastTokenTime = DateTime.Now;
                    AuthService.I.SaveProfile();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.o.Error(e);
                onError?.Invoke(e);
                // A network failure says nothing about the refresh token, so only a refusal ends
                // the session.
                if (!signInAgain || e is HTTPException httpException && httpException.StatusCode == 0)
                {
                    return false;
                }
            }

            return await SignInAgainAsync();
        }

        /// <summary>
        /// The current access token, renewed first when it has expired.
        /// </summary>
        public static async Task<string> GetToken()
        {
            Logger.o.Info("ApiHelper.GetToken");
            await EnsureTokenAsync();
            return AuthService.I.UserProfile.Token;
        }

        private static async Task<bool> EnsureTokenAsync()
        {
            if (!AuthService.I.IsTokenExpired)
            {
                return true;
            }

            return await RenewTokenAsync(AuthService.I.UserProfile.Token);
        }

        /// <summary>
        /// Renews a token that expired or was refused: by the refresh token while it is valid,
        /// else by signing in again.
        /// </summary>
        private static async Task<bool> RenewTokenAsync(string usedToken)
        {
            // Another call may have renewed it in the meantime.
            if (AuthService.I.UserProfile.Token != usedToken && !AuthService.I.IsTokenExpired)
            {
                return true;
            }

            if (AuthService.I.IsRefreshTokenExpired)
            {
                return await SignInAgainAsync();
            }

            return await RefreshTokenFromApiAsync(true, null);
        }

        /// <summary>
        /// Shows the sign-in page once for all the calls that need it and gives true when the same
        /// user signed in again. LogoutKeepUser returns false at once when nobody is signed in.
        /// </summary>
        private static Task<bool> SignInAgainAsync()
        {
            lock (signInLock)
            {
                if (signInTask == null || signInTask.IsCompleted)
                {
                    signInTask = Device.InvokeOnMainThreadAsync(async () =>
                    {
                        try
                        {
                            return await AuthService.I.LogoutKeepUser("//IndexPage", true);
                        }
                        catch (Exception e)
                        {
                            Logger.o.Error(e);
                            return false;
                        }
                    });
                }

                return signInTask;
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Sends one request. A network failure or timeout sets the app offline and is thrown as an
        /// HTTPException with status code 0; any answer from the server sets it online again.
        /// </summary>
        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object body, string token)
        {
            var request = new HttpRequestMessage(method, CurrentBaseUrl + "/" + path);
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, jsonSettings), Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(request);
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                SetNetworkState(true);
                throw new HTTPException(0, path + ": " + e.Message);
            }

            SetNetworkState(false);
            return response;
        }

        /// <summary>
        /// Sends with the user's token; on a 401 the token is renewed once and the call repeated.
        /// </summary>
        private static async Task<HttpResponseMessage> SendAuthorizedAsync(HttpMethod method, string path, object body)
        {
            if (!await EnsureTokenAsync())
            {
                throw new HTTPException(HttpStatusCode.Unauthorized, path + ": no valid token");
            }

            string token = AuthService.I.UserProfile.Token;
            var response = await SendAsync(method, path, body, token);
            if (response.StatusCode == HttpStatusCode.Unauthorized && await RenewTokenAsync(token))
            {
                response.Dispose();
                response = await SendAsync(method, path, body, AuthService.I.UserProfile.Token);
            }

            return response;
        }

        /// <summary>
        /// Calls the API and reads its envelope, also from an error status when the body holds one.
        /// An envelope with success false is shown when IsErrorVisible.
        /// </summary>
        private static async Task<(HttpStatusCode Status, TResponse Body)> CallAsync<TResponse, TResult>(HttpMethod method, string path, object body = null)
            where TResponse : AbstractResponse<TResult>
        {
            using (var response = await SendAuthorizedAsync(method, path, body))
            {
                string text = await response.Content.ReadAsStringAsync();
                TResponse envelope = response.IsSuccessStatusCode
                    ? JsonConvert.DeserializeObject<TResponse>(text, jsonSettings)
                    : Parse<TResponse>(text);
                if (envelope == null)
                {
                    throw new HTTPException(response.StatusCode, path + ": " + response.ReasonPhrase);
                }
                if (!envelope.success)
                {
                    ShowError(path, envelope.error?.ToString() ?? response.ReasonPhrase);
                }

                return (response.StatusCode, envelope);
            }
        }

        /// <summary>
        /// CallAsync for the callers that take a failure as null: any failure gives null.
        /// </summary>
        private static async Task<TResponse> TryCallAsync<TResponse, TResult>(HttpMethod method, string path, object body = null)
            where TResponse : AbstractResponse<TResult>
        {
            try
            {
                return (await CallAsync<TResponse, TResult>(method, path, body)).Body;
            }
            catch (Exception e)
            {
                Logger.o.Error(e);
                if (!(e is HTTPException httpException && httpException.StatusCode == 0))
                {
                    ShowError(path, e.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// The result of a successful call, else default (null).
        /// </summary>
        private static async Task<TResult> GetResultAsync<TResponse, TResult>(HttpMethod method, string path, object body = null)
            where TResponse : AbstractResponse<TResult>
        {
            var response = await TryCallAsync<TResponse, TResult>(method, path, body);
            return response != null && response.success ? response.result : default(TResult);
        }

        /// <summary>
        /// True when the call succeeded and its result is true.
        /// </summary>
        private static async Task<bool> IsTrueAsync(HttpMethod method, string path, object body = null)
        {
            var response = await TryCallAsync<CommonResponse, string>(method, path, body);
            return response != null && response.success && bool.TryParse(response.result, out bool isTrue) && isTrue;
        }

        private static T Parse<T>(string text) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(text, jsonSettings);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Query(params string[] nameValues)
        {
            var query = new StringBuilder();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                query.Append(i == 0 ? "?" : "&").Append(nameValues[i]).Append("=").Append(Uri.EscapeDataString(nameValues[i + 1] ?? ""));
            }
            return query.ToString();
        }

        private static void ShowError(string path, string message)
        {
            Logger.o.Info("ApiHelper error " + path + ": " + message);
            if (IsErrorVisible)
            {
                Device.BeginInvokeOnMainThread(async () => await PopupToast.Display(message, path));
            }
        }

        /// <summary>
        /// Keeps the offline flag in line with what the last call met; on a change it tells the
        /// notice boards and lists, and back online also reloads the home page.
        /// </summary>
        private static void SetNetworkState(bool isOffline)
        {
            if (Utility.GetIsOfflineFlag() == isOffline)
            {
                return;
            }

            Utility.SetIsOfflineFlag(isOffline);
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send<string>("ApiHelper", "NetworkStateChanged");
                MessagingCenter.Send(Application.Current, "NetworkStateChanged");
                if (!isOffline)
                {
                    MessagingCenter.Send<string>("ApiHelper", "RefreshList");
                }
            });
        }

        #endregion

        #region User

        /// <summary>
        /// Sets the user's language on the server. Throws on failure.
        /// </summary>
        public static async Task ChangeLanguage(string lang)
        {
            Logger.o.Info("ApiHelper.ChangeLanguage " + lang);
            var response = await CallAsync<CommonResponse, string>(HttpMethod.Post, "services/app/User/ChangeLanguage", new { languageName = lang });
            if (!response.Body.success)
            {
                throw new HTTPException(response.Status, "services/app/User/ChangeLanguage: " + response.Body.error);
            }
        }

        public static async Task<UserDealersDto> GetUserDealerInfoAsync()
        {
            Logger.o.Info("ApiHelper.GetUserDealerInfoAsync");
            return await GetResultAsync<UserDealersResponse, UserDealersDto>(HttpMethod.Get, "services/app/User/GetUserDealerInfo");
        }

        public static async Task<bool> UpdateUsersFirstLogin()
        {
            Logger.o.Info("ApiHelper.UpdateUsersFirstLogin");
            return await IsTrueAsync(HttpMethod.Post, "services/app/User/UpdateUsersFirstLogin");
        }

        /// <summary>
        /// Never null: the first-login page reads it unchecked, so a failure gives an empty one.
        /// </summary>
        public static async Task<UserFirstLoginDto> GetUserFirstLogin()
        {
            Logger.o.Info("ApiHelper.GetUserFirstLogin");
            return await GetResultAsync<UserFirstLoginResponse, UserFirstLoginDto>(HttpMethod.Get, "services/app/User/GetUserFirstLogin")
                ?? new UserFirstLoginDto();
        }

        /// <summary>
        /// country, province, city and district are the ids the pickers hold.
        /// </summary>
        public static async Task<bool> PostFirstLoginInfo(string customerCompany, string country, string province, string city, string district, string email, string phone)
        {
            Logger.o.Info("ApiHelper.PostFirstLoginInfo");
            return await IsTrueAsync(HttpMethod.Post, "services/app/User/PostFirstLoginInfo", new UserFirstLoginDto
            {
                CustomerBelonged = customerCompany,
                NationCode = country,
                ProvinceId = province,
                CityId = city,
                CountyId = district,
                Email = email,
                Mobile = phone
            });
        }

        public static async Task<bool> GetVerifyCode(string phone)
        {
            Logger.o.Info("ApiHelper.GetVerifyCode");
            return await IsTrueAsync(HttpMethod.Post, "services/app/User/GetVerifyCode", new { mobile = phone });
        }

        public static async Task<bool> ChangeUserMobile(string code, string phone)
        {
            Logger.o.Info("ApiHelper.ChangeUserMobile");
            return await IsTrueAsync(HttpMethod.Post, "services/app/User/ChangeUserMobile", new { code, mobile = phone });
        }

        public static async Task<bool> GetEmailVerifyCode(string email)
        {
            Logger.o.Info("ApiHelper.GetEmailVerifyCode");
            return await IsTrueAsync(HttpMethod.Post, "services/app/User/GetEmailVerifyCode", new { email });
        }

        public static async Task<bool> PostEmailVerifyCode(string email, string code)
        {
            Logger.o.Info("ApiHelper.PostEmailVerifyCode");
            return await IsTrueAsync(HttpMethod.Post, "services/app/User/PostEmailVerifyCode", new { email, code });
        }

        /// <summary>
        /// True only for the result code Success; SameEmail and the others give false.
        /// </summary>
        public static async Task<bool> ChangeUserEmail(string email, string lang)
        {
            Logger.o.Info("ApiHelper.ChangeUserEmail");
            var result = await GetResultAsync<EmailResponse, EmailResult>(HttpMethod.Post, "services/app/User/ChangeUserEmail", new { email, language = lang });
            return result?.code == Consts.EmailResponse.Success;
        }

        #endregion

        #region Version and feedback

        /// <summary>
        /// The newest version of appType; null when there is none or the call failed.
        /// </summary>
        public static async Task<AppVersionResult> GetAPPVersionInfo(string appType)
        {
            Logger.o.Info("ApiHelper.GetAPPVersionInfo");
            var result = await GetResultAsync<AppVersionResponse, AppVersionDto>(HttpMethod.Post, "services/app/AppVersion/GetAppVersion", new AppVersionRequest { AppType = appType });
            return result?.Result;
        }

        public static async Task<bool> GetIsFeedback()
        {
            Logger.o.Info("ApiHelper.GetIsFeedback");
            return await IsTrueAsync(HttpMethod.Get, "services/app/Feedback/GetIsFeedback");
        }

        public static async Task<FeedbackModel> GetFeedbackModules()
        {
            Logger.o.Info("ApiHelper.GetFeedbackModules");
            return await GetResultAsync<FeedbackModelResponse, FeedbackModel>(HttpMethod.Get, "services/app/Feedback/GetFeedbackModules");
        }

        /// <summary>
        /// The address of the feedback page for functionCode.
        /// </summary>
        public static async Task<string> GetCallbackString(string functionCode, bool flag)
        {
            Logger.o.Info("ApiHelper.GetCallbackString " + functionCode);
            return await GetResultAsync<CommonResponse, string>(HttpMethod.Get, "services/app/Feedback/GetCallbackString"
                + Query("functionCode", functionCode, "flag", flag ? "true" : "false"));
        }

        #endregion

        #region Equipment

        public static async Task<EquipmentListDto> GetEquipmentsByParameters(int limit, int offset, string status, string equipmentStatus, string searchText, string dealerList, string machineModel, string machineType, int? totalHoursMin, int? totalHoursMax, string locationCode)
        {
            Logger.o.Info("ApiHelper.GetEquipmentsByParameters");
            return await GetResultAsync<EquipmentListResponse, EquipmentListDto>(HttpMethod.Post, "services/app/Equipment/GetEquipmentList", new
            {
                limit,
                offset,
                status,
                equipmentStatus,
                contains = searchText,
                dealer = dealerList,
                machineModel,
                machineType,
                totalHoursMin,
                totalHoursMax,
                locationCode
            });
        }

        public static async Task<EquipmentDto> GetEquipmentBySerialNumber(string serialNumber)
        {
            Logger.o.Info("ApiHelper.GetEquipmentBySerialNumber");
            return await GetResultAsync<EquipmentResponse, EquipmentDto>(HttpMethod.Get, "services/app/Equipment/GetEquipmentBySerialNumber"
                + Query("serialNumber", serialNumber));
        }

        public static async Task<bool> UpdateEquipmentInfo(EquipmentEditDto dto)
        {
            Logger.o.Info("ApiHelper.UpdateEquipmentInfo");
            return await IsTrueAsync(HttpMethod.Post, "services/app/Equipment/UpdateEquipmentInfo", dto);
        }

        public static async Task<List<SelectListItem>> GetEquipmentCategory()
        {
            Logger.o.Info("ApiHelper.GetEquipmentCategory");
            return await GetResultAsync<SelectListItemResponse, List<SelectListItem>>(HttpMethod.Get, "services/app/Equipment/GetEquipmentCategory");
        }

        public static async Task<List<SelectListItem>> GetEquipmentModelList()
        {
            Logger.o.Info("ApiHelper.GetEquipmentModelList");
            return await GetResultAsync<SelectListItemResponse, List<SelectListItem>>(HttpMethod.Get, "services/app/Equipment/GetEquipmentModelList");
        }

        /// <summary>
        /// Never null: the overview's first load reads it unchecked, so a failure gives an empty
        /// one.
        /// </summary>
        public static async Task<EquipmentDashboard> GetEquipmentDashboard(EquipmentOverviewFilter filter)
        {
            Logger.o.Info("ApiHelper.GetEquipmentDashboard");
            return await GetResultAsync<EquipmentDashboardResponse, EquipmentDashboard>(HttpMethod.Post, "services/app/Equipment/GetEquipmentDashboard", filter)
                ?? new EquipmentDashboard();
        }

        #endregion

        #region Bind requests

        /// <summary>
        /// status: "" all, "10" approved, "20" rejected, "30" waiting (AppConstants.EquipmentApplyStatus).
        /// </summary>
        public static async Task<BindRequestListDto> GetBindRequestsByParameters(int limit, int offset, string searchText, string status, string dealer)
        {
            Logger.o.Info("ApiHelper.GetBindRequestsByParameters");
            return await GetResultAsync<BindRequestListResponse, BindRequestListDto>(HttpMethod.Post, "services/app/BindRequest/GetBindRequestList", new
            {
                limit,
                offset,
                contains = searchText,
                status,
                dealer
            });
        }

        public static async Task<BindRequestDto> GetBindRequestById(long id)
        {
            Logger.o.Info("ApiHelper.GetBindRequestById");
            return await GetResultAsync<BindRequestResponse, BindRequestDto>(HttpMethod.Get, "services/app/BindRequest/GetBindRequestById"
                + Query("id", id.ToString()));
        }

        public static async Task<bool> CreateBindRequest(BindRequestCreateDto dto)
        {
            Logger.o.Info("ApiHelper.CreateBindRequest");
            return await IsTrueAsync(HttpMethod.Post, "services/app/BindRequest/CreateBindRequest", dto);
        }

        public static async Task<bool> UnbindRequest(UnBindRequest dto)
        {
            Logger.o.Info("ApiHelper.UnbindRequest");
            return await IsTrueAsync(HttpMethod.Post, "services/app/BindRequest/UnbindRequest", dto);
        }

        #endregion

        #region Regions and lookups

        public static async Task<List<SelectListItem>> GetNationList(int type)
        {
            Logger.o.Info("ApiHelper.GetNationList");
            return await GetResultAsync<SelectListItemResponse, List<SelectListItem>>(HttpMethod.Get, "services/app/Region/GetNationList"
                + Query("type", type.ToString()));
        }

        public static async Task<List<SelectListItem>> GetProvincesList(string nationCode, int type)
        {
            Logger.o.Info("ApiHelper.GetProvincesList");
            return await GetResultAsync<SelectListItemResponse, List<SelectListItem>>(HttpMethod.Get, "services/app/Region/GetProvincesList"
                + Query("nationCode", nationCode, "type", type.ToString()));
        }

        public static async Task<List<SelectListItem>> GetCitysList(string provinceId, int type)
        {
            Logger.o.Info("ApiHelper.GetCitysList");
            return await GetResultAsync<SelectListItemResponse, List<SelectListItem>>(HttpMethod.Get, "services/app/Region/GetCitysList"
                + Query("provinceId", provinceId, "type", type.ToString()));
        }

        public static async Task<List<SelectListItem>> GetCountiesList(string cityId, int type)
        {
            Logger.o.Info("ApiHelper.GetCountiesList");
            return await GetResultAsync<SelectListItemResponse, List<SelectListItem>>(HttpMethod.Get, "services/app/Region/GetCountiesList"
                + Query("cityId", cityId, "type", type.ToString()));
        }

        public static async Task<List<SelectListItem>> GetIndustryList()
        {
            Logger.o.Info("ApiHelper.GetIndustryList");
            return await GetResultAsync<SelectListItemResponse, List<SelectListItem>>(HttpMethod.Get, "services/app/Lookup/GetIndustryList");
        }

        public static async Task<List<SelectListItem>> GetDealerList()
        {
            Logger.o.Info("ApiHelper.GetDealerList");
            return await GetResultAsync<SelectListItemResponse, List<SelectListItem>>(HttpMethod.Get, "services/app/Lookup/GetDealerList");
        }

        #endregion

        #region Faults

        public static async Task<FaultListDto> GetFaultsByParameters(FaultSearchDto dto)
        {
            Logger.o.Info("ApiHelper.GetFaultsByParameters");
            return await GetResultAsync<FaultListResponse, FaultListDto>(HttpMethod.Post, "services/app/Fault/GetFaultList", dto);
        }

        public static async Task<FaultListSingleDto> GetFaultsBySerialNumber(FaultSingleSearchDto dto)
        {
            Logger.o.Info("ApiHelper.GetFaultsBySerialNumber");
            return await GetResultAsync<FaultListSingleResponse, FaultListSingleDto>(HttpMethod.Post, "services/app/Fault/GetFaultListBySerialNumber", dto);
        }

        #endregion

        #region Fences

        /// <summary>
        /// The server answers a bare array; FenceListDto has no JSON members, so it is built here.
        /// </summary>
        public static async Task<FenceListDto> GetFenceList(string serialNumber)
        {
            Logger.o.Info("ApiHelper.GetFenceList");
            var fences = await GetResultAsync<FenceListResponse, FenceListItemDto[]>(HttpMethod.Get, "services/app/Fence/GetFenceList"
                + Query("serialNumber", serialNumber));
            return fences == null ? null : new FenceListDto { Amount = fences.Length, Data = fences };
        }

        /// <summary>
        /// Never null and never with null Data: the fence count is read unchecked, so a failure
        /// gives no fences.
        /// </summary>
        public static async Task<FenceListDto> GetFenceListByModel(FenceListRequest request)
        {
            Logger.o.Info("ApiHelper.GetFenceListByModel");
            var fences = await GetResultAsync<FenceListResponse, FenceListItemDto[]>(HttpMethod.Post, "services/app/Fence/GetFenceListByModel", request)
                ?? new FenceListItemDto[0];
            return new FenceListDto { Amount = fences.Length, Data = fences };
        }

        /// <summary>
        /// The new fence's id, or "error".
        /// </summary>
        public static async Task<string> CreateNewFence(FenceCreateDto dto)
        {
            Logger.o.Info("ApiHelper.CreateNewFence");
            var result = await GetResultAsync<FenceCreateResponse, FenceCreateResponseDto>(HttpMethod.Post, "services/app/Fence/CreateFence", dto);
            return string.IsNullOrEmpty(result?.FenceID) ? "error" : result.FenceID;
        }

        /// <summary>
        /// The fence's id, or "error".
        /// </summary>
        public static async Task<string> UpdateFence(FenceCreateDto dto)
        {
            Logger.o.Info("ApiHelper.UpdateFence");
            var result = await GetResultAsync<FenceCreateResponse, FenceCreateResponseDto>(HttpMethod.Post, "services/app/Fence/UpdateFence", dto);
            return string.IsNullOrEmpty(result?.FenceID) ? "error" : result.FenceID;
        }

        public static async Task<bool> DeleteFence(string[] fenceIds)
        {
            Logger.o.Info("ApiHelper.DeleteFence");
            return await IsTrueAsync(HttpMethod.Post, "services/app/Fence/DeleteFence", fenceIds);
        }

        public static async Task<bool> SetFenceSn(FenceAddSnDto dto)
        {
            Logger.o.Info("ApiHelper.SetFenceSn");
            return await IsTrueAsync(HttpMethod.Post, "services/app/Fence/SetFenceSn", dto);
        }

        /// <summary>
        /// The server answers a bare list of serial numbers; FenceEqListDto has no JSON members, so
        /// it is built here.
        /// </summary>
        public static async Task<FenceEqListDto> GetFenceEqList(FenceEqListRequest request)
        {
            Logger.o.Info("ApiHelper.GetFenceEqList");
            var response = await TryCallAsync<FenceEqListResponse, List<string>>(HttpMethod.Post, "services/app/Fence/GetFenceEqList", request);
            if (response == null || !response.success)
            {
                return null;
            }

            var serialNumbers = response.result ?? new List<string>();
            return new FenceEqListDto { Amount = serialNumbers.Count, Data = serialNumbers };
        }

        #endregion

        #region Notices

        public static async Task<NoticeBoard> GetNoticesBoardInfo(int id)
        {
            Logger.o.Info("ApiHelper.GetNoticesBoardInfo");
            return await GetResultAsync<NoticeBoardDtoResponse, NoticeBoard>(HttpMethod.Get, "services/app/NoticeBoard/GetNoticesBoardInfo"
                + Query("id", id.ToString()));
        }

        public static async Task<NoticesBoardListDto> GetNoticesBoardList(NoticesBoardListRequest request)
        {
            Logger.o.Info("ApiHelper.GetNoticesBoardList");
            return await GetResultAsync<NoticesBoardListDtoResponse, NoticesBoardListDto>(HttpMethod.Post, "services/app/NoticeBoard/GetNoticesBoardList", request);
        }

        #endregion

        #region Service members

        /// <summary>
        /// ServiceMemberDataStore keeps the cache that forceRefresh is about; here every call asks
        /// the server.
        /// </summary>
        public static async Task<PagedServiceMemberResult> GetServiceMembers(PagedMemberResultRequestDto request, bool forceRefresh)
        {
            Logger.o.Info("ApiHelper.GetServiceMembers");
            return await GetResultAsync<ServiceMembersResponse, PagedServiceMemberResult>(HttpMethod.Post, "services/app/ServiceMember/GetServiceMembers", request);
        }

        public static async Task<List<ServiceDepartmentDto>> GetCurrentServiceDepartments()
        {
            Logger.o.Info("ApiHelper.GetCurrentServiceDepartments");
            return await GetResultAsync<ServiceDepartmentResponse, List<ServiceDepartmentDto>>(HttpMethod.Get, "services/app/ServiceDepartment/GetCurrentServiceDepartments");
        }

        #endregion

        #region Downloads

        /// <summary>
        /// Checks, then downloads the e-book PDF. Gives { result, path }: result 1 with the saved
        /// file, or the e-book error code (DcpErrorCode 10001-10004).
        /// </summary>
        public static async Task<object> EBookDownload(string machineModel, string serialNumber, int type)
        {
            Logger.o.Info("ApiHelper.EBookDownload");
            string query = Query("machineModel", machineModel, "serialNumber", serialNumber);
            return await DownloadPdfAsync("services/app/EBook/CheckEBookPdf" + query, "services/app/EBook/DownloadEBookPdf" + query,
                PdfDownloadConfig.EBook, PdfDownloadConfig.EBook + "_" + machineModel + "_" + serialNumber + PdfDownloadConfig.PdfExt, type,
                DcpErrorCode.EBOOKFileCheckError, DcpErrorCode.EBOOKFileDownloadFailed);
        }

        /// <summary>
        /// Checks, then downloads the service manual PDF. Gives { result, path }: result 1 with the
        /// saved file, or the service manual error code (DcpErrorCode 20001-20004).
        /// </summary>
        public static async Task<object> ServiceManualDownload(long contentID, string language, int type)
        {
            Logger.o.Info("ApiHelper.ServiceManualDownload");
            string query = Query("contentID", contentID.ToString(), "language", language);
            return await DownloadPdfAsync("services/app/ServiceManual/CheckServiceManualPdf" + query, "services/app/ServiceManual/DownloadServiceManualPdf" + query,
                PdfDownloadConfig.ServiceManual, PdfDownloadConfig.ServiceManual + "_" + contentID + "_" + language + PdfDownloadConfig.PdfExt, type,
                DcpErrorCode.ServiceManualCheckError, DcpErrorCode.ServiceManualDownloadFailed);
        }

        /// <summary>
        /// Type OtherApps (0) keeps a temporary copy in PdfDownloadConfig.Basepath for sharing; the
        /// pages delete it. Type InternalStorage (1) hands the download to the platform's
        /// IExternalFilesStorage (the device's Downloads), or, where none is registered, keeps it
        /// in PdfDownloadConfig.SpecialFolder.
        /// </summary>
        private static async Task<object> DownloadPdfAsync(string checkPath, string downloadPath, string kind, string fileName, int type, int checkError, int downloadFailed)
        {
            // The server answers 1 when the file can be downloaded; a refusal carries its code in
            // the error, or in the result.
            var check = await TryCallAsync<CommonResponse, string>(HttpMethod.Get, checkPath);
            int result = checkError;
            if (check != null && !check.success && check.error != null)
            {
                result = check.error.code;
            }
            else if (check != null && check.success && int.TryParse(check.result, out int code))
            {
                result = code;
            }
            if (result != 1)
            {
                return new { result, path = (string)null };
            }

            try
            {
                string path;
                var storage = type == DownloadOptions.InternalStorage ? DependencyService.Get<IExternalFilesStorage>() : null;
                if (storage != null)
                {
                    path = Path.Combine(storage.GetExternalFolder(kind), fileName);
                    if (!await storage.DownloadFileAsync(new Uri(CurrentBaseUrl + "/" + downloadPath), fileName, path))
                    {
                        return new { result = downloadFailed, path = (string)null };
                    }
                }
                else
                {
                    path = (type == DownloadOptions.InternalStorage ? PdfDownloadConfig.SpecialFolder : PdfDownloadConfig.Basepath) + fileName;
                    using (var response = await SendAuthorizedAsync(HttpMethod.Get, downloadPath, null))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new HTTPException(response.StatusCode, downloadPath + ": " + response.ReasonPhrase);
                        }
                        File.WriteAllBytes(path, await response.Content.ReadAsByteArrayAsync());
                    }
                }

                return new { result = 1, path };
            }
            catch (Exception e)
            {
                Logger.o.Error(e);
                if (!(e is HTTPException httpException && httpException.StatusCode == 0))
                {
                    ShowError(downloadPath, e.Message);
                }
                return new { result = downloadFailed, path = (string)null };
            }
        }

        #endregion
    }
}
