/*
 * Implements IDataStore for service departments, but only GetServiceDepartmentsAsync reads real
 * data: it calls ApiHelper and maps each department DTO to a ServiceDepartment. Add, update and
 * delete report success without storing anything. GetItemAsync and SearchItemsAsync throw
 * NotSupportedException, and GetItemsAsync returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuadaFen.Api;
using QuadaFen.Api.Dto;
using QuadaFen.Util;
using QuadaFen.Models;

namespace QuadaFen.Services
{
    public class ServiceDepartmentDataStore : IDataStore<ServiceDepartment>
    {
        public ServiceDepartmentDataStore()
        {
            Logger.o.Info("ServiceDepartmentDataStore()");
        }

        /// <summary>
        /// Returns true without changing any data, as do UpdateItemAsync and DeleteItemAsync.
        /// </summary>
        public async Task<bool> AddItemAsync(ServiceDepartment item)
        {
            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(ServiceDepartment item)
        {
            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            return await Task.FromResult(true);
        }

        public Task<ServiceDepartment> GetItemAsync(string id)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<ServiceDepartment>> SearchItemsAsync(ServiceDepartment item)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<ServiceDepartment>> GetServiceDepartmentsAsync()
        {
            Logger.o.Info("GetServiceDepartmentsAsync.GetServiceDepartmentsAsync");
            List<ServiceDepartment> serviceDepartmentItems = new List<ServiceDepartment>();
            // A null response leaves the list empty, so callers get an empty sequence rather than
            // null.
            List<ServiceDepartmentDto> serviceDepartments = await ApiHelper.GetCurrentServiceDepartments();
            if (serviceDepartments != null)
            {
                foreach (ServiceDepartmentDto serviceDepartmentDto in serviceDepartments)
                {
                    ServiceDepartment serviceDepartment = new ServiceDepartment();
                    serviceDepartment.Id = serviceDepartmentDto.Id;
                    serviceDepartment.DepartmentCode = serviceDepartmentDto.DepartmentCode;
                    // Only the DTO's DepartmentName_CN becomes the department name.
                    serviceDepartment.DepartmentName = serviceDepartmentDto.DepartmentName_CN;
                    serviceDepartmentItems.Add(serviceDepartment);
                }
            }
            return serviceDepartmentItems;
        }

        /// <summary>
        /// Ignores forceRefresh and always yields a new empty list; real departments come from
        /// GetServiceDepartmentsAsync.
        /// </summary>
        public async Task<IEnumerable<ServiceDepartment>> GetItemsAsync(bool forceRefresh = false)
        {
            Logger.o.Info("GetServiceDepartmentsAsync.GetItemsAsync");
            return await Task.FromResult(new List<ServiceDepartment>());


        }
    }
}
