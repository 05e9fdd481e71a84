/*
 * Groups shared literal values into static classes of compile-time constants, plus two enums, so
 * that storage keys, status codes, page routes, query templates, theme resource names and UI sizes
 * are spelled once. Nothing here runs or holds state; every member is a const or enum value that
 * the compiler copies into each place that uses it, so a changed value reaches callers only once
 * they are rebuilt. Many groups pair a stored or sent code with English and Chinese display
 * labels, and several groups reuse the same raw values, so equality checks cannot always tell two
 * groups apart.
 */
namespace QuadaFen.Consts
{
    /// <summary>
    /// Each value spells its member name exactly, so a value stored under one of these keys is
    /// found again only when the same string is used to read it.
    /// </summary>
    public static class AppProp
    {
        public const string UserDealer = "UserDealer";
        public const string CallBackInfo = "CallBackInfo";
        public const string WarrantyCardDataStore = "WarrantyCardDataStore";
        public const string ServiceDepartmentDataStore = "ServiceDepartmentDataStore";
        public const string ServiceMemberDataStore = "ServiceMemberDataStore";
        public const string NotificationDataStore = "NotificationDataStore";
        public const string ServiceDepartments = "ServiceDepartments";
        public const string OperationQueue = "OperationQueue";
        public const string IsOffline = "IsOffline";
    }

    public static class ApprovalStatus
    {
        public const string All = "All";
        public const string Saved = "Saved";
        public const string Rejected = "Rejected";
        public const string Approved = "Approved";
        /// <summary>
        /// The status text contains spaces, so a match against it must include them; the short form
        /// of this state is a different word, not a shortened one.
        /// </summary>
        public const string WaitForApproval = "Wait For Approval";

