/*
 * Keeps one lazily created service that requests the mobile preventive maintenance list from the
 * shared ApiService as a list of PreventiveMaintenanceVM. Any exception raised by the request is
 * rethrown to the caller.
 */
using WelveVo.Models.PreventiveMaintenance;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelveVo.Services
{
    public class PreventiveMaintenanceService
    {
        #region Instance
        private static PreventiveMaintenanceService _Instance;
        /// <summary>
        /// The first read builds the instance and later reads return that same object; the null
        /// check takes no lock.
        /// </summary>
        public static PreventiveMaintenanceService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new PreventiveMaintenanceService();
                }
                return _Instance;
            }
        }
        #endregion

        #region Private Variables
        ApiService apiService;
        #endregion

        #region Constructor
        public PreventiveMaintenanceService()
        {
            // Takes the ApiService singleton once, so every request from this service goes through
            // that shared client.
            apiService = ApiService.Instance;
        }
        #endregion

        #region Api Server Methods
        public async Task LoadPreventiveMaintenance()
        {
            try
            {
                // The GET result is held only in this local, and the method returns no value to
                // its caller.
                var result = await apiService.GetAsync<List<PreventiveMaintenanceVM>>("api/mobile/PreventiveMaintenance");
               
            }
            catch (Exception ex)
            {
                throw;
            }

        }
        #endregion
    }
}
