/*
 * Loads the province, city and county lookup lists, always passing type 0 to ApiHelper. Each
 * Value/Text pair becomes a model with Id and a name, and a null API result gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.Api;


namespace QuadaFen.Services
{
    public class IDAuthenticationDataStore
	{
		/// <summary>
		/// Takes the nation identifier and returns its provinces, with Text as ProvinceName.
		/// </summary>
		public async Task<IEnumerable<Province>> GetProvinceList(string nationID)
		{
			Logger.o.Info("EquipmentDataStore.GetProvinceList");
			var ProvinceList = new List<Province>();
			var Provinces = await ApiHelper.GetProvincesList(nationID, 0);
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

        /// <summary>
        /// Takes a province identifier and returns its cities, with Text as CityName.
        /// </summary>
        public async Task<IEnumerable<City>> GetCityList(string provinceID)
        {
            Logger.o.Info("EquipmentDataStore.GetCityList");
            var GetCityList = new List<City>();
            var Citys = await ApiHelper.GetCitysList(provinceID, 0);
            if (Citys != null)
            {
                foreach (var item in Citys)
                {
                    var City = new City();
                    City.Id = item.Value;
                    City.CityName = item.Text;
                    GetCityList.Add(City);
                }
            }
            return GetCityList;
        }

        /// <summary>
        /// Takes a city identifier and returns Counties models with CountiesName, rather than the
        /// County type the equipment store uses.
        /// </summary>
        public async Task<IEnumerable<Counties>> GetCountiesList(string cityID)
        {
            Logger.o.Info("EquipmentDataStore.GetCountiesList");
            var CountiesList = new List<Counties>();
            var Countioeses = await ApiHelper.GetCountiesList(cityID, 0);
            if (Countioeses != null)
            {
                foreach (var item in Countioeses)
                {
                    var Counties = new Counties();
                    Counties.Id = item.Value;
                    Counties.CountiesName = item.Text;
                    CountiesList.Add(Counties);
                }
            }
            return CountiesList;
        }
    }
}