        public const string WaitForApproval_Short = "Pending";
        /// <summary>
        /// The _CN members hold Chinese labels for the same states in full and short forms; this
        /// class has no Chinese counterpart for All or Saved.
        /// </summary>
        public const string Rejected_CN = "审核未通过";
        public const string Approved_CN = "审核已通过";
        public const string Rejected_CN_Short = "未通过";
        public const string Approved_CN_Short = "已通过";
        public const string WaitForApproval_CN = "未审核";
    }
    /// <summary>
    /// Values are declared out of numeric order; comparing or sorting by value gives Delete (-10)
    /// &lt; Saved (10) &lt; WaitForApproval (20) &lt; Rejected (50) &lt; Approved (60), not the
    /// declaration order.
    /// </summary>
    public enum WTY_AuditStatus
    {
        Rejected = 50,
        Approved = 60,
        WaitForApproval = 20,
        /// <summary>
        /// Delete is the only negative value, so a check such as status &gt;= 0 separates it from
        /// the other four states.
        /// </summary>
        Delete = -10,
        Saved = 10
    }
    /// <summary>
    /// Three integer steps in increasing order, 0, 1 and 2, so a comparison such as state &lt;
    /// Finish covers both Init and InProgress.
    /// </summary>
    public static class AuxiliaryState
    {
        public const int Init = 0;
        public const int InProgress = 1;
        public const int Finish = 2;
    }
    /// <summary>
    /// Values act as keys. Most match their member names, but a few do not, and the string value,
    /// not the name, identifies the entry.
    /// </summary>
    public static class ConfigKey
    {
        public const string CookiePolicyFlag = "CookiePolicyFlag";
        public const string NewCookiePolicyFlag = "NewCookiePolicyFlag";
        public const string UserLoginName = "UserLoginName";
        public const string CWSID = "CWSID";
        public const string Token = "Token";
        public const string RefreshToken = "RefreshToken";
        public const string RedirectURL = "RedirectURL";
        public const string TokenExpiration = "TokenExpiration";
        public const string RefreshTokenExpiration = "RefreshTokenExpiration";
        public const string WarrantyCardManagement = "WarrantyCardManagement";
        /// <summary>
        /// The key text differs from the member name by an extra letter; changing it would stop
        /// reads from matching entries written under the current text.
        /// </summary>
        public const string EquipmentMenu = "EquipmentlMenu";
        public const string EquipmentBind = "EquipmentBind";
        public const string EquipmentBindRequestList = "EquipmentBindRequestList";
        public const string EquipmentEdit = "EquipmentEdit";
        public const string EquipmentManage = "EquipmentManage";
        public const string EquipmentUnbind = "EquipmentUnbind";
        public const string MenuEBook = "MenuEBook";
        public const string MenuMachineEBook = "MenuMachineEBook";
        public const string MenuPartsEBook = "MenuPartsEBook";
        public const string MenuPeriodParts = "MenuPeriodParts";
        public const string EbookPDFDownLoad = "EbookPDFDownLoad";
        public const string MenuServiceManual = "MenuServiceManual";
        public const string MenuServiceManualSearch = "MenuServiceManualSearch";
        public const string LastTokenTime = "LastTokenTime";
        public const string LastRefreshTokenTime = "LastRefreshTokenTime";
        public const string UserName_EN = "UserName_EN";
        public const string UserName_CN = "UserName_CN";
        public const string DealerName_CN = "DealerName_CN";
        public const string DealerName_EN = "DealerName_EN";
        public const string Mobile = "Mobile";
        public const string Email = "Email";
        public const string UserType = "UserType";
        public const string IsCNUser = "IsCNUser";
        public const string PIN = "PIN";
        /// <summary>
        /// The member name has a "Last" prefix that the key text does not.
        /// </summary>
        public const string LastNoticeReminder = "NoticeReminder";
        public const string PushReminder = "PushReminder";
        public const string ThemeMode = "ThemeMode";
        public const string Language = "Language";
        public const string H5Login = "H5Login";
        public const string HaveLoggedApp = "HaveLoggedApp";
    }
    /// <summary>
    /// Several members share one value: "filter" for two pages, "list" for four and "info" for two.
    /// Comparing a page value against one of them also matches the others in its group, and two
    /// members with the same value cannot both be case labels in one switch.
    /// </summary>
    public static class CurrentH5Page
    {
        public const string MachineEBookQueryPage = "filter";
        public const string MachineEBookListPage = "list";
        public const string MachineEBookInfoPage = "info";
        public const string PartsEBookQueryPage = "filter";
        public const string PartsEBookAuxiliaryQueryPage = "list";
        public const string PeriodMaintenancePartsQuery = "list";
        public const string ServiceManualQueryPage = "list";
        public const string ServiceManualDetailPage = "info";
        public const string LoginPage = "login";
        public const string ChartPage = "charts";
        /// <summary>
        /// Differs in case from the similar H5Page values ("Trajectory" and "fenceMap" there), so
        /// an ordinal comparison between the two classes' values fails.
        /// </summary>
        public const string DrivingTrajectoryPage = "trajectory";
        public const string EquipmentOverviewPage = "EquipmentOverview";
        public const string FenceMapPage = "fencemap";
    }
    /// <summary>
    /// Prod has the value 0, so a default or uninitialized DCPEnv field reads as Prod.
    /// </summary>
    public enum DCPEnv
    {
        Prod = 0,
        QA = 1,
        Dev = 2
    }
    public static class DataType
    {
        public const string WarrantyCard = "WarrantyCard";
    }
    public static class DateFormatString
    {
        /// <summary>
        /// The member name suggests a 12-hour clock, but the pattern uses HH, so 2 pm gives
        /// 14:05:09. Each "/" is replaced by the current culture's date separator unless an
        /// invariant culture is passed.
        /// </summary>
        public const string yyyyMMddhhmmss = "yyyy/MM/dd HH:mm:ss";
    }

    /// <summary>
    /// Codes fall into separate numeric ranges: 1001 to 1003 for order, department and
    /// service-member checks, 10001 to 10004 for e-book files, 20001, 20002 and 20004 for service
    /// manuals, and 4009 and 4010 for equipment binding.
    /// </summary>
    public static class DcpErrorCode
    {
        public const int OrderStatusChangedError = 1001;
        public const int DepartmentPermissionError = 1002;
        public const int ServiceMemberRemovedError = 1003;

        public const int EBOOKFileCheckError = 10001;
        public const int EBOOKFileNotExist = 10002;
        public const int EBOOKFileIsCreatingNow = 10003;
        public const int EBOOKFileDownloadFailed = 10004;

