/*
 * Shared view models covering a login result, collected serial and warehouse part numbers for a
 * part, notification alerts, dashboard counts, asset attributes and a work order asset list.
 * WorkOrderAssetListVM is the only one with logic, a computed total cost over its asset
 * collection; the rest are plain property holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveVo.Models {
    public class LoginResultVM {
        public bool Success { get; set; }
        public string Code { get; set; }
        public string Token { get; set; }
        public string CompanyCode { get; set; }
        /// <summary>
        /// DomainID is a string here, while other view models type DomainID as int, so it needs
        /// parsing before it can be compared with them.
        /// </summary>
        public string DomainID { get; set; }
        public string DomainName { get; set; }
        public int UserId { get; set; }
        public int SessionTimeout { get; set; }
        public string LanguageCode { get; set; }
        public string Username { get; set; }
    }

    /// <summary>
    /// Identifies one collected unit of a part by serial or warehouse part number; PartTransferVM
    /// and UpdateInventoryVM carry lists of these.
    /// </summary>
    public class CollectPartDTO {
        public int ID { get; set; }

        public string SerialNumber { get; set; }

        public string WarehousePartNumber { get; set; }

        public int PartID { get; set; }
    }

    public class NotificationAlertVM {
        public int NotificationAlertID { get; set; }
        public int UserID { get; set; }
        public string Text { get; set; }
        public string EntityType { get; set; }
        public int EntityID { get; set; }
        public int NotificationID { get; set; }
        public bool Read { get; set; }
        public string NotificationConditionID { get; set; }
        public DateTime? CreatedDate { get; set; }
    }

    public class DashboardVM {
        public string StatisticsType { get; set; }
        public int New { get; set; }
        public int Active { get; set; }
        public int Closed { get; set; }
        public int WOInProgress { get; set; }
        public string Department { get; set; }
        public int Count { get; set; }
        public string icon { get; set; }
        public int DepartmentID { get; set; }
        public string srActiveStatus { get; set; }
        public string woActiveStatus { get; set; }
    }
    
    public class AssetAttributesVM {
        public AssetAttributesVM() {

        }

        public bool IsZone { get; set; }

        public string Name { get; set; }

        public WelveVo.Models.Common.CustomFieldVM Field { get; set; }

        public int ZoneIndex { get; set; }
    }

    public class WorkOrderAssetListVM {
        public ICollection<WelveVo.Models.WorkOrder.WorkOrderAssetVM> WorkOrderAssets { get; set; }

        public double? WorkOrderAssetsTotalCost {
            // Sums the nullable Cost of each asset, skipping nulls; an empty collection sums to 0,
            // so Value does not throw. Math.Round keeps two places and rounds midpoints to even,
            // so costs of 12.341 and 7.1 give 19.44. A null WorkOrderAssets makes Sum throw
            // ArgumentNullException.
            get { return Math.Round(WorkOrderAssets.Sum(x => x.Cost).Value, 2); }
        }

        public bool IsStatusUpdated { get; set; }

        public string UpdatedStatus { get; set; }

        public bool IsWOLockOut { get; set; }
    }
}
