/*
 * Retrieves, uploads and removes attachments, module images and document-library items for the
 * mobile app. Methods that check Config.IS_OFFLINE choose between the server API and a local
 * queue. Offline uploads become QueueRepository entries that hold the serialized attachment and,
 * for images, the raw bytes. Offline reads rebuild attachments from those entries and use the
 * entry's TempID as DocID. Both public attachment-list methods go through FetchAttachments, which
 * returns a list instead of failing. The remaining methods call the API directly and handle errors
 * differently: some rethrow, some return null or false.
 */
using Microsoft.AppCenter.Crashes;
using WelveVo.Entities;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Repository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelveVo.Services
{
    public class AttachmentService
    {
        ApiService apiService;
        QueueRepository queueRepository;
        LookupRepository lookupRepository;
        private static AttachmentService _Instance = null;

        /// <summary>
        /// Created on first access and reused afterwards, but the public constructor still allows
        /// other instances.
        /// </summary>
        public static AttachmentService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new AttachmentService();
                }
                return _Instance;
            }
        }

        public AttachmentService()
        {
            apiService = ApiService.Instance;
            queueRepository = QueueRepository.Instance;
            lookupRepository = LookupRepository.Instance;
        }

        /// <summary>
        /// Takes the same path as GetAttachmentsForModule. Both delegate to FetchAttachments, which
        /// catches its own exceptions.
        /// </summary>
        public async Task<IList<AttachmentVM>> GetAndroidAttachmentsForModule(int entityId, string moduleName)
        {
            try
            {
                return await FetchAttachments(entityId, moduleName);
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offline, the bytes come from the queued upload whose TempID matches DocID. Online, they
        /// come from the mobile download endpoint. A null server response is passed back as null,
        /// unlike in GetAttachmentBytes.
        /// </summary>
        public async Task<byte[]> GetMobileAttachmentByteArray(AttachmentVM attachment)
        {
            try
            {
                var result = new byte[0];
                if (Config.IS_OFFLINE)
                {
                    result = await OL_GetMobileAttachmentByteArray(attachment);
                }
                else
                {
                    string url = "/Documents/DownloadMobileAttachment?DocId=" + attachment.DocID;
                    result = await apiService.GetByteAsync<byte[]>(url);
                }
                return result;
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list rather than null when the server answers with nothing. Any
        /// exception also returns the initial empty list, because the offline reader catches its
        /// own errors and the online call throws before it assigns.
        /// </summary>
        async Task<IList<AttachmentVM>> FetchAttachments(int entityId, string moduleName)
        {
            IList<AttachmentVM> attachments = new List<AttachmentVM>();
            try
            {
                if (Config.IS_OFFLINE)
                {
                    attachments = await OL_FetchAttachments(entityId, moduleName);
                }
                else
                {
                    string url = "/Documents/FetchAttachmentsForModule?entityId=" + entityId + "&moduleName=" + moduleName;
                    attachments = await apiService.GetAsync<IList<AttachmentVM>>(url);
                    if (attachments == null)
                    {
                        return new List<AttachmentVM>();
                    }
                }
                return attachments;
            }
            catch (Exception ex)
            {
                return attachments;
            }
        }

        public async Task<IList<AttachmentVM>> GetAttachmentsForModule(int entityId, string moduleName)
        {
            try
            {
                return await FetchAttachments(entityId, moduleName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same download endpoint as GetFullAttachmentByteArray, but turns a null response
        /// into an empty array. Callers therefore get a non-null array whenever no exception is
        /// thrown.
        /// </summary>
        public async Task<byte[]> GetAttachmentBytes(int docID)
        {
            try
            {
                var attachment = new byte[0];
                string url = "/Documents/Download?DocId=" + docID;
                var result = await apiService.GetByteAsync<byte[]>(url);

                if (result != null)
                {
                    attachment = result;
                }
                return attachment;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<byte[]> GetFullAttachmentByteArray(AttachmentVM attachment)
        {
            try
            {
                string url = "/Documents/Download?DocId=" + attachment.DocID;
                return await apiService.GetByteAsync<byte[]>(url);
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task<AttachmentVM> UploadAttachmentImage(byte[] image, int entityId, int objectId, string name)
        {
            try
            {
                // Offline, the image is queued instead of sent. An exception from either branch is
                // swallowed and null is returned.
                if (Config.IS_OFFLINE)
                {
                    return await OL_UploadAttachmentImage(image, entityId, objectId, name);
                }
                else
                {
                    string url = "/api/mobile/Attachments/uploadAttachmentImage/" + entityId + "/" + objectId;
                    return await apiService.UploadByteAsync<AttachmentVM>(image, url, name);
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<AttachmentVM> UploadAttachmentUrl(AttachmentVM attachment)
        {
            try
            {
                // Starts as the input. Offline it is replaced by the queued copy, online by the
                // server's response.
                AttachmentVM result = attachment;
                if (Config.IS_OFFLINE)
                {
                    result = await OL_UploadAttachmentUrl(attachment);
                }
                else
                {
                    string url = "/api/mobile/Attachments/uploadAttachmentUrl/";
                    var serializedString = JsonConvert.SerializeObject(attachment);
                    result = await apiService.PostAsync<AttachmentVM>(url, serializedString);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure yields null, so callers must check before using the result.
                return null;
            }
        }

        /// <summary>
        /// Any exception yields false, so a failed request and a refused delete look the same to
        /// the caller.
        /// </summary>
        public async Task<bool> DeleteImage(int docId)
        {
            try
            {
                return await apiService.DeleteByteAsync("/api/attachments/delete/" + docId);
            }
            catch(Exception)
            {
                return false;
            }
        }

        public async Task<bool> UploadModuleImage(byte[] image, int objectId, int entityId, string name)
        {
            try
            {
                string url = "/api/mobile/Images/update/" + objectId + "/" + entityId;
                // The endpoint answers with an integer, and only a value above zero counts as
                // success, e.g. 5 gives true while 0 or -1 give false.
                return await apiService.UploadByteAsync<int>(image, url, name) > 0;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<bool> DeleteModuleImage(int entityId, int imageId)
        {
            try
            {
                return await apiService.DeleteByteAsync("/api/mobile/Images/delete/" + entityId + "/" + imageId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<TreeVM> FetchDocumentLibraryTree()
        {
            try
            {

                //fetch all the classifications to show in the treeview
                List<TreeVM> parentNodes = new List<TreeVM>();
                // The tree's first level comes from the DocLibraryTree lookup for the current
                // domain. That lookup is requested by posting a JSON array that names it.
                var classifications = await apiService.PostAsync<MasterLookupVM>("/api/mobile/LookUps/Phone/Masterlookups/" + Config.DomainID, "[\"DocLibraryTree\"]");
                foreach (var item in classifications.DocLibraryTree)
                {
                    TreeVM treenode = new TreeVM();
                    treenode.id = item.ID;
                    treenode.text = item.OptionValue;
                    treenode.NodeType = item.OptionID;
                    treenode.IsMultiselect = false;
                    parentNodes.Add(treenode);
                }

                List<TreeVM> items = new List<TreeVM>();
                // Classification nodes are sorted by id before the Unassigned node is added.
                // Unassigned therefore always stays last even though its id is 0.
                items = parentNodes.OrderBy(r => r.id).ToList();

                // This synthetic node is marked both multiselect and selected. The classification
                // nodes above are explicitly set to single-select.
                items.Add(new TreeVM()
                {
                    id = 0,
                    text = "Unassigned",
                    Name = "Unassigned",
                    NodeType = "Unassigned",
                    IsMultiselect = true,
                    IsSelected = true
                });

                // The root wraps the list as its Items and also uses id 0, the same id as the
                // Unassigned child.
                return new TreeVM()
                {
                    id = 0,
                    text = "DocumentLibrary",
                    Items = items,
                    NodeType = "DocumentLibrary"
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<DataSourceResultVM<AttachmentVM>> FetchDocuments(DataSourceRequest datasourceRequest, string objectName)
        {
            try
            {
                var serializedString = JsonConvert.SerializeObject(datasourceRequest);
                // The query gets desc only for an explicit Descending sort. No sort, or any other
                // direction, sends asc. A null Sort leaves sortBy empty, while the full request is
                // still posted as the body.
                var filterData = datasourceRequest.Sort != null && datasourceRequest.Sort.SortDirection == ListSortDirection.Descending ? "desc" : "asc";
                return await apiService.PostAsync<DataSourceResultVM<AttachmentVM>>("/api/mobile/DocumentLibrary/PagedDocuments?sortBy=" + datasourceRequest.Sort?.Member + "&sortDirection=" + filterData + "&objectName=" + objectName, serializedString);
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task<bool> AttachDocument(List<int> docIDs, int moduleID, int entityID)
        {
            try
            {
                var serializedString = JsonConvert.SerializeObject(docIDs);
                // The document ids are sent as a JSON array in a PUT, with the module and entity
                // ids in the path.
                return await apiService.PutAsync<bool>("/api/mobile/DocumentLibrary/AttachDocument/" + moduleID + "/" + entityID, serializedString);
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task<AttachmentVM> UploadDocument(byte[] image, string name)
        {
            try
            {
                var url = "/api/mobile/DocumentLibrary/UploadDocument";
                return await apiService.UploadByteAsync<AttachmentVM>(image, url, name);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Queues the upload only when objectId resolves through the lookup repository. If it does
        /// not, a blank attachment is returned and nothing is queued.
        /// </summary>
        public async Task<AttachmentVM> OL_UploadAttachmentImage(byte[] image, int entityId, int objectId, string name)
        {
            try
            {
                AttachmentVM attachment = new AttachmentVM();
                var objectObj = await lookupRepository.GetObject(objectId);
                if (objectObj != null)
                {
                    attachment.FileName = name;
                    attachment.ObjectId = objectId;
                    attachment.EntityId = entityId;
                    attachment.IsImage = true;
                    attachment.IsLink = false;

                    // Both variables refer to the same object, so setting DocID here also updates
                    // the attachment returned below.
                    AttachmentVM attachmentResult = attachment;
                    // The queued URL keeps the {EntityID} placeholder while the object id is
                    // filled in. The JSON is taken before DocID is set, so the queued payload
                    // carries no DocID.
                    int result = await queueRepository.SaveToQueue(entityId, objectObj.ObjectName, "Post", "/api/mobile/Attachments/uploadAttachmentImage/{EntityID}/" + objectId, ProcessType.ATTACHMENT_IMG_ADD, null, image, JsonConvert.SerializeObject(attachment));
                    attachmentResult.DocID = result;
                }
                return attachment;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<AttachmentVM> OL_UploadAttachmentUrl(AttachmentVM attachment)
        {
            try
            {
                // ObjectId must have a value and must resolve to an object. Otherwise the
                // exception lands in the catch, and the attachment comes back unqueued.
                var objectObj = await lookupRepository.GetObject(attachment.ObjectId.Value);
                AttachmentVM attachmentResult = attachment;
                int result = await queueRepository.SaveToQueue(attachment.EntityId, objectObj.ObjectName, "Post", "/api/mobile/Attachments/uploadAttachmentUrl/", ProcessType.ATTACHMENT_URL_ADD, null, null, JsonConvert.SerializeObject(attachment));
                attachmentResult.DocID = result;

                return attachment;
            }
            catch (Exception ex)
            {
                return attachment;
            }
        }

        public async Task<IList<AttachmentVM>> OL_FetchAttachments(int entityId, string moduleName)
        {
            IList<AttachmentVM> attachments = new List<AttachmentVM>();
            try
            {
                EntityType entity;
                // moduleName must match an EntityType member name, since this Enum.Parse overload
                // is case-sensitive. Any other value throws, and the empty list is returned.
                entity = (EntityType)Enum.Parse(typeof(EntityType), moduleName);
                // Selects queued image adds that carry content, plus every queued URL add, limited
                // to this entity id and type. Because && binds tighter than ||, the content check
                // applies only to image entries.
                var mobileAttachments = await queueRepository.FetchQueueList(t => (t.ProcessType == ProcessType.ATTACHMENT_IMG_ADD && t.AttachmentContent != null || t.ProcessType == ProcessType.ATTACHMENT_URL_ADD) && t.EntityID == entityId && t.EntityType == entity);

                foreach (QueueDTO queueAttachment in mobileAttachments)
                {
                    AttachmentVM attachment = JsonConvert.DeserializeObject<AttachmentVM>(queueAttachment.APIData);
                    // An entry without a TempID throws here, which ends the loop and returns only
                    // the attachments gathered so far.
                    attachment.DocID = queueAttachment.TempID.Value;
                    attachments.Add(attachment);
                }
                return attachments;
            }
            catch (Exception)
            {
                return attachments;
            }

        }

        public async Task<byte[]> OL_GetMobileAttachmentByteArray(AttachmentVM attachment)
        {
            try
            {
                // No queued entry with a matching TempID gives an empty array rather than null.
                var entity = await queueRepository.GetAsync(t => t.TempID == attachment.DocID);
                if (entity != null)
                {
                    return entity.AttachmentContent;
                }
                else
                {
                    return new byte[0];
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