        public const int ServiceManualCheckError = 20001;
        public const int ServiceManualFileNotExist = 20002;
        public const int ServiceManualDownloadFailed = 20004;

        public const int EquipmentHasBeenBound = 4009;
        public const int EquipmentWaitingForReview = 4010;
    }
    /// <summary>
    /// Mixes English and Chinese string labels with integer option codes; OtherApps is 0, so a
    /// zero-initialized int matches it.
    /// </summary>
    public static class DownloadOptions
    {
        public const string InternalStorage_EN = "Internal Storage";
        public const string ExternalStorage_EN = "External Storage";
        public const string InternalStorage_CN = "内部存储";
        public const string ExternalStorage_CN = "外部存储";
        public const int InternalStorage = 1;
        public const int OtherApps = 0;
    }
    /// <summary>
    /// The codes are strings, so they must be compared to the raw text such as "1", not to the
    /// number 1.
    /// </summary>
    public static class EmailResponse
    {
        public const string Success = "1";
        public const string SameEmail = "3";
    }
    /// <summary>
    /// The status codes are numeric text. String ordering by characters matches numeric order here
    /// only because all three codes have two digits.
    /// </summary>
    public static class EquipmentApplyStatus
    {
        public const string All = "";
        public const string Approved = "10";
        public const string Rejected = "20";
        public const string WaitingApproval = "30";
    }
    /// <summary>
    /// Y and N are the same codes EquipmentStatus uses for Online and Offline, while All is a word
    /// rather than a code.
    /// </summary>
    public static class EquipmentBoundStatus
    {
        public const string All = "All";
        public const string Bound = "Y";
        public const string Unbound = "N";
    }
    /// <summary>
    /// Holds the same five values as EquipmentType, so values from either class compare equal.
    /// </summary>
    public static class EquipmentMachineType
    {
        public const string All = "";
        public const string MotorGrader = "MG";
        public const string SoilCompactor = "SCOM";
        public const string TrackTypeTractor = "TTT";
        public const string WheelLoader = "WL";
    }
    /// <summary>
    /// Pairs Chinese labels with English _EN labels and Y/N codes; NA is a dash string shown when
    /// there is no status.
    /// </summary>
    public static class EquipmentStatus
    {
        public const string NA = "---";
        public const string All = "全部";
        public const string Connected = "已连接";
        public const string NotConnected = "未连接";
        public const string All_EN = "All";
        public const string Connected_EN = "Connected";
        public const string NotConnected_EN = "Not Connected";
        public const string Online = "Y";
        public const string Offline = "N";
        /// <summary>
        /// Others has the same value as Offline, so a code of "N" alone cannot say which of the two
        /// was meant.
        /// </summary>
        public const string Others = "N";
    }
    public static class EquipmentType
    {
        public const string All = "";
        public const string MotorGrader = "MG";
        public const string SoilCompactor = "SCOM";
        public const string TrackTypeTractor = "TTT";
        public const string WheelLoader = "WL";
    }
    /// <summary>
    /// The codes are two-digit zero-padded strings, the same as PublishDateType, so "01" and "1" do
    /// not match, while values from the two classes compare equal.
    /// </summary>
    public static class ExpireDateType
    {
        public const string All = "01";
        public const string LastMonth = "02";
        public const string LastYear = "03";
    }

    /// <summary>
    /// Single-digit string codes: "0" for InitialState and "1" to "3" for the three category types.
    /// </summary>
    public static class FilterCategoryType
    {
        public const string InitialState = "0";
        public const string NotificationType = "1";
        public const string PublishDateType = "2";
        public const string ExpireDateType = "3";
    }

