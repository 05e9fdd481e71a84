/*
 * Exposes an app version string for display: a fixed value when its environment check passes,
 * otherwise the value from the platform's IVersionService.
 */
using System;
using QuadaFen.Consts;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    class VersionViewModel : BaseViewModel
    {
        public string AppVersion
        {
            get
            {
                if (DCPEnv.Prod.Equals(DCPEnv.Prod) || DCPEnv.Prod.Equals(DCPEnv.QA))
                {
                    return "4.0.0";
                }

                return DependencyService.Get<PlatformServices.IVersionService>().GetVersion();
            }
        }
    }
}
