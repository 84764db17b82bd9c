/*
 * Wraps the mobile API's condition-assessment endpoints so callers can fetch, create, update,
 * delete and list assessments, and link them to work orders. Most methods serialize a view model
 * with Json.NET and pass it to the shared ApiService; several switch on Config.IS_OFFLINE and use
 * a local fallback instead. In offline mode, GetNextNumber makes a local placeholder number,
 * create returns its input, fetch by ID returns null, and update merges comments from the local
 * repository. The paged listing adds the search text to the request, posts it, retypes the rows,
 * and fills the result's AppliedFilter map through BuildSelectedFilters and AddAppliedFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Repository;
using Newtonsoft.Json;

namespace WelveVo.Services
{
    /// <summary>
    /// The lazily created shared instance and any instance built through the public constructor
    /// both get the same ApiService, LookupService and repository instances.
    /// </summary>
    public class ConditionAssessmentService
    {

        #region Constructor & Initialization
        private static ConditionAssessmentService _Instance;
        public static ConditionAssessmentService Instance
        {
            get
            {
                // The instance is created on the first read of Instance, and every later read
                // returns that same object.
                if (_Instance == null)
                {
                    _Instance = new ConditionAssessmentService();
                }
                return _Instance;
            }
        }
        private ApiService apiService;
        private LookupService lookupService;
        ConditionAssessmentRepository conditionAssesmentRepository;
        public ConditionAssessmentService()
        {
            apiService = ApiService.Instance;
            lookupService = LookupService.Instance;
            conditionAssesmentRepository = ConditionAssessmentRepository.Instance;
        }
        
        /// <summary>
        /// Only forwards to the repository's table setup; the offline branch of
        /// UpdateConditionAssessment reads through this same repository.
        /// </summary>
        public async Task Init()
        {
            await conditionAssesmentRepository.InitTables();
        }

        #endregion
        public async Task<WelveVo.Models.Common.AutoNumberFormatVM> GetNextNumber()
        {
            try
            {
                AutoNumberFormatVM nextNumber = new AutoNumberFormatVM();
                // Online, the server supplies the number. Offline, a local placeholder is built
                // instead.
                if (!Config.IS_OFFLINE)
                {
                    nextNumber = await apiService.GetAsync<AutoNumberFormatVM>("/api/mobile/ConditionAssessments/nextNumber");
                }
                else
                {
                    var rand = new Random();
                    // Random.Next excludes its upper bound, so the suffix runs from 100 to 998,
                    // giving values such as "Offline-100" through "Offline-998".
                    nextNumber.NextID = string.Format("Offline-{0}", rand.Next(100, 999));
                    nextNumber.IsLocked = true;
                    nextNumber.AutoGenerate = true;
                }
                return nextNumber;
            }
            catch (Exception)
            {

                // A bare throw rethrows with the original stack trace, so callers see exactly what
                // the API call raised; the same pattern repeats below.
                throw;
            }

        }
        /// <summary>
        /// No offline check here, so this always goes to the API regardless of Config.IS_OFFLINE.
        /// </summary>
        public async Task<IList<AssessmentDetailVM>> FetchConditionDetails(int typeId)
        {
            try
            {
                return await apiService.GetAsync<List<AssessmentDetailVM>>("/api/mobile/ConditionAssessments/ConditionDetails/" + typeId);
            }
            catch (Exception)
            {

                throw;
            }

        }
        public async Task<ConditionAssessmentVM> GetAssessmentForID(int assessmentID)
        {
            try
            {
                ConditionAssessmentVM assesmentVM = null;
                // Offline there is no local lookup, so the caller gets null and must handle it.
                if (!Config.IS_OFFLINE)
                {
                    assesmentVM = await apiService.GetAsync<ConditionAssessmentVM>("/api/mobile/ConditionAssessments/" + assessmentID);
                }
                return assesmentVM;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Fetches the latest assessment for the given asset and type pair; it always calls the
        /// API.
        /// </summary>
        public async Task<ConditionAssessmentVM> GetAssesment(int assetID, int typeId)
        {
            try
            {
                return await apiService.GetAsync<ConditionAssessmentVM>("/api/mobile/ConditionAssessments/LatestCA/" + assetID + "/" + typeId);
            }
            catch (Exception)
            {

                throw;
            }

        }
        public async Task<ConditionAssessmentVM> CreateConditionAssesment(ConditionAssessmentVM conditionAssesmentVM)
        {
            try
            {
                ConditionAssessmentVM assesmentVM = new ConditionAssessmentVM();
                // Offline, OL_CreateInspection hands back the same object that was passed in, so
                // no server ID or number is assigned.
                if (Config.IS_OFFLINE)
                {
                    assesmentVM = await OL_CreateInspection(conditionAssesmentVM);
                }
                else
                {
                    string sData = JsonConvert.SerializeObject(conditionAssesmentVM);
                    assesmentVM = await apiService.PostAsync<ConditionAssessmentVM>("/api/mobile/ConditionAssessments", sData);
                }
                return assesmentVM;
            }
            catch (Exception)
            {

                throw;
            }

        }
        public async Task<ConditionAssessmentVM> UpdateConditionAssessment(ConditionAssessmentVM conditionAssesmentVM)
        {
            try
            {
                // Offline, the model is not saved here; only its Comments may be replaced before
                // it is returned.
                if (Config.IS_OFFLINE)
                {
                    var assmt = await conditionAssesmentRepository.GetAsync(conditionAssesmentVM.AssesmentID);
                    // The stored comments win only when they are strictly longer. For example,
                    // stored text of length 20 against incoming null counts as 20 > 0, so the
                    // stored text is kept; for equal lengths the incoming text stays.
                    if (assmt != null && assmt.Comments!=null && assmt.Comments.Length>(conditionAssesmentVM.Comments?.Length ?? 0))
                    {
                        conditionAssesmentVM.Comments = assmt.Comments;
                    }
                    
                }
                else
                {
                    string sData = JsonConvert.SerializeObject(conditionAssesmentVM);
                    // Online, the returned object is the server's response, not the caller's
                    // instance.
                    conditionAssesmentVM = await apiService.PutAsync<ConditionAssessmentVM>("/api/mobile/ConditionAssessments", sData);
                }
                return conditionAssesmentVM;
            }
            catch (Exception)
            {

                throw;
            }

        }

        public async Task<bool> CanDeleteConditionAssesment(int caID)
        {
            return await apiService.GetAsync<bool>("/api/mobile/ConditionAssessments/CanDelete/" + caID);
        }

        public async Task<bool> DeleteConditionAssesment(int caID)
        {
            try
            {
                return await apiService.DeleteAsync<bool>("/api/mobile/ConditionAssessments/" + caID);
            }
            catch (Exception)
            {

                throw;
            }

        }


        /// <summary>
        /// Always posts to the API, even when offline, then links the new assessment to one work
        /// order only if the response has no ErrorMessage. It expects a non-null response, because
        /// updatedCA is read without a null check.
        /// </summary>
        public async Task<ConditionAssessmentVM> CreateConditionAssesmentWithTest(ConditionAssessmentVM conditionAssesmentVM, int WOID)
        {
            try
            {
                string sData = JsonConvert.SerializeObject(conditionAssesmentVM);
                var updatedCA = await apiService.PostAsync<ConditionAssessmentVM>("/api/mobile/ConditionAssessments", sData);
                if (string.IsNullOrEmpty(updatedCA.ErrorMessage))
                {
                    List<int> woIds = new List<int>();
                    woIds.Add(WOID);
                    WorkOrderTestVM woTest = new WorkOrderTestVM()
                    {
                        AssetID = updatedCA.AssetID,
                        ModuleName = "ConditionAssessment",
                        TestId = updatedCA.AssesmentID,
                        WOIds = woIds
                    };
                    // The link result is not checked; updatedCA is returned whether or not linking
                    // posts anything, and AddWOToConditionAssessment skips the post when offline.
                    await AddWOToConditionAssessment(woTest);
                }
                return updatedCA;
            }
            catch (Exception)
            {

                throw;
            }

        }
        public async Task<bool> AddWOToConditionAssessment(WorkOrderTestVM woTest)
        {
            try
            {
                ConditionAssessmentVM assesmentVM = new ConditionAssessmentVM();

                if (!Config.IS_OFFLINE)
                {
                    string sData = JsonConvert.SerializeObject(woTest);
                    await apiService.PostAsync<ConditionAssessmentVM>("/api/mobile/ConditionAssessments/Test", sData);
                }
                // Returns true offline without sending anything, and also returns true online once
                // the post completes without throwing.
                return true;
            }
            catch (Exception)
            {

                throw;
            }

        }
        public async Task<bool> DetachConditionAssessmentWO(WorkOrderTestVM woTest)
        {
            try
            {
                string sData = JsonConvert.SerializeObject(woTest);
                // The response is not inspected, so true only means the post did not throw.
                var updatedCA = await apiService.PostAsync<ConditionAssessmentVM>("/api/mobile/ConditionAssessments/WOTestDelete", sData);
                return true;
            }
            catch (Exception)
            {

                throw;
            }

        }
        public async Task<DataSourceResult> FetchPagedConditionAssessments(DataSourceRequest request, string sortBy, string sortDir, string searchFilter = "",bool isUserIdRequired=false)
        {
            try
            {

                // The search text becomes an extra "and" filter on AssesmentNumber tagged with
                // FilterType "Search". This appends to the caller's request, so reusing one
                // request object adds another copy on each call.
                if (!string.IsNullOrEmpty(searchFilter))
                {
                    request.CustomFilters.Add(new EntityFilter
                    {
                        IsSearchFilter = true,
                        Logic = "and",
                        CustomFilters = new List<EntityFilterItem>()
                            {
                                new EntityFilterItem
                                {
                                    Property = new string[]{"AssesmentNumber" },
                                    Operator = OperatorComparer.Contains,
                                    Value = searchFilter,
                                    FilterType = "Search",
                                    FilterName = searchFilter
                                }
                            }
                    });
                }

                string sData = JsonConvert.SerializeObject(request);
                // This rewrites every occurrence of the text "DepartmentID" in the whole JSON
                // string, filter values included, not just property names.
                sData = sData.Replace("DepartmentID", "DepartmentId");
                var pagedResult = await apiService.PostAsync<DataSourceResult>("/api/mobile/ConditionAssessments/Phone/PagedList?sortBy=" + sortBy + "&sortDirection=" + sortDir +"&isUserIdRequired="+isUserIdRequired, sData);
                // The round trip through JSON turns the untyped Data payload into typed CAListVM
                // rows.
                var financialDatas = JsonConvert.DeserializeObject<IEnumerable<CAListVM>>(JsonConvert.SerializeObject(pagedResult.Data));
                // An empty searchFilter is passed because the search term is already inside
                // request.CustomFilters and is recorded from there under its "Search" type.
                BuildSelectedFilters(request, string.Empty, pagedResult);
                pagedResult.Data = financialDatas.ToList();

                return pagedResult;
            }
            catch (Exception)
            {

                throw;
            }

        }
        /// <summary>
        /// Flattens every group's items and records each item in result.AppliedFilter. As a side
        /// effect, it fills in FilterName and FilterType on request items that lack them.
        /// </summary>
        public DataSourceResult BuildSelectedFilters(DataSourceRequest request, string searchFilter, DataSourceResult result)
        {

            var appliedFilters = request.CustomFilters.SelectMany(s => s.CustomFilters);

            foreach (var filter in appliedFilters)
            {
                // Items that already carry a name and type are grouped under their type. For
                // example, the search item above goes under key "Search" with the search text as
                // both ID and label.
                if (!string.IsNullOrWhiteSpace(filter.FilterName) && !string.IsNullOrWhiteSpace(filter.FilterType))
                {
                    AddAppliedFilter(filter.FilterType, filter.Value, filter.FilterName, result);
                }
                else
                {
                    // Otherwise the first Property becomes the key and the raw Value serves as
                    // both ID and label, so such items need at least one Property or First throws.
                    AddAppliedFilter(filter.Property.First(), filter.Value, filter.Value, result);
                    filter.FilterName = filter.Value;
                    filter.FilterType = filter.Property.First();
                }
            }

            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                AddAppliedFilter("Search", searchFilter, searchFilter, result);
            }

            return result;
        }
        /// <summary>
        /// AppliedFilter is a two-level map: filter key, then ID, then display label.
        /// </summary>
        public void AddAppliedFilter(string key, string id, string value, DataSourceResult result)
        {
            if (result.AppliedFilter.ContainsKey(key))
            {
                var appliedFilters = result.AppliedFilter[key];
                // A repeated ID under the same key is ignored, and the first label stays. For
                // example, adding ("Status", "3", "Open") and then ("Status", "3", "Closed") keeps
                // "Open".
                if (!appliedFilters.Keys.Contains(id))
                {
                    appliedFilters.Add(id, value);
                }
            }
            else
            {
                var newFilter = new Dictionary<string, string>();
                newFilter.Add(id, value);
                result.AppliedFilter.Add(key, newFilter);
            }
        }

        /// <summary>
        /// Returns the argument unchanged; nothing is stored, and no ID or number is assigned.
        /// </summary>
        public async Task<ConditionAssessmentVM> OL_CreateInspection(ConditionAssessmentVM conditionAssesmentVM)
        {
            try
            {
                return conditionAssesmentVM;

            }
            catch (Exception)
            {

                throw;
            }
        }
        /// <summary>
        /// Also returns its argument unchanged, and it is not called anywhere in this class.
        /// </summary>
        private async Task<ConditionAssessmentVM> OL_SetAssessmentDetails(ConditionAssessmentVM conditionAssesmentVM)
        {
            try
            {
                return conditionAssesmentVM;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Posts the asset-based request and copies the returned IList into a List; a null response
        /// would throw at ToList.
        /// </summary>
        public async Task<List<CAInsInfoVM>> CreateFromAsset(CAInsFromAssetVM model)
        {
            try
            {
                string sData = JsonConvert.SerializeObject(model);
                return (await apiService.PostAsync<IList<CAInsInfoVM>>("/api/mobile/ConditionAssessments/createFromAsset", sData)).ToList();

            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