    /// <summary>
    /// Routes differ in whether they start with "/", so joining one to a base address must handle
    /// both forms to avoid a doubled or missing separator.
    /// </summary>
    public static class H5Page
    {
        public const string DefaultMedia = "https://sec.ch9.ms/ch9/5d93/a1eab4bf-3288-4faf-81c4-294402a85d93/XamarinShow_mid.mp4";
        /// <summary>
        /// The brace tokens are literal text and stay in the string until a caller replaces them;
        /// the two templates use different parameter names for the same tokens.
        /// </summary>
        public const string EBookQuery = "?machineModel={machineModel}&serialNumber={serialNumber}";
        public const string ServiceManualQuery = "?SelectMachine={machineModel}&SelectSerialnumber={serialNumber}";
        public const string PeriodMaintenancePartsQuery = "/period/parts/list";
        public const string MachineEBookQueryPage = "/machine/ebook/filter";
        public const string MachineEBookQueryResultPage = "/machine/ebook/list";
        public const string MachineEBookListPage = "machine/ebook/list";
        public const string MachineEBookInfoPage = "machine/ebook/info";
        public const string PartsEBookQueryPage = "/parts/ebook/filter";
        /// <summary>
        /// Ends with "modelType=", so the model type value is appended directly after it.
        /// </summary>
        public const string PartsEBookMaterialAuxiliaryListPage = "/parts/material/list?modelType=";
        public const string PartsDetail = "period/parts/info";
        public const string ServiceManualQueryPage = "/main/ServiceManual";
        public const string ServiceManualDetailPage = "ServiceManual/ServiceManualDetail";
        public const string MainPage = "/main/home";
        /// <summary>
        /// Begins with "?", so appending it to a route that already carries a query string would
        /// produce a second "?".
        /// </summary>
        public const string ChartPageQuery = "?serialNumber={serialNumber}";
        public const string ChartPage = "charts";
        public const string EquipmentOverviewPage = "EquipmentOverview";
        public const string DrivingTrajectoryPage = "Trajectory";
        public const string DrivingTrajectoryQuery = "?SN={serialNumber}";
        public const string RealtimeDataOverviewPage = "RealtimeDataOverview";
        public const string StatisticReportPage = "reportCharts";
        public const string StatisticReportMap = "reportMap";
        public const string FaultStatisticPage  = "faultChart";
        public const string FenceCreateCircle = "fenceCreateCircle";
        public const string FenceCreateTriangle = "fenceCreateTriangle";
        public const string FenceCreateSquare = "fenceCreateSquare";
        public const string FenceDetail = "fenceDetail";
        public const string FenceMap = "fenceMap";
    }
    public static class Hyperlink
    {
        public const string TermsOfUse = "TermsOfUse";
        public const string PrivacyNotice = "PrivacyNotice";
    }
    /// <summary>
    /// English and Chinese are bare language tags ("zh-Hans" carries a script subtag), while the
    /// CultureInfo members are region-specific culture names such as "zh-CN".
    /// </summary>
    public static class Language
    {
        public const string English = "en";
        public const string Chinese = "zh-Hans";
        public const string CultureInfoEn = "en-US";
        public const string CultureInfoZh = "zh-CN";
        public const string CultureInfoZhTW = "zh-TW";
        public const string CultureInfoZhHK = "zh-HK";
        public const string ShortCultureInfoEn = "en";
        public const string ShortCultureInfoZh = "zh";
        /// <summary>
        /// Unlike the other short codes, this one is upper-case and is a region code, not a
        /// language code.
        /// </summary>
        public const string ShortCultureInfoCN = "CN";
    }
    /// <summary>
    /// Each parameter text already ends in "=", so appending a value directly yields text such as
    /// "clientId=abc"; Delimiter is a single slash.
    /// </summary>
    public static class LoginParameter
    {
        public const string ClientId = "clientId=";
        public const string Secret = "secret=";
        public const string Delimiter = "/";
    }
    public static class ManualDisplayMode
    {
        public const string LightMode = "LightMode";
        public const string DarkMode = "DarkMode";
    }
    /// <summary>
    /// Message names are plain strings; a sender and a subscriber reach each other only when both
    /// use the identical value.
    /// </summary>
    public static class MessagingCenterName
    {
        public const string UserChanged = "UserChanged";
        public const string AppVersionUpdated = "AppVersionUpdated";
        public const string NoticesUpdated = "NoticesUpdated";
        public const string RefreshList = "RefreshList";
        public const string ThemeChanged = "ThemeChanged";
        public const string OfflineModeChanged = "OfflineModeChanged";
        public const string OfflineQueueChanged = "OfflineQueueChanged";
        public const string NetworkStateChanged = "NetworkStateChanged";
    }
    public static class NoticeConfirmCategory
    {
        public const string NotificationTypeConfirm = "NotificationTypeConfirm";
        public const string PublishDateConfirm = "PublishDateConfirm";
        public const string ExpireDateConfirm = "ExpireDateConfirm";
    }
    /// <summary>
    /// All is a word, while the two notice types are zero-padded codes, "01" and "03".
    /// </summary>
    public static class NoticeType
    {
        public const string All = "All";
        public const string SystemNotice = "01";
        public const string ProductSupport = "03";
    }

