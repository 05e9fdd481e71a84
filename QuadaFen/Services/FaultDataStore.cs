/*
 * Builds fault search requests and the lookup lists used to filter them. GetFaultsByParameters
 * turns comma-separated model and user strings into lists and reduces culture-formatted date-time
 * strings to yyyy-MM-dd. GetFaultsBySerialNumber forwards its arguments unchanged. The dealer and
 * model lists map API Value/Text pairs the same way as the equipment store does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.Api;
using QuadaFen.Api.Dto;

namespace QuadaFen.Services
{
    public class FaultDataStore
    {
        /// <summary>
        /// Splits on commas without trimming: "A,B" gives ["A","B"], while "A, B" gives ["A"," B"].
        /// A null or empty string gives an empty list. The users string fills the request's Dealer
        /// list, and Customer is always sent empty.
        /// </summary>
        public async Task<FaultListDto> GetFaultsByParameters(int limit, int offset, string searchText, string models, List<string> eqptTypes, string users, string startDate, string endDate)
        {
            Logger.o.Info("FaultDataStore.GetFaultsByParameters");
            List<string> userList = new List<string>();
            if(!(users == null || users.Length <= 0))
            {
                userList = users.Split(new Char[] { ',' }).ToList();
            }
            List<string> modelsList = new List<string>();
            if (!(models == null || models.Length <= 0))
            {
                modelsList = models.Split(new Char[] { ',' }).ToList();
            }
            Logger.o.Info("Parsing Date Start");
            string startdate = null;
            string enddate = null;
            // Dates must match the current culture's short date pattern, a single space, then its
            // long time pattern. A string in any other shape makes ParseExact throw
            // FormatException. A null provider also uses the current culture.
            string formatStr = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
            if (startDate != null)
            {
                // Only the date part is sent, as yyyy-MM-dd. A null start or end date stays null.
                startdate = DateTime.ParseExact(startDate, formatStr, null).ToString("yyyy-MM-dd");
            }
            if (endDate != null)
            {
                enddate = DateTime.ParseExact(endDate, formatStr, null).ToString("yyyy-MM-dd");
            }
            return await ApiHelper.GetFaultsByParameters(new FaultSearchDto()
            {
                Limit = limit,
                Offset = offset,
                SerialNumber = searchText,
                Model = modelsList,
                EqptType = eqptTypes,
                Dealer = userList,
                Customer = new List<string>(),
                StartTime = startdate,
                EndTime = enddate
            });

        }

        /// <summary>
        /// Forwards every argument unchanged. Unlike GetFaultsByParameters, startTime and endTime
        /// are not reformatted here.
        /// </summary>
        public async Task<FaultListSingleDto> GetFaultsBySerialNumber(int limit, int offset, List<string> serialNumber, string sortBy, string faultGrade, string faultCode, string startTime, string endTime)
        {
            Logger.o.Info("FaultDataStore.GetFaultsBySerialNumber");
            return await ApiHelper.GetFaultsBySerialNumber(new FaultSingleSearchDto()
            {
                Limit = limit,
                Offset = offset,
                SerialNumbers = serialNumber,
                SortBy = sortBy,
                FaultGrade = faultGrade,
                FaultCode = faultCode,
                StartTime = startTime,
                EndTime = endTime
            });

        }

        /// <summary>
        /// Maps Value to Id and Text to DealerName, returning an empty list on a null API result.
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetDealerList()
        {
            Logger.o.Info("EquipmentDataStore.GetDealerList");
            var DealerList = new List<Dealer>();
            var Dealers = await ApiHelper.GetDealerList();
            if (Dealers != null)
            {
                foreach (var item in Dealers)
                {
                    var Dealer = new Dealer();
                    Dealer.Id = item.Value;
                    Dealer.DealerName = item.Text;
                    DealerList.Add(Dealer);
                }
            }
            return DealerList;
        }

        /// <summary>
        /// Fills the list from ApiHelper.GetEquipmentModelList, with Value as Id and Text as
        /// EquipmentModelName. A null result gives an empty list.
        /// </summary>
        public async Task<IEnumerable<EquipmentModel>> GetEquipmentTypeList()
        {
            Logger.o.Info("EquipmentDataStore.GetEquipmentTypeList");
            var EquipmentModelList = new List<EquipmentModel>();
            var EquipmentModels = await ApiHelper.GetEquipmentModelList();
            if (EquipmentModels != null)
            {
                foreach (var item in EquipmentModels)
                {
                    var EquipmentModel = new EquipmentModel();
                    EquipmentModel.Id = item.Value;
                    EquipmentModel.EquipmentModelName = item.Text;
                    EquipmentModelList.Add(EquipmentModel);
                }
            }
            return EquipmentModelList;
        }
        
    }
}
