/*
 * Defines the shapes used around login and server calls: CallBackinfo gathers one user's tokens,
 * their lifetimes and timestamps, equipment and manual permission flags, and user and dealer
 * details, while the small result classes carry token and message values as plain fields or
 * properties. HTTPException pairs a message with an HTTP status code and ResetException reports a
 * reset login, so a caller can tell these failures apart by type. The response classes add no
 * members and only fix the generic argument of AbstractResponse.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using QuadaFen.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;

namespace QuadaFen.Api
{
    /// <summary>
    /// Every member is an auto-property with no validation, so unset strings stay null, flags
    /// false, the two int lifetimes 0 and the two DateTime stamps DateTime.MinValue until a caller
    /// fills them.
    /// </summary>
    public class CallBackinfo
    {
        public bool IsCNUser { get; set; }

        public string status { get; set; }    //success fails

        public string UserLoginName { get; set; }

        public string CWSID { get; set; }  //用户ID

        public string Token { get; set; }

        public string RefreshToken { get; set; }

        public string RedirectURL { get; set; }

        public int TokenExpiration { get; set; }

        public int RefreshTokenExpiration { get; set; }

        public DateTime LastTokenTime { get; set; }

        public DateTime LastRefreshTokenTime { get; set; }

        public bool EquipmentBind { get; set; }   //设备绑定请求

        public bool EquipmentBindRequestList { get; set; }  //设备绑定请求列表

        public bool EquipmentEdit { get; set; }   //设备编辑

        public bool EquipmentManage { get; set; }  //设备管理

        public bool EquipmentUnbind { get; set; }  //设备解绑

        //手册菜单的权限
        public bool EquipmentMenu { get; set; }   //设备菜单

        public bool MenuEBook { get; set; }        //电子手册菜单

        public bool MenuServiceManual { get; set; } //手册菜单

        public bool MenuMachineEBook { get; set; }  //整机电子手册菜单

        public bool MenuPartsEBook { get; set; }    //配件电子手册菜单

        public bool MenuPeriodParts { get; set; }   //定期维护配件菜单

        public bool EbookPDFDownLoad { get; set; }  //电子手册菜单   in MenuEBook

        public bool MenuServiceManualSearch { get; set; }  //服务手册菜单  in MenuEBook

        public string UserName_EN { get; set; }

        public string UserName_CN { get; set; }

        public string DealerName_CN { get; set; }

        public string DealerName_EN { get; set; }

        public string PhoneNumber { get; set; }

        public string Email { get; set; }

        public string UserType { get; set; }

        public IEnumerable<Dealer> Dealers { get; set; }

        //用于记录是否登录过APP
        public bool HaveLoggedApp { get; set; }
    }


    /// <summary>
    /// Only the constructor taking a status code is public; the other three are private, so any
    /// instance built outside this class has a status set, and StatusCode exposes it read-only.
    /// </summary>
    public class HTTPException : Exception
    {

        private HttpStatusCode httpStatusCode;

        public HttpStatusCode StatusCode
        {
            get
            {
                return httpStatusCode;
            }
        }


        public HTTPException(HttpStatusCode statusCode, string description) : base(description)
        {
            this.httpStatusCode = statusCode;
        }
        private HTTPException()
        {
        }

        private HTTPException(string message)
            : base(message)
        {
        }

        private HTTPException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class ResetException : Exception
    {

        /// <summary>
        /// The only public constructor, so every ResetException created from outside carries this
        /// fixed message text.
        /// </summary>
        public ResetException() : base("The user login is reset.")
        {
        }

        private ResetException(string message)
            : base(message)
        {
        }

        private ResetException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    internal class EmailResponse : AbstractResponse<EmailResult>
    {
    }

    internal class EmailResult
    {
        public string code;
        public string message;
    }

    internal class RefreshTokenResponse : AbstractResponse<RefreshTokenResult>
    {
    }

    internal class RefreshTokenResult
    {

        public string accessToken;

    }

    //登录之后的返回数据
    public class TokenResponse
    {
        public Token result { get; set; }
    }

    //token的返回结果
    public class Token
    {
        public string accessToken { get; set; }
        public string refreshToken { get; set; }
        /// <summary>
        /// Both lifetimes are strings here, whereas CallBackinfo stores TokenExpiration and
        /// RefreshTokenExpiration as int, so copying one into the other needs a numeric parse that
        /// can fail on empty or non-digit text.
        /// </summary>
        public string tokenExpiration { get; set; }
        public string refreshTokenExpiration { get; set; }
    }
}