    public static class NotificationFilterCategory
    {
        public const string NotificationType = "NotificationType";
        public const string PublishDate = "PublishDate";
        public const string ExpireDate = "ExpireDate";
        public const string NotificationTypeAll = "NotificationTypeAll";
        public const string SystemNotification = "SystemNotification";
        public const string ProductNotification = "ProductNotification";
        public const string PublishDateAll = "PublishDateAll";
        public const string PublishLatestMonth = "PublishLatestMonth";
        public const string PublishLatestYear = "PublishLatestYear";
        public const string ExpireDateAll = "ExpireDateAll";
        public const string ExpireLatestMonth = "ExpireLatestMonth";
        public const string ExpireLatestYear = "ExpireLatestYear";
    }

    /// <summary>
    /// As in LoginParameter, each text ends in "=", so "language=" followed by "en" gives
    /// "language=en".
    /// </summary>
    public static class PdfDdownload
    {
        public const string ContentID = "contentID=";
        public const string Language = "language=";
    }
    public static class Protocal
    {
        public const string Web = "http";
    }
    public static class PublishDateType
    {
        public const string All = "01";
        public const string LastMonth = "02";
        public const string LastYear = "03";
    }
    /// <summary>
    /// Prefix is a public constant defined through the private Prod constant, so it evaluates to
    /// "P_". Code outside this class sees only Prefix, not the three private values.
    /// </summary>
    public static class PushAliasPrefix
    {
        public const string Prefix = Prod;
        private const string Prod = "P_";
        private const string QA = "Q_";
        private const string Dev = "D_";
    }
    /// <summary>
    /// Some key texts differ in case from their member names, for example NoticeId holds
    /// "NoticeID", so case-sensitive lookups must use the constant rather than a retyped name.
    /// </summary>
    public static class PushKeys
    {
        public const string OpenPage = "OpenPage";
        public const string NoticeId = "NoticeID";
        public const string En = "EN";
        public const string Cn = "CN";
        public const string SerialNumber = "SerialNumber";
    }
    public static class PushOpenPage
    {
        public const string NoticeDetail = "NoticeDetail";
        public const string FenceList = "FenceList";
        public const string FaultAlert = "FaultAlert";
    }
    /// <summary>
    /// The values are lower-case "true" and "false", while bool.ToString() yields "True" and
    /// "False", so an ordinal comparison with a converted bool fails unless case is ignored.
    /// </summary>
    public static class SecondHandType
    {
        public const string All = "";
        public const string Yes = "true";
        public const string No = "false";
    }
    /// <summary>
    /// Each value equals its member name, spelling included, so renaming a member without changing
    /// its value, or the reverse, breaks that match.
    /// </summary>
    public static class ThemeColors
    {
        public const string SecondaryColor = "SecondaryColor";
        public const string FrameBoderColor = "FrameBoderColor";
        public const string NavigationBarColor = "NavigationBarColor";
        public const string SettingTopBackgroundColor = "SettingTopBackgroundColor";
        public const string StatusRejectedBackgroundColor = "StatusRejectedBackgroundColor";
        public const string StatusApprovedBackgroundColor = "StatusApprovedBackgroundColor";
        public const string StatusPendingBackgroundColor = "StatusPendingBackgroundColor";
        public const string StatusRejectedTextColor = "StatusRejectedTextColor";
        public const string StatusApprovedTextColor = "StatusApprovedTextColor";
        public const string StatusPendingTextColor = "StatusPendingTextColor";
        public const string FieldTipsTextColor = "FieldTipsTextColor";
        public const string SectionTextColor = "SectionTextColor";
        public const string OrderTakenStatusColor = "OrderTakenStatusColor";
        public const string SecondButtonTextSelectedColor = "SecondButtonTextSelectedColor";
        public const string ButtonBackgroundColor = "ButtonBackgroundColor";
        public const string SecondButtonUnselectColor = "SecondButtonUnselectColor";
        public const string FrameButtonUnselectColor = "FrameButtonUnselectColor";
        public const string FrameTextUnselectColor = "FrameTextUnselectColor";
        public const string FrameTextSelectedColor = "FrameTextSelectedColor";
        public const string FrameBorderSelectedColor = "FrameBorderSelectedColor";
        public const string FrameButtonSelectedColor = "FrameButtonSelectedColor";
        public const string OrderTakenStatusBackgroundColor = "OrderTakenStatusBackgroundColor";
        public const string EquipmentNoColor = "EquipmentNoColor";
        public const string EquipmentAwaitingBackgroundColor = "EquipmentAwaitingBackgroundColor";
        public const string EquipmentApprovedBackgroundColor = "EquipmentApprovedBackgroundColor";
        public const string EquipmentRejectedBackgroundColor = "EquipmentRejectedBackgroundColor";
        public const string EquipmentAwaitingTextColor = "EquipmentAwaitingTextColor";
        public const string EquipmentApprovedTextColor = "EquipmentApprovedTextColor";
        public const string EquipmentRejectedTextColor = "EquipmentRejectedTextColor";
        public const string EquipmentFilterSelectColor = "EquipmentFilterSelectColor";
        public const string EquipmentFilterSelectBrColor = "EquipmentFilterSelectBrColor";
        public const string EquipmentFilterSelectBgColor = "EquipmentFilterSelectBgColor";
        public const string EquipmentFilterUnSelectColor = "EquipmentFilterUnSelectColor";
        public const string EquipmentFilterUnSelectBgColor = "EquipmentFilterUnSelectBgColor";
        public const string EquipmentFilterUnSelectBrColor = "EquipmentFilterUnSelectBrColor";
        public const string PageBackgroundColor = "PageBackgroundColor";

