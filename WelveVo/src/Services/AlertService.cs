/*
 * Wraps the server's mobile alert endpoints: marking alerts read, counting unread alerts and
 * fetching a page of them. Every call goes through the ApiService instance captured in the
 * constructor, and exceptions reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using WelveVo.Models.Common;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using WelveVo.Models;

namespace WelveVo.Services
{
    public class AlertService
    {
        private static AlertService _Instance = null;
        private ApiService apiService;

        /// <summary>
        /// Created on first access and reused afterwards, but the constructor is public, so
        /// separate instances can also exist.
        /// </summary>
        public static AlertService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new AlertService();
                }
                return _Instance;
            }
        }

        public AlertService()
        {
            apiService = ApiService.Instance;
        }

        public async Task<DataSourceRequest> ReadAlerts(bool setAllRead, int[] alertIds)
        {
            try
            {
                // The ids are sent as one comma-separated body, e.g. {3, 7, 12} becomes "3,7,12".
                // An empty array sends an empty body. A null array throws before any request is
                // made.
                string serializedString = (alertIds.Any()) ? string.Join(",", alertIds.Select(p => p.ToString()).ToArray()) : string.Empty;
                // setAllRead is appended to the path as its bool text, True or False.
                return await apiService.PostAsync<DataSourceRequest>("/api/mobile/Alerts/ReadAlerts/" + setAllRead, serializedString);
            }
            catch( Exception)
            {
                throw;
            }
        }

        public async Task<int> GetUnreadCount()
        {
            try
            {
                return await apiService.GetAsync<int>("/api/mobile/Alerts/UnreadCount");
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task<DataSourceResult> GetUserAlerts(DataSourceRequest request)
        {
            try
            {
                var responseEntity = await apiService.PostAsync<DataSourceResult>("/api/mobile/Alerts/GetUserAlerts", JsonConvert.SerializeObject(request));
                // Data is serialized back to JSON and read again as NotificationAlertVM items,
                // whatever shape it was first deserialized into. The typed list then replaces
                // Data.
                var deSerializedResult = JsonConvert.DeserializeObject<IEnumerable<NotificationAlertVM>>(JsonConvert.SerializeObject(responseEntity.Data));
                responseEntity.Data = deSerializedResult.ToList();

                return responseEntity;
            }
            catch(Exception)
            {
                throw;
            }
        }
    }
}
