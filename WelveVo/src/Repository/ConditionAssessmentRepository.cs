/*
 * Stores condition assessments in a local SQLite table through one shared repository instance
 * whose connection comes from QuarevikDB. View models are mapped to ConditionAssesmentDTO rows on
 * write, and reads rebuild the view model from the row's serialized ConditionAssesment field.
 * Update and delete find rows within the current domain, read from the "DomainID" preference at
 * call time.
 */
using System;
using SQLite;
using WelveVo.Data;
using WelveVo.Entities;
using System.Threading.Tasks;
using WelveVo.Helpers;
using WelveVo.Services;
using WelveVo.Mappers;
using WelveVo.Models.ConditionAssessment;
using Xamarin.Essentials;

namespace WelveVo.Repository
{
    public class ConditionAssessmentRepository
    {
        /// <summary>
        /// Created on first access to Instance and reused afterwards, so callers share one
        /// connection.
        /// </summary>
        private static ConditionAssessmentRepository _Instance;
        public static ConditionAssessmentRepository Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ConditionAssessmentRepository();
                }
                return _Instance;
            }
        }

        public QuarevikDB quarevikDB;
        public SQLiteAsyncConnection sqlDatabase;


        public ConditionAssessmentRepository()
        {
            quarevikDB = QuarevikDB.Instance;
            sqlDatabase = quarevikDB.GetConnection();
        }

        public async Task InitTables()
        {
            try
            {
                // Dropping before creating discards every stored assessment, so this wipes the
                // table rather than migrating it.
                await sqlDatabase.DropTableAsync<ConditionAssesmentDTO>();
                await sqlDatabase.CreateTableAsync<ConditionAssesmentDTO>();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task CreateAsync(ConditionAssessmentVM conditionAssesment)
        {
            var ca2DTO = ConditionAssessmentMapper.Map_ConditionAssesmentVM_ConditionAssesmentDTO(conditionAssesment);
            // A row with the same primary key as the mapped DTO is replaced instead of duplicated.
            await sqlDatabase.InsertOrReplaceAsync(ca2DTO);
        }


        public async Task UpdateAsync(ConditionAssessmentVM conditionAssesmentVM)
        {
            var caDTO = ConditionAssessmentMapper.Map_ConditionAssesmentVM_ConditionAssesmentDTO(conditionAssesmentVM);
            var existingCA = await sqlDatabase.Table<ConditionAssesmentDTO>().Where(GetDomainPredicate())
                .Where(a => a.AssesmentID == caDTO.AssesmentID).FirstOrDefaultAsync();
            // The stored row's ID is copied onto the DTO so UpdateAsync targets that row; a
            // matching row in the current domain must exist, or existingCA is null and this line
            // throws.
            caDTO.ID = existingCA.ID;
            await sqlDatabase.UpdateAsync(caDTO);
        }

        public async Task<ConditionAssessmentVM> GetAsync(int id)
        {
            var caDTO = await sqlDatabase.Table<ConditionAssesmentDTO>().Where(a => a.AssesmentID == id)
                .FirstOrDefaultAsync();
            if(caDTO != null)
            {
                // The view model comes from its serialized copy, not from the DTO's other columns;
                // no match yields null.
                return SerializationHelper.Deserialize<ConditionAssessmentVM>(caDTO.ConditionAssesment);
            }
            return null;
        }

        private System.Linq.Expressions.Expression<Func<ConditionAssesmentDTO, bool>> GetDomainPredicate()
        {
            // Read on every call, defaulting to 0 when no domain is stored, so the predicate
            // matches rows whose DomainID equals the preference at the moment it is built.
            int domainID = Preferences.Get("DomainID", 0);
            return (a => a.DomainID == domainID);
        }

        public async Task DeleteAsync(int caID)
        {
            var ca = await sqlDatabase.Table<ConditionAssesmentDTO>().Where(GetDomainPredicate()).Where(a => a.AssesmentID == caID).FirstOrDefaultAsync();
            await sqlDatabase.DeleteAsync(ca);
        }

    }
}
