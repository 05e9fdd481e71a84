/*
 * Wraps the fence API calls: listing fences, creating and updating a fence, deleting fences,
 * attaching serial numbers to a fence, and finding equipment to attach. Create and update build
 * the same FenceCreateDto from a Fence; only the update sets FenceID. Fence list queries go
 * through GetFenceListByModel, with unused filters sent as empty strings and empty lists rather
 * than null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.Api;
using QuadaFen.Api.Dto;

namespace QuadaFen.Services
{
    public class FenceDataStore
    {
        public async Task<FenceListDto> GetFenceList(string serialNumber)
        {
            Logger.o.Info("FenceDataStore.GetFenceList");

            return await ApiHelper.GetFenceList(serialNumber);
        }

        /// <summary>
        /// Requests fences with every filter blank (empty FenceId, Contains and SerialNumbers,
        /// empty lists) and returns the API DTO as is.
        /// </summary>
        public async Task<FenceListDto> CheckFenceNumber()
        {
            Logger.o.Info("FenceDataStore.CheckFenceNumber");

            return await ApiHelper.GetFenceListByModel(new FenceListRequest()
            {
                FenceId = "",
                Model = new List<string>(),
                EqptType = new List<string>(),
                SerialNumbers= "",
                Contains=""
            });
        }

        /// <summary>
        /// Sends no FenceID, so the API treats the request as a new fence. The returned string
        /// comes straight from ApiHelper.CreateNewFence.
        /// </summary>
        public async Task<string> CreateFence(Fence fence)
        {
            Logger.o.Info("FenceDataStore.CreateNewFence");
            return await ApiHelper.CreateNewFence
                (new FenceCreateDto
                {
                    FenceName = fence.FenceName,
                    FenceType  =fence.FenceType,
                    FenceStatus = fence.FenceStatus,
                    InRule = fence.InRule,
                    OutRule = fence.OutRule,
                    CreateTime = fence.CreateTime,
                    LatLon = fence.LatLon,
                    Radius = fence.Radius
                });
        }

        /// <summary>
        /// FenceID selects the fence to change. The remaining fields are sent exactly as
        /// CreateFence sends them.
        /// </summary>
        public async Task<string> UpdateFence(Fence fence)
        {
            Logger.o.Info("FenceDataStore.UpdateFence");
            return await ApiHelper.UpdateFence
                (new FenceCreateDto
                {
                    FenceID = fence.FenceID,
                    FenceName = fence.FenceName,
                    FenceType = fence.FenceType,
                    FenceStatus = fence.FenceStatus,
                    InRule = fence.InRule,
                    OutRule = fence.OutRule,
                    CreateTime = fence.CreateTime,
                    LatLon = fence.LatLon,
                    Radius = fence.Radius
                });
        }

        public async Task<bool> DeleteFence(string fenceId)
        {
            Logger.o.Info("FenceDataStore.DeleteFence");
            // fenceId must not be null. A comma list is split: "f1,f2" gives ["f1","f2"], and an
            // empty string gives one empty id [""].
            return await ApiHelper.DeleteFence(fenceId.Split(','));
        }

        /// <summary>
        /// Sends the serial-number array for the given fence as passed, and returns the API's bool.
        /// </summary>
        public async Task<bool> SetFenceSn(string fenceID, string[] serialnumbers)
        {
            Logger.o.Info("FenceDataStore.SetFenceSn: FenceID" + fenceID);
            return await ApiHelper.SetFenceSn
                (new FenceAddSnDto
                {
                    FenceID = fenceID,
                    SerialNumbers = serialnumbers
                });
        }

        /// <summary>
        /// Uses the same request as CheckFenceNumber but with FenceId set, so only that fence's
        /// data is asked for.
        /// </summary>
        public async Task<FenceListDto> LoadFenceDetail(string fenceID)
        {
            Logger.o.Info("FenceDataStore.LoadFenceDetail");
            return await ApiHelper.GetFenceListByModel(new FenceListRequest()
            {
                FenceId = fenceID,
                Contains = "",
                SerialNumbers = "",
                Model = new List<string>(),
                EqptType = new List<string>()
            });
        }

        /// <summary>
        /// Only models is split on commas; null or empty gives an empty list. serialNumbers stays
        /// one string, and eqptTypes is forwarded as given.
        /// </summary>
        public async Task<FenceEqListDto> GetEquipmentList(string contains, string serialNumbers, string models, List<string> eqptTypes)
        {
            Logger.o.Info("FenceDataStore.GetFenceList");
            List<string> modelList = new List<string>();
            if(models != null && models.Length > 0)
            {
                modelList = new List<string>(models.Split(','));
            }
            return await ApiHelper.GetFenceEqList(new FenceEqListRequest
            {
                Contains = contains,
                SerialNumbers = serialNumbers,
                Model = modelList,
                EqptType = eqptTypes
            });
        }

        /// <summary>
        /// Maps Value to Id and Text to EquipmentModelName, returning an empty list on a null API
        /// result.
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


    }
}
