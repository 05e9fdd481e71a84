/*
 * Wraps the ApiHelper calls for equipment, bind requests, the dashboard and lookup lists, turning
 * API DTOs into model objects. Each method writes its name to Logger.o and then awaits exactly one
 * ApiHelper call. The class has no fields, so no state is carried between calls and the methods
 * can be called in any order. The lookup-list methods copy each Value/Text pair into a model's Id
 * and name and return an empty list when the API gives null. The single-record lookups return null
 * when the API gives null.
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
    public class EquipmentDataStore
	{
        /// <summary>
        /// Passes every filter to ApiHelper unchanged except the total-hours range, and returns the
        /// API's list DTO without mapping it.
        /// </summary>
        public async Task<EquipmentListDto> GetEquipmentsByParameters(int limit, int offset, string status, string equipmentStatus, string searchText, string dealerList, string machineModel, string machineType, int? totalHoursMin, int? totalHoursMax, string locationCode)
        {
            Logger.o.Info("EquipmentDataStore.GetEquipmentsByParameters");
            // A 0–0 range means "no hours filter": min=0, max=0 becomes null, null, so no bounds
            // are sent. min=0, max=500 is sent as is. min=null, max=0 is also left as is, because
            // null == 0 is false.
            if (totalHoursMax == 0 && totalHoursMin == 0)
            {
                totalHoursMin = null;
                totalHoursMax = null;
            }

			return await ApiHelper.GetEquipmentsByParameters(limit, offset, status, equipmentStatus, searchText, dealerList, machineModel, machineType, totalHoursMin, totalHoursMax, locationCode);
		}

		/// <summary>
		/// Flattens the API response into one EquipmentDetail. Registration and dealer fields come
		/// from MachineDto, and readings and status come from Data.
		/// </summary>
		public async Task<EquipmentDetail> GetEquipmentBySerialNumber(string serialNumber)
        {
			Logger.o.Info("EquipmentDataStore.GetEquipmentBySerialNumber");
            var eqptDto = await ApiHelper.GetEquipmentBySerialNumber(serialNumber);
			// When the response is not null, both MachineDto and Data are read below without null
			// checks.
			if (eqptDto == null)
				return null;

            // FuelPercent uses -1 when there is no reading: a null eq_FuelPercent becomes -1,
            // while a value of 57 stays 57. Consumers can therefore tell "no reading" apart from
            // an empty tank (0).
            var eqpt = new EquipmentDetail()
            {
                DealerName = eqptDto.MachineDto.DealerName,
                DealerCode = eqptDto.MachineDto.DealerCode,
                SerialNumber = eqptDto.MachineDto.SerialNumber,
                Model = eqptDto.MachineDto.Model,
                NameNote = eqptDto.MachineDto.NameNote,
                EquipmentType = eqptDto.MachineDto.EquipmentType,
                OrderType = eqptDto.MachineDto.OrderType,
                PurchasingDate = eqptDto.MachineDto.PurchasingDate,
                Operator = eqptDto.MachineDto.Operator,
                NationCode = eqptDto.MachineDto.NationCode,
                Country = eqptDto.MachineDto.Country,
                PostalCode = eqptDto.MachineDto.PostalCode,
                Address = eqptDto.MachineDto.Address,
                Contact = eqptDto.MachineDto.Contact,
                Industry = eqptDto.MachineDto.Industry,
                IndustryCode = eqptDto.MachineDto.IndustryCode,
                SecondHand = eqptDto.MachineDto.SecondHand,
                PreviousDealer = eqptDto.MachineDto.PreviousDealer,
                PreviousDealerCode = eqptDto.MachineDto.PreviousDealerCode,
                LastEditedBy = eqptDto.MachineDto.LastEditedBy,
                LastEditedTime = eqptDto.MachineDto.LastEditedTime,
                WarrantyDate = eqptDto.Data.eq_WarrantyDate,
                ReportTime = eqptDto.Data.eq_ReportTime,
                BatteryVoltage = eqptDto.Data.eq_BatteryVoltage,
                EngineSpeed = eqptDto.Data.eq_EngineSpeed,
                EngineCoolantTemperature = eqptDto.Data.eq_EngineCoolantTemperature,
                EngineOilPressure = eqptDto.Data.eq_EngineOilPressure,
                TotalHour = eqptDto.Data.eq_TotalHour,
                TotalFuel = eqptDto.Data.eq_TotalFuel,
                PLType = eqptDto.Data.eq_PLType,
                TodayTotalWorkingHour = eqptDto.Data.eq_TodayTotalWorkingHour,
                TodayTotalFuelConsumption = eqptDto.Data.eq_TodayTotalFuelConsumption,
                TodayFuelperHour = eqptDto.Data.eq_TodayFuelperHour,
                Location = eqptDto.Data.eq_Location,
                LocationTime = eqptDto.Data.eq_LocationTime,
                FuelPercent = !eqptDto.Data.eq_FuelPercent.HasValue ? -1 : eqptDto.Data.eq_FuelPercent.Value,
                Eq_ID = eqptDto.Data.eq_ID,
                Status = eqptDto.Data.eq_Status,
                StatusDes = eqptDto.Data.eq_StatusDes,
            };

            // Configurations are assigned only when the list has at least one entry. With a null
            // or empty list, EquipmentConfigurations keeps the value EquipmentDetail gives it by
            // default.
            if (eqptDto.ConfigDto != null && eqptDto.ConfigDto.Count > 0)
            {
                var configList = new List<EquipmentConfiguration>();
                // Copies each configuration field by field into a new model object, keeping the
                // API's order.
                foreach(var config in eqptDto.ConfigDto)
                {
                    var item = new EquipmentConfiguration();
                    item.Configuration = config.Configuration;
                    item.ConfigDesc = config.ConfigDesc;
                    item.ConfigurationValue = config.ConfigurationValue;
                    item.ConfigValueDesc = config.ConfigValueDesc;
                    configList.Add(item);
                }
                eqpt.EquipmentConfigurations = configList;
            }
            return eqpt;
        }

        /// <summary>
        /// Sends only the eight editable fields, keyed by SerialNumber. Any other changes made to
        /// equipmentDetail are not sent. The bool comes straight from
        /// ApiHelper.UpdateEquipmentInfo.
        /// </summary>
        public async Task<bool> UpdateEquipmentByParameters(EquipmentDetail equipmentDetail)
        {
            Logger.o.Info("EquipmentDataStore.UpdateEquipmentByParameters");
            return await ApiHelper.UpdateEquipmentInfo
                (new EquipmentEditDto 
                {
                    SerialNumber = equipmentDetail.SerialNumber,
				    NameNote = equipmentDetail.NameNote,
				    PurchasingDate = equipmentDetail.PurchasingDate,
				    Country = equipmentDetail.Country,
				    PostalCode = equipmentDetail.PostalCode,
				    Address = equipmentDetail.Address,
				    Industry = equipmentDetail.Industry,
				    SecondHand = equipmentDetail.SecondHand
                });
        }
        /// <summary>
        /// Maps each API item's Value to Id and Text to CategoryName, in API order. The result is
        /// never null: a null API result gives an empty list.
        /// </summary>
        public async Task<IEnumerable<EquipmentCategory>> GetEquipmentCategoryList()
        {
            Logger.o.Info("EquipmentDataStore.GetEquipmentCategoryList");
            var EquipmentCategoryList = new List<EquipmentCategory>();
            var EquipmentCategorys = await ApiHelper.GetEquipmentCategory();
            if (EquipmentCategorys != null)
            {
                foreach (var item in EquipmentCategorys)
                {
                    var Provicne = new EquipmentCategory();
                    Provicne.Id = item.Value;
                    Provicne.CategoryName = item.Text;
                    EquipmentCategoryList.Add(Provicne);
                }
            }
            return EquipmentCategoryList;
        }

        /// <summary>
        /// Forwards the bind-request filters unchanged. Unlike the equipment list, no value here is
        /// normalized.
        /// </summary>
        public async Task<BindRequestListDto> GetBindRequestsByParameters(int limit, int offset, string searchText, string status, string dealer)
        {
            Logger.o.Info("EquipmentDataStore.GetEquipmentsByParameters");
			return await ApiHelper.GetBindRequestsByParameters(limit, offset, searchText, status, dealer);
		}

		/// <summary>
		/// Returns null when the API finds nothing. Otherwise it copies the DTO field by field into
		/// a BindRequestDetail.
		/// </summary>
		public async Task<BindRequestDetail> GetBindRequestById(long id)
        {
			Logger.o.Info("EquipmentDataStore.GetBindRequestById");
            var requestDto = await ApiHelper.GetBindRequestById(id);
            if (requestDto == null)
                return null;

            return new BindRequestDetail()
            {
                Id = requestDto.Id,
                Dealer = requestDto.Dealer,
                SerialNumber = requestDto.SerialNumber,
                Model = requestDto.Model,
                NameNote = requestDto.NameNote,
                EquipmentType = requestDto.EquipmentType,
                OrderType = requestDto.OrderType,
                Organization = requestDto.Organization,
                BoundStatus = requestDto.BoundStatus,
                PurchasingDate = requestDto.PurchasingDate,

                Industry = requestDto.Industry,
                SecondHand = requestDto.SecondHand,
                PreviousDealer = requestDto.PreviousDealer,
                Applicant = requestDto.Applicant,
                ApprovalType = requestDto.ApprovalType,
                RequestDate = requestDto.RequestDate,

                ApprovalStatus = requestDto.ApprovalStatus,
                ApproverTel = requestDto.ApproverTel,
                AdministratorTel = requestDto.AdministratorTel,
                Approver = requestDto.Approver,
                ApprovalDate = requestDto.ApprovalDate,
                Comments = requestDto.Comments

            };
        }

        /// <summary>
        /// Sends codes, not display names: Dealer is filled from DealerCode and PreviousDealer from
        /// PreviousDealerCode. Those code properties must therefore be set on equipmentDetail, as
        /// GetEquipmentBySerialNumber does.
        /// </summary>
        public async Task<bool> CreateBindRequest(EquipmentDetail equipmentDetail)
        {
            Logger.o.Info("EquipmentDataStore.CreateBindRequest");
            return await ApiHelper.CreateBindRequest
                (new BindRequestCreateDto 
                {
                    SerialNumber = equipmentDetail.SerialNumber,
                    Dealer = equipmentDetail.DealerCode,
                    Model = equipmentDetail.Model,
                    NameNote = equipmentDetail.NameNote,
                    EquipmentType = equipmentDetail.EquipmentType,
                    OrderType = equipmentDetail.OrderType,
                    Industry = equipmentDetail.Industry,
                    PurchasingDate = equipmentDetail.PurchasingDate,
                    PreviousDealer = equipmentDetail.PreviousDealerCode,
                    SecondHand = equipmentDetail.SecondHand
                });
        }

        /// <summary>
        /// Wraps the serial number in an UnBindRequest and returns the API's bool as is.
        /// </summary>
        public async Task<bool> UnBindRequest(string serialNumber)
        {
            Logger.o.Info("EquipmentDataStore.UnBindRequest");
            return await ApiHelper.UnbindRequest
                (new UnBindRequest
                {
                    SerialNumber = serialNumber,
                });
        }

        /// <summary>
        /// The type argument (default 0) is forwarded to the API. Each item maps Value to Id and
        /// Text to NationName, and a null result gives an empty list.
        /// </summary>
        public async Task<IEnumerable<Nation>> GetNationList(int type = 0)
        {
            Logger.o.Info("EquipmentDataStore.GetNationList");
            var NationList = new List<Nation>();
            var Nations = await ApiHelper.GetNationList(type);
            if (Nations != null)
            {
                foreach (var item in Nations)
                {
                    var Nation = new Nation();
                    Nation.Id = item.Value;
                    Nation.NationName = item.Text;
                    NationList.Add(Nation);
                }
            }
            return NationList;
        }

        /// <summary>
        /// Takes the parent nation code and forwards type. GetCityList takes a provinceId and
        /// GetCountyList a cityId in the same way. Each of the three returns an empty list on a
        /// null API result.
        /// </summary>
        public async Task<IEnumerable<Province>> GetProvinceList(string nationCode, int type = 0)
        {
            Logger.o.Info("FirstLoginDataStore.GetProvinceList");
            var ProvinceList = new List<Province>();
            var Provinces = await ApiHelper.GetProvincesList(nationCode, type);
            if (Provinces != null)
            {
                foreach (var item in Provinces)
                {
                    var Provicne = new Province();
                    Provicne.Id = item.Value;
                    Provicne.ProvinceName = item.Text;
                    ProvinceList.Add(Provicne);
                }
            }
            return ProvinceList;
        }
        public async Task<IEnumerable<City>> GetCityList(string provinceId, int type = 0)
        {
            Logger.o.Info("FirstLoginDataStore.GetCityList");
            var CityList = new List<City>();
            var Citys = await ApiHelper.GetCitysList(provinceId, type);
            if (Citys != null)
            {
                foreach (var item in Citys)
                {
                    var City = new City();
                    City.Id = item.Value;
                    City.CityName = item.Text;
                    CityList.Add(City);
                }
            }
            return CityList;
        }
        public async Task<IEnumerable<County>> GetCountyList(string cityId, int type = 0)
        {
            Logger.o.Info("FirstLoginDataStore.GetCountyList");
            var CountyList = new List<County>();
            var Countys = await ApiHelper.GetCountiesList(cityId, type);
            if (Countys != null)
            {
                foreach (var item in Countys)
                {
                    var County = new County();
                    County.Id = item.Value;
                    County.CountyName = item.Text;
                    CountyList.Add(County);
                }
            }
            return CountyList;
        }

        /// <summary>
        /// Maps Value to Id and Text to IndustryName, returning an empty list when the API gives
        /// null.
        /// </summary>
        public async Task<IEnumerable<Industry>> GetIndustryList()
        {
            Logger.o.Info("EquipmentDataStore.GetIndustryList");
            var IndustryList = new List<Industry>();
            var Industrys = await ApiHelper.GetIndustryList();
            if (Industrys != null)
            {
                foreach (var item in Industrys)
                {
                    var Industry = new Industry();
                    Industry.Id = item.Value;
                    Industry.IndustryName = item.Text;
                    IndustryList.Add(Industry);
                }
            }
            return IndustryList;
        }

        /// <summary>
        /// Lists all dealers the API returns, with Value as Id and Text as DealerName. Compare
        /// GetCurrentUserDealerList, which uses only the current user's dealers.
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetDealerList()
        {
            Logger.o.Info("EquipmentDataStore.GetDealerList");
            var DealerList = new List<Dealer>();
            var Dealers = await ApiHelper.GetDealerList();
            if(Dealers != null)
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
        /// Builds the current user's dealers from ApiHelper.GetUserDealerInfoAsync. If either the
        /// response or its Dealers list is null, the result is an empty list.
        /// </summary>
        public async Task<IEnumerable<Dealer>> GetCurrentUserDealerList()
        {
            Logger.o.Info("EquipmentDataStore.GetCurrentUserDealerList");

            List<Dealer> dealerList = new List<Dealer>();

            var userdealers = await ApiHelper.GetUserDealerInfoAsync();

            if(userdealers != null && userdealers.Dealers != null) 
            {
                // Id is the DealerCode. The name is chosen once, here, by Utility.IsEN(): the
                // English name when it is true, the Chinese name otherwise. A language switch
                // takes effect only on the next call.
                dealerList = userdealers.Dealers.Select(dealer => new Dealer { 
                    Id = dealer.DealerCode,
                    DealerName = Utility.IsEN() ? dealer.DealerName_EN: dealer.DealerName_CN, 
                }).ToList();
            }

            return dealerList;
        }

        /// <summary>
        /// Maps Value to Id and Text to EquipmentModelName, returning an empty list when the API
        /// gives null.
        /// </summary>
        public async Task<IEnumerable<EquipmentModel>> GetEquipmentModelList()
        {
            Logger.o.Info("EquipmentDataStore.GetEquipmentModelList");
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

        /// <summary>
        /// Passes the filter straight to the API and returns the EquipmentDashboard object it
        /// receives. A null result is returned as null.
        /// </summary>
        public async Task<EquipmentDashboard> GetEquipmentDashboard(EquipmentOverviewFilter equipmentV2Filter)
        {
            Logger.o.Info("EquipmentDataStore.GetEquipmentDashboard");
            var eqptDto = await ApiHelper.GetEquipmentDashboard(equipmentV2Filter);
            if (eqptDto == null)
                return null;

            return eqptDto;
        }

    }
}
