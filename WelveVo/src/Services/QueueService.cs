/*
 * Sends locally queued offline changes to the server one queue row at a time and updates the local
 * database with the replies. SyncData takes the pending rows and hands each to SyncQueueData.
 * SyncQueueData first calls GetQueuePrerequisite, which writes server-issued numbers into create
 * payloads and fills route placeholders. ConfigureApiCall then chooses the HTTP verb and the typed
 * response. On a reply, ProcessQueueItem and then ReloadEntity update local entities, mark success
 * and refresh caches. On an exception, ProcessFailedItem marks the row and its pending children
 * Failure. The shared queueResponseObj gathers HasError and HasAddNew flags, and Config.IS_OFFLINE
 * is raised around each server call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelveVo.Entities;
using Newtonsoft.Json;
using WelveVo.Models.WorkOrder;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.Inspection;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Repository;
using WelveVo.Mappers;




namespace WelveVo.Services
{
    public class QueueService
    {
        #region Instance
        private static QueueService _Instance;
        /// <summary>
        /// Creates the one shared QueueService on first read. Its constructor reads each
        /// repository's and service's Instance property at that moment.
        /// </summary>
        public static QueueService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new QueueService();
                }
                return _Instance;
            }
        }
        #endregion

        #region Private Variables
        WelveVo.Repository.QueueRepository queueRepository;
        WelveVo.Repository.WorkOrderRepository workOrderRepository;
        WelveVo.Repository.ServiceRequestRepository serviceRequestRepository;
        ApiService apiService;
        WorkOrderService workOrderService;
        ServiceRequestService serviceRequestService;
        /// <summary>
        /// Holds the flags returned by the current sync run. SyncData replaces it on each run, and
        /// SyncQueueData creates it only when it is null. A direct SyncQueueData call, as from
        /// RetryQueueItem, therefore adds its flags to whatever object the last run left behind.
        /// </summary>
        WelveVo.Entities.QueueResponse queueResponseObj;
        AssetInventoryService assetService;
        InspectionService inspectionService;
        #endregion

        #region Constructor
        public QueueService()
        {
            // Every collaborator is a shared Instance, so queue and entity state are shared with
            // any other code that uses those singletons.
            queueRepository = QueueRepository.Instance;
            workOrderRepository = WorkOrderRepository.Instance;
            serviceRequestRepository = ServiceRequestRepository.Instance;
            apiService = ApiService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
            workOrderService = WorkOrderService.Instance;
            assetService = AssetInventoryService.Instance;
            inspectionService = InspectionService.Instance;

        }
        #endregion

        #region Data Sync Methods
        /// <summary>
        /// creates tables in the app path directory
        /// </summary>
        /// <returns>void</returns>
        public async Task Init()
        {
            try
            {
                // Every other method here reads or writes queue rows, so the repository tables
                // need to exist before any of them runs.
                await queueRepository.InitTables();
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// fethches all queue items and sends to server
        /// for processing one after other 
        /// </summary>
        /// <returns>QueueResponse</returns>
        public async Task<WelveVo.Entities.QueueResponse> SyncData()
        {
            // A fresh flags object each run means HasError reflects only the failures of this
            // call.
            queueResponseObj = new QueueResponse();
            // The pending list is read once. Rows that later turn Pending are not picked up until
            // the next call.
            var queues = await queueRepository.FetchQueueList(t => t.Status == Status.Pending);
            foreach (var item in queues)
            {
                // An exception from one row is swallowed so that the loop continues with the next
                // row. SyncQueueData has already written that row's failure state before
                // rethrowing.
                try
                {
                    // The row is read again because earlier iterations can change it. For example,
                    // when a create fails, ProcessFailedItem marks that create's pending children
                    // Failure, and the status check below then skips those children.
                    var queue = await queueRepository.GetAsync(a => a.ID == item.ID);
                    if (queue.Status == Status.Pending)
                    {
                        await SyncQueueData(queue);
                    }
                }
                catch(Exception ex)
                {
                }
            }

            // This counts any successful ADD or WO_FROM_SR row still stored in the table, not only
            // rows synced in this run. HasAddNew can therefore be true because of rows left from
            // earlier runs.
            var objCountRecords = await queueRepository.FetchQueueList(t => (t.Status == Status.Success && (t.ProcessType == ProcessType.ADD || t.ProcessType == ProcessType.WO_FROM_SR)));
            if (objCountRecords.Any())
            {
                queueResponseObj.HasAddNew = true;
            }

            // The flag is true whenever at least one row was pending at the start, even if every
            // row failed. An empty queue sets it false.
            Config.SYNC_COMPLETED = queues.Any();
            return queueResponseObj;
        }

        /// <summary>
        /// Reloads the results from the server and 
        /// updates local database
        /// </summary>
        /// <returns>Task</returns>
        /// <param name="result">IQueueEntity</param>
        /// <param name="item">QueueDTO</param>
        public async Task ReloadEntity(IQueueEntity result, QueueDTO item)
        {
            try
            {
                // The stored row is read again by ID, and both the branch choice and the final
                // write use that stored copy rather than the caller's item.
                var updatedItem = await queueRepository.GetAsync(t => t.ID == item.ID);

                switch (updatedItem.EntityType)
                {
                    case EntityType.WorkOrder:
                        // The cast gives null when result is not a WorkOrderVM. Callers must
                        // therefore pass a result of the type that matches the entity, as
                        // SyncQueueData does through ConfigureApiCall's type argument.
                        var workOrderObj = result as WorkOrderVM;
                        if ((String.IsNullOrEmpty(workOrderObj.ErrorMessage)))
                        {
                            // The row becomes Success only when the reply has no ErrorMessage.
                            // Otherwise its stored status stays as it was, but the refresh below
                            // still runs.
                            updatedItem.Status = Status.Success;
                            if (updatedItem.ProcessType == ProcessType.ADD || updatedItem.ProcessType == ProcessType.WO_FROM_SR)
                            {
                                // For creates, including a work order built from a service
                                // request, the row records the server's WONumber and stores the
                                // server's LastInsertedID in TempID.
                                updatedItem.NewEntityNumber = workOrderObj.WONumber;
                                updatedItem.TempID = result.LastInsertedID;
                            }

                        }
                        //reload
                        await workOrderService.RefreshWorkOrder(workOrderObj);
                        break;

                    case EntityType.ServiceRequest:
                        // This case follows the work order case, except that only plain ADD rows
                        // receive the SRNumber and LastInsertedID.
                        var serviceRequestObj = result as ServiceRequestVM;
                        if ((String.IsNullOrEmpty(serviceRequestObj.ErrorMessage)))
                        {
                            updatedItem.Status = Status.Success;
                            if (updatedItem.ProcessType == ProcessType.ADD)
                            {
                                updatedItem.NewEntityNumber = serviceRequestObj.SRNumber;
                                updatedItem.TempID = result.LastInsertedID;
                            }
                        }
                        //reload
                        await serviceRequestService.RefreshServiceRequest(serviceRequestObj);
                        break;

                    case EntityType.Inspection:
                        // Inspections follow the same rule: an empty ErrorMessage means Success,
                        // and ADD rows also record InspectionNumber and LastInsertedID.
                        var inspectionObj = result as InspectionVM;
                        if ((String.IsNullOrEmpty(inspectionObj.ErrorMessage)))
                        {
                            updatedItem.Status = Status.Success;
                            if (updatedItem.ProcessType == ProcessType.ADD)
                            {
                                updatedItem.NewEntityNumber = inspectionObj.InspectionNumber;
                                updatedItem.TempID = result.LastInsertedID;
                            }

                        }
                        //reload
                        await inspectionService.RefreshInspection(inspectionObj);
                        break;

                    case EntityType.AssetInventory:
                        // This check reads the caller's item, not the stored row, to choose
                        // between the meter-reading path and the plain asset path.
                        if (item.ProcessType == ProcessType.METERREADING_ADD)
                        {
                            var assetReadingObj = result as AssetReadingVM;
                            // The original request payload is parsed again to find the work order
                            // the reading belongs to. If it has a WOID, that work order is
                            // reloaded.
                            var meterReadingItem = JsonConvert.DeserializeObject<AssetReadingVM>(item.APIData);
                            if (meterReadingItem != null)
                            {
                                if (meterReadingItem.WOID.HasValue)
                                {
                                    await workOrderService.ReLoadWorkOrder(meterReadingItem.WOID.Value);
                                }
                            }
                            // Meter readings have no ErrorMessage check here. Success instead
                            // depends on the server returning a positive AssetReadingID, so a zero
                            // or negative ID leaves the status unchanged.
                            if (assetReadingObj.AssetReadingID > 0)
                            {
                                updatedItem.Status = Status.Success;
                            }

                        }
                        else
                        {
                            // This path handles asset ADD, UPDATE and COMMENT_ADD replies with the
                            // same ErrorMessage rule as the other entities, and ADD rows also
                            // record AssetNumber and LastInsertedID.
                            var assetObj = result as AssetVM;
                            if ((String.IsNullOrEmpty(assetObj.ErrorMessage)))
                            {
                                updatedItem.Status = Status.Success;
                                if (updatedItem.ProcessType == ProcessType.ADD)
                                {
                                    updatedItem.NewEntityNumber = assetObj.AssetNumber;
                                    updatedItem.TempID = result.LastInsertedID;
                                }

                            }
                            //reload
                            await assetService.RefreshAsset(assetObj);
                        }
                        break;
                }
                // The row is saved in every case, including when its status was left unchanged.
                await queueRepository.UpdateAsync(updatedItem);
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// Method GetOrCreateConfig to create the generic Reference 
        /// either PUT, POST or DELETE
        /// </summary>
        /// <returns>IQueueEntity</returns>
        /// <param name="item">QueueDTO</param>
        /// <typeparam name="T">QueueDTO item</typeparam>
        public async Task<IQueueEntity> ConfigureApiCall<T>(QueueDTO item) where T : IQueueEntity
        {
            // An unmatched RequestType leaves result null, and SyncQueueData then skips both
            // ProcessQueueItem and ReloadEntity for that row.
            IQueueEntity result = null;
            switch (item.RequestType)
            {
                case RequestType.Put:
                    // Put and Post send the stored APIData as the body, while Delete sends only
                    // the route.
                    result = await apiService.PutAsync<T>(item.API, item.APIData);
                    break;
                case RequestType.Post:
                    result = await apiService.PostAsync<T>(item.API, item.APIData);
                    break;
                case RequestType.Delete:
                    result = await apiService.DeleteAsync<T>(item.API);
                    break;
            }
            return result;
        }



        /// <summary>
        /// fetches all the queue list of data
        /// </summary>
        /// <returns>List<QueueDTO></returns>
        public async Task<IList<QueueDTO>> FetchQueueData()
        {
            try
            {
                return await queueRepository.FetchQueueList(null);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// syncs the queue data for each selected item
        /// and post updates to the server
        /// once success, process the results to update locally
        /// else process the failed items
        /// </summary>
        /// <returns>Task</returns>
        /// <param name="item">QueueDTO</param>
        public async Task SyncQueueData(QueueDTO item)
        {
            try
            {
                // A flags object is created when none exists, so this method can run before any
                // SyncData call.
                queueResponseObj = queueResponseObj ?? new QueueResponse();
                IQueueEntity result = null;
                // This must run before the server call, because it writes the auto-assigned number
                // into APIData and fills in route placeholders. It also saves the rewritten row.
                item = await GetQueuePrerequisite(item);

                // Image attachments that carry content are uploaded as bytes and marked Success at
                // once. They return before ProcessQueueItem and ReloadEntity run.
                if (item.ProcessType == ProcessType.ATTACHMENT_IMG_ADD && item.AttachmentContent != null)
                {
                    Config.IS_OFFLINE = true;
                    AttachmentVM attachementObj = JsonConvert.DeserializeObject<AttachmentVM>(item.APIData);
                    // The file name sent with the bytes is taken from the attachment JSON stored
                    // in APIData.
                    await apiService.UploadByteAsync<AttachmentVM>(item.AttachmentContent, item.API, attachementObj.FileName);
                    Config.IS_OFFLINE = false;
                    item.Status = Status.Success;
                    await queueRepository.UpdateAsync(item);
                    return;
                }
                // The flag stays raised for the whole entity call. It is lowered after the switch,
                // or in the catch block if anything throws.
                Config.IS_OFFLINE = true;
                switch (item.EntityType)
                {
                    case EntityType.WorkOrder:
                        result = await ConfigureApiCall<WorkOrderVM>(item);
             
                        // When the row targets an existing work order, an ErrorMessage in the
                        // reply aborts the row. Otherwise the reply is replaced by a fresh
                        // GetWorkOrder fetch, so later steps work with that fetched copy.
                        if (item.EntityID.HasValue)
                        {
                            WorkOrderVM serverReplyObj = result as WorkOrderVM;
                            if (serverReplyObj != null && !String.IsNullOrEmpty(serverReplyObj.ErrorMessage))
                            {
                                queueResponseObj.HasError = true;
                                throw new Exception(serverReplyObj.ErrorMessage);
                            }
                            //reload and reset the selected WO
                            result = await workOrderService.GetWorkOrder(item.EntityID.Value, true);

                        }

                        if (result != null && item.ProcessType == ProcessType.ADD)
                        {
                            // The recent-list entry keyed by the old TempID is written before the
                            // ErrorMessage check, so it is stored even when the server then
                            // reports an error.
                            WorkOrderVM workOrderObj = result as WorkOrderVM;
                            result.UpdatedNumber = workOrderObj.WONumber;
                            workOrderRepository.SetRecentWorkOrder(WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM(workOrderObj), item.TempID, true);
                            if (!String.IsNullOrEmpty(workOrderObj.ErrorMessage))
                            {
                                queueResponseObj.HasError = true;
                                throw new Exception(workOrderObj.ErrorMessage);
                            }
                        }
                        break;
                    case EntityType.ServiceRequest:
                        // Service requests use the same ADD handling as work orders but have no
                        // branch that fetches an existing request again.
                        result = await ConfigureApiCall<ServiceRequestVM>(item);
                        if (result != null && item.ProcessType == ProcessType.ADD)
                        {
                            ServiceRequestVM serviceRequestObj = result as ServiceRequestVM;
                            result.UpdatedNumber = serviceRequestObj.SRNumber;
                            serviceRequestRepository.SetRecentServiceRequest(ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestLisVM(serviceRequestObj), item.TempID, true);
                            if (!String.IsNullOrEmpty(serviceRequestObj.ErrorMessage))
                            {
                                queueResponseObj.HasError = true;
                                throw new Exception(serviceRequestObj.ErrorMessage);
                            }
                        }
                        break;
                    case EntityType.Inspection:
                        // Inspections copy the InspectionNumber and check ErrorMessage but keep no
                        // recent-list entry.
                        result = await ConfigureApiCall<InspectionVM>(item);
                        if (result != null && item.ProcessType == ProcessType.ADD)
                        {
                            InspectionVM inspectionObjectVM = result as InspectionVM;
                            result.UpdatedNumber = inspectionObjectVM.InspectionNumber;
                            if (!String.IsNullOrEmpty(inspectionObjectVM.ErrorMessage))
                            {
                                queueResponseObj.HasError = true;
                                throw new Exception(inspectionObjectVM.ErrorMessage);
                            }
                        }
                        break;
                    case EntityType.AssetInventory:
                        //here may be ADD, UPDATE or COMMENT_ADD, so check item.ProcessType
                        if (item.ProcessType == ProcessType.ADD || item.ProcessType == ProcessType.UPDATE || item.ProcessType == ProcessType.COMMENT_ADD)
                        {
                            // Of these three process types, only ADD is checked for ErrorMessage
                            // here. UPDATE and COMMENT_ADD replies are judged later, in
                            // ReloadEntity.
                            result = await ConfigureApiCall<AssetVM>(item);

                            //this validation is only for ADD
                            if (result != null && item.ProcessType == ProcessType.ADD)
                            {
                                AssetVM assetVM = result as AssetVM;
                                result.UpdatedNumber = assetVM.AssetNumber;
                                if (!String.IsNullOrEmpty(assetVM.ErrorMessage))
                                {
                                    queueResponseObj.HasError = true;
                                    throw new Exception(assetVM.ErrorMessage);
                                }
                            }
                        }

                        else if (item.ProcessType == ProcessType.METERREADING_ADD)
                        {
                            // Meter readings use AssetReadingVM as their response type, and any
                            // other asset process type makes no call, leaving result null.
                            result = await ConfigureApiCall<AssetReadingVM>(item);
                        }

                        break;

                }
                Config.IS_OFFLINE = false;
                // A null result skips both follow-up steps, so the row keeps the status that
                // GetQueuePrerequisite saved.
                if (result != null)
                {
                    // ProcessQueueItem updates the local entity IDs first, and ReloadEntity then
                    // sets the row's status and refreshes the cache.
                    await ProcessQueueItem(result, item);
                    await ReloadEntity(result, item);
                }
            }
            catch (Exception ex)
            {
                Config.IS_OFFLINE = false;
                // The failure is recorded before the exception is rethrown, so SyncData's catch or
                // RetryQueueItem's caller receives it.
                await ProcessFailedItem(item);
                throw;
            }

        }




        /// <summary>
        /// fetches the queue item, for ADD type an unique reference number
        /// is auto numbered and added to the api call, so that app and server
        /// both gets the same id
        /// </summary>
        /// <returns>Task<QueueDTO></returns>
        /// <param name="item">QueueDTO</param>
        public async Task<QueueDTO> GetQueuePrerequisite(QueueDTO item)
        {
            try
            {
                // For every ADD and WO_FROM_SR row, APIData is overwritten with this value at the
                // end of that case. An entity type that none of the inner cases handles therefore
                // leaves APIData empty.
                string strApiData = string.Empty;
                switch (item.ProcessType)
                {
                    case ProcessType.ADD:
                    case ProcessType.WO_FROM_SR:
                        switch (item.EntityType)
                        {
                            case EntityType.WorkOrder:
                                // Each create asks the server for its next number. That includes
                                // work orders made from a service request, since ADD and
                                // WO_FROM_SR share this case.
                                var woNumberFormat = await workOrderService.GetNextNumber();

                                // When auto numbering is off, HasError is set on queueResponseObj
                                // and the row fails. This line requires that queueResponseObj
                                // already exists.
                                if (!woNumberFormat.AutoGenerate)
                                {
                                    queueResponseObj.HasError = true;
                                    throw new Exception("AutoNumbering is disabled");
                                }
                                else
                                {
                                    var workOrderObj = JsonConvert.DeserializeObject<WorkOrderVM>(item.APIData);

                                    // The number is written into the payload so that the app and
                                    // the server store the same number for the new work order.
                                    workOrderObj.WONumber = woNumberFormat.NextID;
                                    strApiData = JsonConvert.SerializeObject(workOrderObj);
                                }

                                break;

                            case EntityType.ServiceRequest:
                                // The service request half of a work-order-from-request pair keeps
                                // its payload unchanged. This break leaves only the inner switch,
                                // so APIData is reassigned to itself.
                                if (item.ProcessType == ProcessType.WO_FROM_SR)
                                {
                                    strApiData = item.APIData;
                                    break;
                                }
                                var srNumberFormat = await serviceRequestService.GetNextNumber();

                                if (!srNumberFormat.AutoGenerate)
                                {
                                    queueResponseObj.HasError = true;
                                    throw new Exception("AutoNumbering is disabled");
                                }
                                else
                                {
                                    var serviceRequestObj = JsonConvert.DeserializeObject<ServiceRequestVM>(item.APIData);

                                    serviceRequestObj.SRNumber = srNumberFormat.NextID;
                                    strApiData = JsonConvert.SerializeObject(serviceRequestObj);
                                }
                                break;

                            case EntityType.Inspection:
                                var inspectionNumberFormat = await inspectionService.GetNextNumber();

                                if (!inspectionNumberFormat.AutoGenerate)
                                {
                                    queueResponseObj.HasError = true;
                                    throw new Exception("AutoNumbering is disabled");
                                }
                                else
                                {
                                    var inspectionObj = JsonConvert.DeserializeObject<InspectionVM>(item.APIData);
                                    inspectionObj.InspectionNumber = inspectionNumberFormat.NextID;
                                    strApiData = JsonConvert.SerializeObject(inspectionObj);
                                }
                                break;

                            case EntityType.AssetInventory:
                                var assetItem=JsonConvert.DeserializeObject<AssetVM>(item.APIData);
                                // Asset numbering depends on the asset's ClassID, so the payload
                                // is parsed once to read it and again to set AssetNumber.
                                var assetAutoNumberVM = await assetService.GetNextNumber(assetItem.ClassID);

                                if (!assetAutoNumberVM.AutoGenerate)
                                {
                                    queueResponseObj.HasError = true;
                                    throw new Exception("AutoNumbering is disabled");
                                }
                                else
                                {
                                    var assetReferenceVM = JsonConvert.DeserializeObject<AssetVM>(item.APIData);
                                    assetReferenceVM.AssetNumber = assetAutoNumberVM.NextID;
                                    strApiData = JsonConvert.SerializeObject(assetReferenceVM);
                                }
                                break;

                        }
                        item.APIData = strApiData;
                        break;

                    case ProcessType.ASSET_ADD:
                    case ProcessType.PART_ADD:
                    case ProcessType.MISCCOST_ADD:
                    case ProcessType.CHECKLIST_COMPLETE:
                        // Child rows carry the work order ID in EntityID. For example, "{WOID}"
                        // becomes "42" when EntityID is 42. A null EntityID turns into an empty
                        // string.
                        item.API = item.API.Replace("{WOID}", item.EntityID.ToString());
                        break;

                    case ProcessType.ASSET_COMPLETE:
                        item.API = item.API.Replace("{WOID}", item.EntityID.ToString());
                        if (item.TempID.HasValue)
                        {
                            // A completed asset also needs its work-order-asset ID, and that ID is
                            // taken from TempID only when TempID is set.
                            item.API = item.API.Replace("{WOAssetID}", item.TempID.ToString());
                        }                        
                        break;

                    case ProcessType.RESOURCE_ADD:
                        item.API = item.API.Replace("{SRID}", item.EntityID.ToString());
                        break;
                    case ProcessType.ATTACHMENT_IMG_ADD:
                    case ProcessType.COMMENT_ADD:
                        // Attachments and comments use the generic "{EntityID}" placeholder
                        // instead of an entity-specific one.
                        item.API = item.API.Replace("{EntityID}", item.EntityID.ToString());
                        break;

                }
                // The rewritten row is saved for every process type, even when no case above
                // changed it.
                await queueRepository.UpdateAsync(item);
                return item;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// processes the failed items 
        /// and updates transitional data
        /// </summary>
        /// <returns>Task</returns>
        /// <param name="item">QueueDTO</param>
     
        private async Task ProcessFailedItem(QueueDTO item)
        {
            try
            {
                // The row is read again from storage. A failed create, or the work order half of a
                // request-to-work-order pair, cancels its dependants. A failed update instead
                // refreshes the local copy.
                var parentItem = await queueRepository.GetAsync(t => t.ID == item.ID);

                //for ADD operation while creating work order
                if (parentItem.ProcessType == ProcessType.ADD || (parentItem.EntityType == EntityType.WorkOrder && parentItem.ProcessType == ProcessType.WO_FROM_SR))
                {
                    //get pending queue list for instance WOID is returned from the child records 
                    //like asset, part, misc, labor, task
                    var pendingQueues = await queueRepository.FetchQueueList(t => t.EntityID == parentItem.TempID && t.Status == Status.Pending);
                    // Children are found by EntityID equal to the parent's TempID and status
                    // Pending. Marking them Failure makes SyncData's re-read skip them.
                    foreach (var queue in pendingQueues)
                    {
                        queue.Status = Status.Failure;
                        await queueRepository.UpdateAsync(queue);
                    }

                    // The failed parent row itself is removed from the queue.
                    await queueRepository.DeleteEntity(parentItem);
                }
                else
                {
                    // For an update, or the service request half of a pair, the entity is fetched
                    // again by EntityID and any non-null result is passed to that type's Refresh
                    // method. This requires EntityID to have a value.
                    if (parentItem.ProcessType == ProcessType.UPDATE || (parentItem.EntityType == EntityType.ServiceRequest && parentItem.ProcessType == ProcessType.WO_FROM_SR))
                    {
                        switch (parentItem.EntityType)
                        {
                            case EntityType.ServiceRequest:
                                // The true argument is passed here and to GetWorkOrder, while
                                // GetInspection and GetAsset take only the ID.
                                var serviceRequestObj = await serviceRequestService.GetServiceRequest(parentItem.EntityID.Value, true);
                                if (serviceRequestObj != null)
                                {
                                    //reload
                                    await serviceRequestService.RefreshServiceRequest(serviceRequestObj);
                                }
                                break;
                            case EntityType.WorkOrder:
                                //for UPDATE operation only local data should be reloaded
                                var workOrderObj = await workOrderService.GetWorkOrder(parentItem.EntityID.Value, true);
                                if (workOrderObj != null)
                                {
                                    //reload
                                    await workOrderService.RefreshWorkOrder(workOrderObj);
                                }
                                break;
                            case EntityType.Inspection:
                                var inspectionObj = await inspectionService.GetInspection(parentItem.EntityID.Value);
                                if (inspectionObj != null)
                                {
                                    //reload
                                    await inspectionService.RefreshInspection(inspectionObj);
                                }
                                break;

                            case EntityType.AssetInventory:
                                var assetObj = await assetService.GetAsset(parentItem.EntityID.Value);
                                if (assetObj != null)
                                {
                                    //reload
                                    await assetService.RefreshAsset(assetObj);
                                }
                                break;
                        }
                    }
                }
                // Every branch ends by marking the row Failure and saving it.
                parentItem.Status = Status.Failure;
                await queueRepository.UpdateAsync(parentItem);

            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// after every process for each queue item is done,
        /// updates database for failed and success
        /// </summary>
        /// <returns>Task</returns>
        /// <param name="result">IQueueEntity</param>
        /// <param name="item">QueueDTO</param>
        public async Task ProcessQueueItem(IQueueEntity result, QueueDTO item)
        {
            try
            {
                // Only creates and child additions write back to local data. UPDATE, COMMENT_ADD,
                // METERREADING_ADD, CHECKLIST_COMPLETE, ASSET_COMPLETE and other types fall
                // through with no change.
                switch (item.ProcessType)
                {
                    case ProcessType.ADD:
                        await queueRepository.UpdateEntity(item, result);
                        break;

                    case ProcessType.WO_FROM_SR:
                        // The service request half of a request-to-work-order pair is not written
                        // back here. Only the work order half calls UpdateEntity.
                        if (item.EntityType == EntityType.WorkOrder)
                        {
                            //for instance SR --> WO process, once it is successful, serviceRequestID from server
                            //is assigned to workOrder record's SRID field
                            await queueRepository.UpdateEntity(item, result);
                        }                        
                        break;

                    case ProcessType.ASSET_ADD:
                    case ProcessType.RESOURCE_ADD:
                    case ProcessType.PART_ADD:
                    case ProcessType.MISCCOST_ADD:
                        {
                            //the updated record id, if null, improper api call, will throw exception
                            await queueRepository.UpdateChildEntity(item, result.LastInsertedID);
                            break;
                        }

                }

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// deletes a queue item based on its ID
        /// </summary>
        /// <returns>Task</returns>
        /// <param name="ID">int</param>
        public async Task DeleteQueueItem(int ID)
        {
            try
            {
                // Removal is done by queue row ID.
                await queueRepository.DeleteItem(ID);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// deletes a queue item
        /// </summary>
        /// <returns>Task</returns>
        /// <param name="TempID">int</param>
        public async Task DeleteQueueItemByTempID(int TempID)
        {
            try
            {
                // Removal here is done by TempID instead of by queue row ID.
                await queueRepository.DeleteItemByTempId(TempID);
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// fetches the item from local database
        /// checks for "ADD" type with "Failure" status
        /// and initiates same process
        /// </summary>
        /// <returns>Task<string></returns>
        /// <param name="item">QueueDTO</param>
        public async Task<string> RetryQueueItem(QueueDTO item)
        {
            try
            {
                 QueueDTO qItem = null;
                int ID = 0;
                string parentEntityNo = String.Empty;
                // The retry list always starts with the given row itself. An ADD row is retried
                // alone.
                List<QueueDTO> QItems = new List<QueueDTO>();
                QItems.Add(item);
                
                if (item.ProcessType != ProcessType.ADD)
                {
                    if (item.ProcessType == ProcessType.WO_FROM_SR)
                    {
                        switch (item.EntityType)
                        {
                            
                            //Hence in the SR item process precedes to WO-SR process
                            case EntityType.WorkOrder:
                                // The service request half of the pair is looked for at the next
                                // ID, for example WO row 10 paired with SR row 11. It is added
                                // only when that row is a failed WO_FROM_SR service request.
                                ID = item.ID + 1;
                                qItem = await queueRepository.GetAsync(t => t.ID == ID && t.ProcessType == ProcessType.WO_FROM_SR && t.EntityType == EntityType.ServiceRequest && t.Status == Status.Failure);
                                break;

                            
                            //and thereafter variants exist for SR process itself for instance delete SR and WO are meant 
                            // to be processed together
                            case EntityType.ServiceRequest:
                                // The work order half is looked for at the previous ID. Because &&
                                // binds tighter than ||, the filter reads as (ID match and
                                // WO_FROM_SR work order) or (any ServiceRequest ADD), combined
                                // with Failure. It therefore also gathers every failed service
                                // request create in the queue.
                                ID = item.ID - 1;
                                //retry process only takes affect on that peculiar inter linked process not delete/update
                                var qItems=await queueRepository.FetchQueueList(t => (t.ID == ID && t.ProcessType == ProcessType.WO_FROM_SR && t.EntityType == EntityType.WorkOrder ||
                                t.ProcessType == ProcessType.ADD && t.EntityType == EntityType.ServiceRequest) && t.Status == Status.Failure);
                                QItems.AddRange(qItems);

                                break;
                        }
                        // qItem is set only by the work order case, so this adds the paired
                        // service request row.
                        if (qItem != null)
                        {
                            QItems.Add(qItem);
                        }
                    }
                    else
                    {
                        // For other child rows, the code looks for a failed create parent of the
                        // same entity type whose TempID equals this row's EntityID. If one is
                        // found, its EntityNumber is returned and nothing is synced.
                        qItem = await queueRepository.GetAsync(t => t.TempID == item.EntityID && (t.ProcessType == ProcessType.ADD || t.ProcessType == ProcessType.WO_FROM_SR) && t.EntityType == item.EntityType && t.Status == Status.Failure);
                        if (qItem != null)
                        {
                            parentEntityNo = qItem.EntityNumber;
                        }
                    }
                }
                
                    if (String.IsNullOrEmpty(parentEntityNo))
                    {
                        // Rows run in ascending ID order so that the first half of a pair goes
                        // before the second. The first row that throws stops the remaining rows
                        // and propagates the exception.
                        foreach (var qI in QItems.OrderBy(t => t.ID))
                        {
                            await SyncQueueData(qI);
                        }
                    }
                
                // An empty string means a sync was attempted, while a non-empty value is the
                // failed parent's entity number.
                return parentEntityNo;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the recent wo and sr items from the local database
        /// </summary>
        public void DeleteRecentItems(List<QueueDTO> pendingQueueItems)
        {
            try

            {

                // Only ADD rows for work orders and service requests remove a recent-list entry,
                // keyed by TempID.Value, which must be set.
                foreach (var item in pendingQueueItems)
                {
                    if (item.ProcessType == ProcessType.ADD)
                    {
                        switch (item.EntityType)
                        {
                            case EntityType.WorkOrder:
                                workOrderRepository.DeleteRecentWorkOrder(item.TempID.Value);

                                break;

                            case EntityType.ServiceRequest:
                                serviceRequestRepository.DeleteRecentServiceRequest(item.TempID.Value);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion
    }
}
