/*
 * Keeps an in-memory list of service members that GetItemsAsync loads from a single API page, and
 * answers lookups from that list. A semaphore serializes filling and clearing the cache, and
 * ResetCache makes the next GetItemsAsync fetch again. Add, update and delete do nothing and
 * report success.
 */
using QuadaFen.Models;
using QuadaFen.Api;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuadaFen.Api.Dto;
using QuadaFen.Util;
using System.Linq;
using System.Threading;

namespace QuadaFen.Services
{
    public class ServiceMemberDataStore : IDataStore<ServiceMember>
    {
        /// <summary>
        /// Page size of the only request made, at offset 0, so members beyond the first 200 are not
        /// loaded.
        /// </summary>
        private const int MaxServiceMember = 200;
        private List<ServiceMember> serviceMemberItems;
        private SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1);

        public ServiceMemberDataStore()
        {
            Logger.o.Info("ServiceMemberDataStore()");
        }

        /// <summary>
        /// Takes the semaphore so the cache is not cleared while a fill is in progress.
        /// </summary>
        public async Task ResetCache()
        {
            await semaphoreSlim.WaitAsync();
            serviceMemberItems = null;
            semaphoreSlim.Release();
        }

        public async Task<bool> AddItemAsync(ServiceMember item)
        {
            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(ServiceMember item)
        {
            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            return await Task.FromResult(true);
        }

        public async Task<ServiceMember> GetItemAsync(string id)
        {
            // Reads the cache without the semaphore and returns null if GetItemsAsync has not filled it
            // yet.
            return await Task.FromResult(serviceMemberItems?.FirstOrDefault(s => s.CWSID == id));

        }

        /// <summary>
        /// Ignores its argument and returns the whole cached list, which stays null until the first
        /// GetItemsAsync.
        /// </summary>
        public async Task<IEnumerable<ServiceMember>> SearchItemsAsync(ServiceMember item)
        {
            return await Task.FromResult(serviceMemberItems);
        }

        public async Task<IEnumerable<ServiceMember>> GetItemsAsync(bool forceRefresh = false)
        {
            Logger.o.Info("ServiceMemberDataStore.GetItemsAsync");
            await semaphoreSlim.WaitAsync();
            try
            {
                // Fetches when nothing is cached or a refresh is requested. Otherwise the cached
                // list is returned as it is.
                if (serviceMemberItems == null | forceRefresh)
                {
                    List<ServiceMember> latestServiceMemberItems = new List<ServiceMember>();
                    // Sends empty Department and Level lists as the filters, and also passes
                    // forceRefresh on to ApiHelper.
                    PagedServiceMemberResult serviceMemberResult = await ApiHelper.GetServiceMembers(new PagedMemberResultRequestDto()
                    {
                        Limit = MaxServiceMember,
                        Offset = 0,
                        Department = new List<long>(),
                        Level = new List<string>()
                    }, forceRefresh);
                    // A null response still caches an empty list, so later calls return it without
                    // refetching until a refresh is forced or the cache is reset.
                    if (serviceMemberResult != null && serviceMemberResult.data != null)
                    {
                        foreach (ServiceMemberDto serviceMemberDto in serviceMemberResult.data)
                        {
                            ServiceMember serviceMember = new ServiceMember()
                            {
                                CWSID = serviceMemberDto.CWSID,
                                Name = serviceMemberDto.Name,
                                Department = serviceMemberDto.MD_ServiceDepartmentDto == null
                                ? null : serviceMemberDto.MD_ServiceDepartmentDto.DepartmentName_CN
                            };
                            latestServiceMemberItems.Add(serviceMember);
                        }
                    }
                    serviceMemberItems = latestServiceMemberItems;
                    return latestServiceMemberItems;

                }
                else
                    return serviceMemberItems;
            }
            finally
            {
                // Released in finally, so a throwing API call does not leave later callers
                // waiting.
                semaphoreSlim.Release();
            }
        }

    }
}
