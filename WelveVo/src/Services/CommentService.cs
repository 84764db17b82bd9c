/*
 * Adds, edits and deletes comments on records and loads the employees who can be mentioned in
 * them. Adding a comment and loading mentions depend on Config.IS_OFFLINE. Online, they call the
 * comments API. Offline, the comment is queued for later sending and also passed to the
 * OL_AddComment of the service for the record's object type, while mentions come from the lookup
 * service. Edit and delete only call the API. Errors are rethrown to the caller.
 */
using Microsoft.AppCenter.Crashes;
using WelveVo.Entities;
using WelveVo.Models.Common;
using WelveVo.Repository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelveVo.Services
{
    public class CommentService
    {
        ApiService apiService;
        LookupService lookupService;
        WorkOrderService workOrderService;
        ServiceRequestService serviceRequestService;
        AssetInventoryService assetService;
        QueueRepository queueRepository;
        InspectionService inspectionService;
        private static CommentService _Instance = null;

        public static CommentService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new CommentService();
                }
                return _Instance;
            }
        }
        /// <summary>
        /// Each dependency is read from its own Instance property, so constructing this service
        /// also creates any of those singletons that do not exist yet.
        /// </summary>
        public CommentService()
        {
            apiService = ApiService.Instance;
            lookupService = LookupService.Instance;
            workOrderService = WorkOrderService.Instance;
            queueRepository = QueueRepository.Instance;
            serviceRequestService = ServiceRequestService.Instance;
            assetService = AssetInventoryService.Instance;
            inspectionService = InspectionService.Instance;
        }

        public async Task<CommentsVM> AddComment(int entityId, CommentsVM comment)
        {
            try
            {
                if (Config.IS_OFFLINE)
                {
                    return await OL_AddComment(entityId, comment);
                }
                else
                {
                    string url = "/api/comments/" + entityId + "/";
                    var serializedObject = JsonConvert.SerializeObject(comment);
                    return await apiService.PostAsync<CommentsVM>(url, serializedObject);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task EditComment(int commentId, CommentsVM comment)
        {
            try
            {
                string url = "/api/comments/" + commentId + "/";
                var serializedObject = JsonConvert.SerializeObject(comment);
                // The comment is sent in a PUT, and the string response is discarded.
                await apiService.PutAsync<string>(url, serializedObject);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task DeleteComment(int entityId)
        {
            try
            {
                string url = "/api/comments/" + entityId + "/";
                // The id goes in the same /api/comments/{id}/ path used by EditComment, and the
                // Boolean response is ignored.
                await apiService.DeleteAsync<Boolean>(url);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<CommentMentionVM>> MentionEmployees()
        {
            try
            {
                List<CommentMentionVM> employees = new List<CommentMentionVM>();
                if (Config.IS_OFFLINE)
                {
                    employees = await lookupService.OL_GetMentionEmployees();
                }
                else
                {
                    string url = "/api/comments/mentions/users";
                    employees = await apiService.GetAsync<List<CommentMentionVM>>(url);
                }
                return employees;
            }
            catch (Exception)
            {
                throw;
            }
        }

        async Task<CommentsVM> OL_AddComment(int entityId, CommentsVM comment)
        {
            try
            {
                // comment.ObjectId selects the object. Its ObjectName names the queue entry's
                // object and decides which module service receives the comment below.
                var objectObj = await lookupService.GetObject(comment.ObjectId);
                CommentsVM commentResult = comment;
                // The queued URL keeps the {EntityID} placeholder. The JSON is taken before
                // CommentID is set, so the queued payload lacks it, while the returned comment
                // carries the queue result as CommentID.
                var result = await queueRepository.SaveToQueue(entityId, objectObj.ObjectName, "Post", "/api/comments/{EntityID}/", ProcessType.COMMENT_ADD, null, null, JsonConvert.SerializeObject(comment));
                commentResult.CommentID = result;

                // Only these four object names are forwarded. Any other name is still queued but
                // reaches no module service.
                switch (objectObj.ObjectName)
                {
                    case "WorkOrder":
                        await workOrderService.OL_AddComment(comment);
                        break;
                    case "ServiceRequest":
                        await serviceRequestService.OL_AddComment(comment);
                        break;
                    case "Inspection":
                        await inspectionService.OL_AddComment(comment);
                        break;
                    case "AssetInventory":
                        await assetService.OL_AddComment(comment);
                        break;
                }
                return comment;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
