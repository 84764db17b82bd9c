/*
 * Keeps one lazily created shared repository that takes a SQLite async connection from
 * QuarevikDB.Instance and uses it to reset and fill local lookup tables. InitTables drops and
 * recreates the bulk of the lookup tables. InitRecentViewsTable and InitDomainTable do the same
 * for one table each, so those tables can be cleared on their own. SaveDomains maps domain view
 * models to DTOs and bulk-inserts them through the same connection. Every Init method wipes the
 * existing rows, so running InitDomainTable after SaveDomains discards the saved domains.
 */
using WelveVo.Models.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelveVo.Entities;
using WelveVo.Mappers;
using WelveVo.Data;
using SQLite;

namespace WelveVo.Repository
{
    public partial class LookupRepository
    {
        /// <summary>
        /// Backing field for Instance. It stays null until Instance is first read.
        /// </summary>
        static LookupRepository _Instance;

        /// <summary>
        /// Connection that every drop, create and insert in this class goes through. It is set
        /// once, in the constructor.
        /// </summary>
        public SQLiteAsyncConnection sqlDatabase;
        /// <summary>
        /// Holds the QuarevikDB singleton that the constructor asks for the connection.
        /// </summary>
        public QuarevikDB quarevikDB;

        /// <summary>
        /// Builds the repository on the first read and returns that same object on every later
        /// read. The constructor is public, so other instances can still be created with new.
        /// </summary>
        public static LookupRepository Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new LookupRepository();

                }
                return _Instance;
            }
        }

        /// <summary>
        /// Fetches the connection once here, so every instance keeps the connection it received at
        /// construction.
        /// </summary>
        public LookupRepository()
        {
            quarevikDB = QuarevikDB.Instance;
            sqlDatabase = quarevikDB.GetConnection();
        }

        /// <summary>
        /// Drops each lookup table and creates it again, which deletes all of its rows and rebuilds
        /// its schema from the current DTO type. The awaits run one after another. If any step
        /// throws, the tables already handled stay recreated and empty, and the later tables are
        /// left as they were. RecentViewDTO and DomainDTO are not touched here.
        /// </summary>
        public async Task InitTables()
        {
            try
            {
                await sqlDatabase.DropTableAsync<CauseDTO>();
                await sqlDatabase.CreateTableAsync<CauseDTO>();
                await sqlDatabase.DropTableAsync<CrewDTO>();
                await sqlDatabase.CreateTableAsync<CrewDTO>();
                await sqlDatabase.DropTableAsync<DepartmentDTO>();
                await sqlDatabase.CreateTableAsync<DepartmentDTO>();
                await sqlDatabase.DropTableAsync<EmployeeDTO>();
                await sqlDatabase.CreateTableAsync<EmployeeDTO>();
                await sqlDatabase.DropTableAsync<EquipmentDTO>();
                await sqlDatabase.CreateTableAsync<EquipmentDTO>();
                await sqlDatabase.DropTableAsync<TaskDTO>();
                await sqlDatabase.CreateTableAsync<TaskDTO>();
                await sqlDatabase.DropTableAsync<VendorDTO>();
                await sqlDatabase.CreateTableAsync<VendorDTO>();
                await sqlDatabase.DropTableAsync<ClassDTO>();
                await sqlDatabase.CreateTableAsync<ClassDTO>();
                await sqlDatabase.DropTableAsync<CategoryDTO>();
                await sqlDatabase.CreateTableAsync<CategoryDTO>();
                await sqlDatabase.DropTableAsync<ResolutionDTO>();
                await sqlDatabase.CreateTableAsync<ResolutionDTO>();
                await sqlDatabase.DropTableAsync<MeterTypeDTO>();
                await sqlDatabase.CreateTableAsync<MeterTypeDTO>();
                await sqlDatabase.DropTableAsync<PIClassDTO>();
                await sqlDatabase.CreateTableAsync<PIClassDTO>();
                await sqlDatabase.DropTableAsync<ProjectDTO>();
                await sqlDatabase.CreateTableAsync<ProjectDTO>();
                await sqlDatabase.DropTableAsync<InspectionTypeDTO>();
                await sqlDatabase.CreateTableAsync<InspectionTypeDTO>();
                await sqlDatabase.DropTableAsync<AssesmentTypeDTO>();
                await sqlDatabase.CreateTableAsync<AssesmentTypeDTO>();
                await sqlDatabase.DropTableAsync<ServiceRequestTypeDTO>();
                await sqlDatabase.CreateTableAsync<ServiceRequestTypeDTO>();
                await sqlDatabase.DropTableAsync<WarehouseDTO>();
                await sqlDatabase.CreateTableAsync<WarehouseDTO>();
                await sqlDatabase.DropTableAsync<OptionDTO>();
                await sqlDatabase.CreateTableAsync<OptionDTO>();
                await sqlDatabase.DropTableAsync<WorkOrderTypeDTO>();
                await sqlDatabase.CreateTableAsync<WorkOrderTypeDTO>();
                await sqlDatabase.DropTableAsync<PILocationDTO>();
                await sqlDatabase.CreateTableAsync<PILocationDTO>();
                await sqlDatabase.DropTableAsync<EntityCaptionDTO>();
                await sqlDatabase.CreateTableAsync<EntityCaptionDTO>();
                await sqlDatabase.DropTableAsync<FilterOptionDTO>();
                await sqlDatabase.CreateTableAsync<FilterOptionDTO>();
                await sqlDatabase.DropTableAsync<ClassAttributeDTO>();
                await sqlDatabase.CreateTableAsync<ClassAttributeDTO>();
                await sqlDatabase.DropTableAsync<PayTypeMasterDTO>();
                await sqlDatabase.CreateTableAsync<PayTypeMasterDTO>();
                await sqlDatabase.DropTableAsync<ObjectDTO>();
                await sqlDatabase.CreateTableAsync<ObjectDTO>();
                await sqlDatabase.DropTableAsync<UOMConvertDTO>();
                await sqlDatabase.CreateTableAsync<UOMConvertDTO>();
                await sqlDatabase.DropTableAsync<ShapeFileDTO>();
                await sqlDatabase.CreateTableAsync<ShapeFileDTO>();
                await sqlDatabase.DropTableAsync<CompanyOptionDTO>();
                await sqlDatabase.CreateTableAsync<CompanyOptionDTO>();
                await sqlDatabase.DropTableAsync<ViewCaptionDTO>();
                await sqlDatabase.CreateTableAsync<ViewCaptionDTO>();
                await sqlDatabase.DropTableAsync<SystemMessageDTO>();
                await sqlDatabase.CreateTableAsync<SystemMessageDTO>();
                await sqlDatabase.DropTableAsync<MasterAddressDTO>();
                await sqlDatabase.CreateTableAsync<MasterAddressDTO>();
                await sqlDatabase.DropTableAsync<CraftDTO>();
                await sqlDatabase.CreateTableAsync<CraftDTO>();
                await sqlDatabase.DropTableAsync<TaskTypeDTO>();
                await sqlDatabase.CreateTableAsync<TaskTypeDTO>();
                await sqlDatabase.DropTableAsync<CustomFieldDTO>();
                await sqlDatabase.CreateTableAsync<CustomFieldDTO>();
                await sqlDatabase.DropTableAsync<CustomFieldOptionDTO>();
                await sqlDatabase.CreateTableAsync<CustomFieldOptionDTO>();
                await sqlDatabase.DropTableAsync<WorkOrderTripDTO>();
                await sqlDatabase.CreateTableAsync<WorkOrderTripDTO>();
                await sqlDatabase.DropTableAsync<ResourceRoleDTO>();
                await sqlDatabase.CreateTableAsync<ResourceRoleDTO>();
                await sqlDatabase.DropTableAsync<LoggedInEmployeeDTO>();
                await sqlDatabase.CreateTableAsync<LoggedInEmployeeDTO>();
                await sqlDatabase.DropTableAsync<LayersDTO>();
                await sqlDatabase.CreateTableAsync<LayersDTO>();
                await sqlDatabase.DropTableAsync<MapOptionDTO>();
                await sqlDatabase.CreateTableAsync<MapOptionDTO>();
                await sqlDatabase.DropTableAsync<SRPriorityDTO>();
                await sqlDatabase.CreateTableAsync<SRPriorityDTO>();
                await sqlDatabase.DropTableAsync<WOPriorityDTO>();
                await sqlDatabase.CreateTableAsync<WOPriorityDTO>();
                await sqlDatabase.DropTableAsync<NonStockPartDTO>();
                await sqlDatabase.CreateTableAsync<NonStockPartDTO>();
            }
            catch (Exception)
            {
                // The bare rethrow keeps the original stack trace, so callers see the failing drop
                // or create. Nothing is handled or logged.
                throw;
            }
        }

        /// <summary>
        /// Clears recent views separately from InitTables, so those rows survive a lookup reset
        /// until this method is called.
        /// </summary>
        public async Task InitRecentViewsTable()
        {
            try
            {
                await sqlDatabase.DropTableAsync<RecentViewDTO>();
                await sqlDatabase.CreateTableAsync<RecentViewDTO>();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Domains are reset only here, so InitTables leaves domain rows in place.
        /// </summary>
        public async Task InitDomainTable()
        {
            try
            {
                await sqlDatabase.DropTableAsync<DomainDTO>();
                await sqlDatabase.CreateTableAsync<DomainDTO>();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The Select produces an IEnumerable&lt;DomainDTO&gt;, so this call binds to the DTO
        /// overload below rather than back to itself. The mapping is lazy and runs while
        /// InsertAllAsync enumerates the sequence, so a mapper exception surfaces during the
        /// insert. Because the call is awaited, that exception is rethrown from this method. A null
        /// list throws from Select before anything is inserted. For example, three view models give
        /// three mapped DTOs and three inserted rows.
        /// </summary>
        public async Task SaveDomains(IList<DomainVM> lookups)
        {
            try
            {
                await SaveDomains(lookups.Select(p => LookupMappers.Map_DomainVM_DomainDTO(p)));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts each DTO in the sequence. An empty sequence inserts no rows. The table must
        /// already exist, which InitDomainTable guarantees.
        /// </summary>
        public async Task SaveDomains(IEnumerable<DomainDTO> domains)
        {
            await sqlDatabase.InsertAllAsync(domains);
        }
    }
}