        public const string FaultHighTextColor = "FaultHighTextColor";
        public const string FaultMediumTextColor = "FaultMediumTextColor";
        public const string FaultLowTextColor = "FaultLowTextColor";
        public const string FaultHighBgColor = "FaultHighBgColor";
        public const string FaultMediumBgColor = "FaultMediumBgColor";
        public const string FaultLowBgColor = "FaultLowBgColor";

    }
    /// <summary>
    /// The int and float types decide which ICompressImage overload a call binds to.
    /// BigImageResizeTo (1024) with ImageCompressRatio (30) selects ResizeImage(byte[], int, int),
    /// while ImageResizeRatio (30f) with ImageCompressRatio selects ResizeImage(byte[], float,
    /// int).
    /// </summary>
    public static class UIConfig
    {
        public const int ToastDuration = 2;
        /// <summary>
        /// The homepage list uses a page size of 2 and the other lists use 10; both remaining-items
        /// thresholds are 2.
        /// </summary>
        public const int HomepageListPageSize = 2;
        public const int ListPageSize = 10;
        public const int NoticeListPageSize = 10;
        public const int RemainingItemsThreshold = 2;
        public const int WorkOrderListRemainingItemsThreshold = 2;
        public const float ImageResizeRatio = 30f;
        public const int ImageCompressRatio = 30;
        public const int BigImageResizeTo = 1024;
        public const int MediumImageResizeTo = 512;
        public const int SmallImageResizeTo = 128;

        public const string CameraPic = "global_camera";
        public const string FaultPic = "global_placeholdergraphic";
        public const string CloudPic = "global_cloud";
        public const string OfflineCloudPic = "global_offlinecloud";
        public const string WorkorderPlusPic = "workorder_plus";
    }
    public static class UserType
    {
        public const string Dealer1 = "Dealer1";
        public const string Dealer2 = "Dealer2";
        public const string EndCustomer1 = "EndCustomer1";
        public const string EndCustomer2 = "EndCustomer2";
    }

}
