/*
 * Loads the list of feedback modules from the API into Modules and derives from their display
 * indexes which document sections exist. The constructor starts the load, and callers can await
 * Initialization for it to finish. Each section flag is set from whether any loaded module carries
 * a given DisplayIndex. HasModules is taken unchanged from the response.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using QuadaFen.Api;
using QuadaFen.Models;
using QuadaFen.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuadaFen.Api.Dto;

namespace QuadaFen.ViewModels
{
    public class FeedbackViewModel : BaseViewModel
    {
        public ObservableCollection<Module> Modules { get; set; }

        private bool hasModules;
        public bool HasModules
        {
            get { return hasModules; }
            set { SetProperty(ref hasModules, value); }
        }

        #region eBook

        private string eBookUrl;
        /// <summary>
        /// 电子至用户地址
        /// </summary>
        public string EBookUrl
        {
            get { return eBookUrl; }
            set { SetProperty(ref eBookUrl, value); }
        }

        private bool hasEBook;
        public bool HasEBook
        {
            get { return hasEBook; }
            set { SetProperty(ref hasEBook, value); }
        }

        #endregion


        #region Operation manual

        private string operationManualUrl;
        /// <summary>
        /// 操作手册地址
        /// </summary>
        public string OperationManualUrl
        {
            get { return operationManualUrl; }
            set { SetProperty(ref operationManualUrl, value); }
        }

        private bool hasOperationManual;
        public bool HasOperationManual
        {
            get { return hasOperationManual; }
            set { SetProperty(ref hasOperationManual, value); }
        }

        #endregion


        #region Service manual

        private string serviceManualUrl;

        /// <summary>
        /// 服务手册地址
        /// </summary>
        public string ServiceManualUrl
        {
            get { return serviceManualUrl; }
            set { SetProperty(ref serviceManualUrl, value); }
        }

        private bool hasServiceManual;
        public bool HasServiceManual
        {
            get { return hasServiceManual; }
            set { SetProperty(ref hasServiceManual, value); }
        }

        #endregion


        #region Equipment struct

        private string equipmentUrl;
        /// <summary>
        /// 设备结构地址
        /// </summary>
        public string EquipmentUrl
        {
            get { return equipmentUrl; }
            set { SetProperty(ref equipmentUrl, value); }
        }

        private bool hasEquipment;
        public bool HasEquipment
        {
            get { return hasEquipment; }
            set { SetProperty(ref hasEquipment, value); }
        }

        #endregion



        public FeedbackViewModel()
        {
            Logger.o.Info("FeedbackViewModel()");

            Modules = new ObservableCollection<Module>();
            Initialization = InitializeAsync();
        }

        public Task Initialization { get; private set; }

        protected async Task InitializeAsync()
        {
            Logger.o.Info("FeedbackViewModel.InitializeAsync");

            await LoadFeedbackModules();
        }

        /// <summary>
        /// Appends each returned module to Modules without clearing the collection first. IsBusy is
        /// set for the whole call and cleared in finally, which also runs on the early return for a
        /// null response. Any exception is logged rather than rethrown.
        /// </summary>
        public async Task LoadFeedbackModules()
        {
            Logger.o.Info("FeedbackViewModel.LoadFeedbackModules");
            IsBusy = true;
            try
            {
                var feedbackModel = await ApiHelper.GetFeedbackModules();

                // A null response returns before any flag is set, so every Has flag keeps its
                // previous value, which is false on a first load.
                if (feedbackModel == null)
                    return;

                // A null or empty model list adds nothing, but the flags below are still computed
                // from whatever Modules already holds.
                if (feedbackModel.Model != null && feedbackModel.Model.Count > 0)
                {
                    foreach (var item in feedbackModel.Model)
                    {
                        var module = new Module
                        {
                            DisplayName = item.DisplayName,
                            ModelnameCN = item.Modelname_CN,
                            ModelnameEN = item.Modelname_EN,
                            FunctionCode = item.FunctionCode,
                            DisplayIndex = item.DisplayIndex,
                            ImageId = item.ImageId,
                        };
                        Modules.Add(module);
                    }
                }

                // HasModules comes from the response's own flag, so it is not derived from whether
                // Modules is empty.
                HasModules = feedbackModel.HasModules;
                // Each section flag checks only DisplayIndex: 1 for the e-book, 2 for the
                // operation manual, 3 for the service manual and 5 for the equipment structure.
                // Index 4 sets no flag here.
                HasEBook = Modules.Any(a => a.DisplayIndex == 1);
                HasOperationManual = Modules.Any(a => a.DisplayIndex == 2);
                HasServiceManual = Modules.Any(a => a.DisplayIndex == 3);
                HasEquipment = Modules.Any(a => a.DisplayIndex == 5);
            }
            catch (Exception ex)
            {
                Logger.o.Error(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
