/*
 * Keeps a local SQLite queue of pending API calls (QueueDTO rows) and rewrites queued rows once
 * the server returns real IDs. SaveToQueue records each call as Pending, gives creating calls a
 * random temporary ID that also serves as the local entity row's key, fills EntityNumber, and
 * links child calls to the queued add they depend on through ParentQueueID. After a queued call
 * succeeds, UpdateEntity swaps the temporary ID for the server ID in the local entity row and in
 * every dependent pending row's EntityID, API path and JSON payload. UpdateChildEntity does the
 * same for rows linked by ParentQueueID. DeleteEntity and the delete methods remove rows
 * afterwards.
 */
#region Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WelveVo.Data;
using WelveVo.Entities;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
#endregion

namespace WelveVo.Repository
{
	public class QueueRepository
	{
        #region Properties

        /// <summary>
        /// Created on the first read of Instance and reused by every later read of that property.
        /// </summary>
        private static QueueRepository _Instance; //repository instance.

        public SQLite.SQLiteAsyncConnection sqlDatabase;
        public QuarevikDB quarevikDB;
        public static QueueRepository Instance => _Instance ?? (_Instance = new QueueRepository());

        #endregion

        #region Constructor
        /// <summary>
        /// Takes its connection from the shared QuarevikDB instance, so all queries here run on
        /// that database's connection.
        /// </summary>
        public QueueRepository()
        {
            this.quarevikDB = QuarevikDB.Instance;
            this.sqlDatabase = this.quarevikDB.GetConnection();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Drops and recreates the queue table, so every queued call is discarded; the entity
        /// tables are not touched.
        /// </summary>
        public async Task InitTables()
		{
			try
			{
                await this.sqlDatabase.DropTableAsync<QueueDTO>();
                await this.sqlDatabase.CreateTableAsync<QueueDTO>();
            }
			catch (Exception e)
			{
				throw;
			}
		}

		/// <summary>
		/// With a null predicate every queue row is returned; otherwise the predicate is translated
		/// into the SQLite query.
		/// </summary>
		public async Task<IList<QueueDTO>> FetchQueueList(Expression<Func<QueueDTO, bool>> predicate = null)
		{
			if (predicate != null)
			{
				return await this.sqlDatabase.Table<QueueDTO>().Where(predicate).ToListAsync();
			}
			return await this.sqlDatabase.Table<QueueDTO>().ToListAsync();
		}

        /// <summary>
        /// Returns the first matching row, or null when none matches.
        /// </summary>
        public async Task<QueueDTO> GetAsync(Expression<Func<QueueDTO, bool>> predicate)
        {
            return await this.sqlDatabase.Table<QueueDTO>().Where(predicate).FirstOrDefaultAsync();
        }

		/// <summary>
		/// Fills EntityNumber from one of two sources. Creates and updates read it from the JSON
		/// payload being sent. Child operations read it from the local entity row whose ID equals
		/// EntityID, except asset rows, which read the payload. A found-but-null source yields an
		/// empty string. An unmatched process or entity type leaves EntityNumber as it was.
		/// </summary>
		private async Task<QueueDTO> SetEntityNumber(QueueDTO item)
		{
            switch (item.ProcessType)
            {
                case ProcessType.ADD:
                case ProcessType.UPDATE:
					switch (item.EntityType)
					{
                        case EntityType.WorkOrder:
                            WorkOrderVM wo = JsonConvert.DeserializeObject<WorkOrderVM>(item.APIData);
                            item.EntityNumber = wo != null ? wo.WONumber : string.Empty;
                            break;
                        case EntityType.ServiceRequest:
							ServiceRequestVM sr = JsonConvert.DeserializeObject<ServiceRequestVM>(item.APIData);
							item.EntityNumber = sr != null ? sr.SRNumber : string.Empty;
                            break;
                        case EntityType.Inspection:
                            Models.Inspection.InspectionVM insp = JsonConvert.DeserializeObject<Models.Inspection.InspectionVM>(item.APIData);
                            item.EntityNumber = insp != null ? insp.InspectionNumber : string.Empty;
                            break;
                        case EntityType.AssetInventory:
                            if(item.ProcessType == ProcessType.METERREADING_ADD)
                            {
                                Models.AssetInventory.AssetReadingVM readingVm = JsonConvert.DeserializeObject<Models.AssetInventory.AssetReadingVM>(item.APIData);
                                item.EntityNumber = readingVm != null ? readingVm.AssetNumber : string.Empty;
                            }
                            else
                            { 
                                Models.AssetInventory.AssetVM assetVm = JsonConvert.DeserializeObject<Models.AssetInventory.AssetVM>(item.APIData);
                                item.EntityNumber = assetVm != null ? assetVm.AssetNumber : string.Empty;
                            }
                            break;
                        default:
							break;
					}
                    break;
                // Child operations carry no full entity in their payload, so for work orders and
                // service requests the number comes from the stored parent row.
                case ProcessType.ASSET_ADD:
                case ProcessType.ASSET_UPDATE:
                case ProcessType.ASSET_COMPLETE:
                case ProcessType.RESOURCE_ADD:
                case ProcessType.RESOURCE_UPDATE:
                case ProcessType.PART_ADD:
                case ProcessType.MISCCOST_ADD:
                case ProcessType.ATTACHMENT_IMG_ADD:
                case ProcessType.ATTACHMENT_URL_ADD:
                case ProcessType.COMMENT_ADD:
                    case ProcessType.CHECKLIST_COMPLETE:
                case ProcessType.METERREADING_ADD:
					switch (item.EntityType)
					{
                        case EntityType.WorkOrder:
                            WorkOrderDTO workOrder = await this.sqlDatabase.Table<WorkOrderDTO>().Where(t => t.WOID == item.EntityID).FirstOrDefaultAsync();
                            item.EntityNumber = workOrder != null ? workOrder.WONumber : string.Empty;
                            break;
                        case EntityType.ServiceRequest:
							ServiceRequestDTO serviceRequest = await this.sqlDatabase.Table<ServiceRequestDTO>().Where(t => t.SRID == item.EntityID).FirstOrDefaultAsync();
							item.EntityNumber = serviceRequest != null ? serviceRequest.SRNumber : string.Empty;
                            break;
                        case EntityType.AssetInventory:
                            Models.AssetInventory.AssetReadingVM readingVm = JsonConvert.DeserializeObject<Models.AssetInventory.AssetReadingVM>(item.APIData);
                            item.EntityNumber = readingVm != null ? readingVm.AssetNumber : string.Empty;
                            break; 
                        default:
                            break;
					}
					break;
                default:
					break;
            }
            // WO_FROM_SR falls through the switch above untouched, so it is handled here. The new
            // work order's number is in its payload, while a service request's number is read from
            // the local table.
            if (item.ProcessType == ProcessType.WO_FROM_SR)
            {
                switch (item.EntityType)
                {
                    case EntityType.WorkOrder:
                        WorkOrderVM wo = JsonConvert.DeserializeObject<WorkOrderVM>(item.APIData);
                        item.EntityNumber = wo != null ? wo.WONumber : string.Empty;
                        break;
                    case EntityType.ServiceRequest:
                        ServiceRequestDTO serviceRequest = await this.sqlDatabase.Table<ServiceRequestDTO>().Where(t => t.SRID == item.EntityID).FirstOrDefaultAsync();
                        item.EntityNumber = serviceRequest != null ? serviceRequest.SRNumber : string.Empty;
                        break;
                    default:
                        break;
                }
            }
            return item;
        }

		/// <summary>
		/// Returns the temporary ID given to the row, or 0 when none was generated. For example,
		/// ASSET_UPDATE contains no "add", so it returns 0. ASSET_COMPLETE stores childEntityID as
		/// TempID but still returns 0. Enum.Parse throws for a name that is not an EntityType or
		/// RequestType member.
		/// </summary>
		public async Task<int> SaveToQueue(int? entityID, string entityType, string requestType, string api, ProcessType processType, int? childEntityID = null, byte[] attachmentContent = null, string apiData = null)
		{
			try
			{
				int nextNum = 0;
				var data = this.sqlDatabase.Table<QueueDTO>();
				EntityType @entityTypeEnum = (EntityType)Enum.Parse(typeof(EntityType), entityType);
				RequestType @requestTypeEnum = (RequestType)Enum.Parse(typeof(RequestType), requestType);

				QueueDTO queueData = new QueueDTO();
				queueData.EntityID = entityID;
				queueData.API = api;
				queueData.EntityType = @entityTypeEnum;
				queueData.RequestType = @requestTypeEnum;
				queueData.Status = Status.Pending;
				queueData.APIData = apiData;
				queueData.AttachmentContent = attachmentContent;
				queueData.ProcessType = processType;
                queueData.CreatedDate = DateTime.Now;


				// The match is on the enum name, case-insensitively. ADD, ASSET_ADD,
				// METERREADING_ADD, ATTACHMENT_IMG_ADD and similar names all get a temporary ID,
				// as does WO_FROM_SR for a work order.
				if (processType.ToString().IndexOf("add", StringComparison.OrdinalIgnoreCase) > -1 || (entityTypeEnum == EntityType.WorkOrder && processType.ToString().IndexOf("wo_from_sr", StringComparison.OrdinalIgnoreCase) > -1))
				{
					nextNum = await GetNextRandomID(processType, entityTypeEnum);
					queueData.TempID = nextNum;
				}


				// For ASSET_COMPLETE the given child ID becomes TempID, replacing any generated
				// one.
				if (processType == ProcessType.ASSET_COMPLETE && childEntityID != null)
				{
					queueData.TempID = childEntityID;
				}


				// Runs after TempID is set but before the insert, so SetEntityNumber sees the
				// final EntityID, ProcessType and payload.
				queueData = await SetEntityNumber(queueData);


				// A non-creating call on a child (for example an update of an asset added offline)
				// is tied to the queued add whose TempID equals childEntityID. UpdateChildEntity
				// later finds it through ParentQueueID. The name test runs on the loaded rows, not
				// in the SQL query; with several matches, the first in list order wins.
				if (childEntityID != null && processType.ToString().IndexOf("add", StringComparison.OrdinalIgnoreCase) == -1)
				{
					var record = (await this.sqlDatabase.Table<QueueDTO>().Where(t => t.TempID == childEntityID).ToListAsync())
									  .FirstOrDefault(t => t.ProcessType.ToString().IndexOf("add", StringComparison.OrdinalIgnoreCase) > -1);

					if (record != null)
					{
						queueData.ParentQueueID = record.ID;
					}
				}
				await this.sqlDatabase.InsertAsync(queueData);
				return nextNum;
			}
			catch (Exception e)
			{
				throw;
			}

		}

		/// <summary>
		/// Missing IDs are ignored rather than raising an error.
		/// </summary>
		public async Task DeleteItem(int id)
		{
			try
			{
				QueueDTO item = await this.sqlDatabase.Table<QueueDTO>().Where(a => a.ID == id).FirstOrDefaultAsync();
				if (item != null)
				{
					await this.sqlDatabase.DeleteAsync(item);
				}
			}
			catch (Exception e)
			{
				throw;
			}
		}

        /// <summary>
        /// Removes only the first row with this TempID; any others with the same value remain.
        /// </summary>
        public async Task DeleteItemByTempId(int TempId)
        {
            try
            {
                QueueDTO item = await this.sqlDatabase.Table<QueueDTO>().Where(a => a.TempID == TempId).FirstOrDefaultAsync();
                if (item != null)
                {
                    await this.sqlDatabase.DeleteAsync(item);
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }


		/// <summary>
		/// Draws a non-negative random int and redraws recursively while it is already used as a
		/// queue TempID. For ADD and WO_FROM_SR it also redraws when the number is already a key in
		/// the target entity table. The temporary ID is later used to find that local row, so it
		/// must not collide with an existing one.
		/// </summary>
		private async Task<int> GetNextRandomID(ProcessType processType, EntityType entityType)
		{
			Random rnd = new Random();
			int nextNum = rnd.Next();

			if (await this.sqlDatabase.Table<QueueDTO>().Where(t => t.TempID == nextNum).CountAsync() > 0)
			{
				nextNum = await GetNextRandomID(processType, entityType);
			}


			if (processType == ProcessType.ADD || processType == ProcessType.WO_FROM_SR)
			{
				int count = 0;
				switch (entityType)
				{
					case EntityType.WorkOrder:
						count = await this.sqlDatabase.Table<WorkOrderDTO>().Where(t => t.WOID == nextNum).CountAsync();
						break;
					case EntityType.ServiceRequest:
						count = await this.sqlDatabase.Table<ServiceRequestDTO>().Where(t => t.SRID == nextNum).CountAsync();
						break;
					case EntityType.Inspection:
						count = await this.sqlDatabase.Table<InspectionDTO>().Where(t => t.InspectionID == nextNum).CountAsync();
						break;
					case EntityType.AssetInventory:
						count = await this.sqlDatabase.Table<AssetDTO>().Where(t => t.AssetID == nextNum).CountAsync();
						break;
					default:
						break;
				}

				if (count > 0)
				{
					nextNum = await GetNextRandomID(processType, entityType);
				}
			}
			return nextNum;
		}
		/// <summary>
		/// Called after the server accepts a queued create. It uses result.LastInsertedID and
		/// result.UpdatedNumber to replace the temporary ID, in four steps. First it re-keys the
		/// local entity row. Then it collects pending queue rows that reference the temporary ID.
		/// Next it rewrites their API path placeholders. Last it rewrites their JSON fields and
		/// saves each row.
		/// </summary>
		public async Task UpdateEntity(QueueDTO item, IQueueEntity result)
		{

			try
			{
				switch (item.EntityType)
				{
                    case EntityType.WorkOrder:
                        // The local row was stored under the temporary ID, so it is found by
                        // TempID and its key is changed to the server ID.
                        WorkOrderDTO wo = await this.sqlDatabase.Table<WorkOrderDTO>().Where(a => a.WOID == item.TempID).FirstOrDefaultAsync();
                        if (wo != null)
                        {
                            wo.WOID = result.LastInsertedID;
                            await this.sqlDatabase.UpdateAsync(wo);
                        }
                        break;
                    case EntityType.ServiceRequest:
						ServiceRequestDTO sr = await this.sqlDatabase.Table<ServiceRequestDTO>().Where(a => a.SRID == item.TempID).FirstOrDefaultAsync();
						if (sr != null)
						{
							sr.SRID = result.LastInsertedID;
							await this.sqlDatabase.UpdateAsync(sr);
						}
						break;
                    case EntityType.Inspection:
                        InspectionDTO insp = await this.sqlDatabase.Table<InspectionDTO>().Where(a => a.InspectionID == item.TempID).FirstOrDefaultAsync();
                        if (insp != null)
                        {
                            insp.InspectionID = result.LastInsertedID;
                            await this.sqlDatabase.UpdateAsync(insp);
                        }
                        break;
                    case EntityType.AssetInventory:
						AssetDTO asset = await this.sqlDatabase.Table<AssetDTO>().Where(a => a.AssetID == item.TempID).FirstOrDefaultAsync();
						if (asset != null)
						{
							asset.AssetID = result.LastInsertedID;
							await this.sqlDatabase.UpdateAsync(asset);
						}
						break;
					default:
						break;
				}

				// Any pending row whose EntityID is the temporary ID is gathered, whatever its
				// entity type.
				var queueItems = await this.sqlDatabase.Table<QueueDTO>().Where(a => a.EntityID == item.TempID && a.Status == Status.Pending).ToListAsync();

                Expression<Func<QueueDTO, bool>> exp = null;
                // Cross-type pairs are added by process type and status, without checking
                // EntityID. For a service request add, only pending WO_FROM_SR work order items
                // whose payload holds the temporary SRID are added, and for a work order only
                // the pending WO_FROM_INS items whose WOIds hold its temporary ID; a work order's
                // WO_FROM_SR sync adds every pending WO_FROM_SR service request item.
                if (item.EntityType == EntityType.ServiceRequest && item.ProcessType == ProcessType.ADD)
                {
                    // Both forms require a delimiter after the number, so a temporary ID of 12
                    // does not match "SRID":123, in a payload.
                    string srKeyComma = "\"SRID\":" + item.TempID + ",";
                    string srKeyBrace = "\"SRID\":" + item.TempID + "}";
                    exp = a => a.ProcessType == ProcessType.WO_FROM_SR &&
                                               a.EntityType == EntityType.WorkOrder && a.Status == Status.Pending &&
                                               (a.APIData.Contains(srKeyComma) || a.APIData.Contains(srKeyBrace));
                }
                else if (item.EntityType == EntityType.WorkOrder && item.ProcessType == ProcessType.WO_FROM_SR)
                {
                    exp = a => a.ProcessType == ProcessType.WO_FROM_SR &&
                               a.EntityType == EntityType.ServiceRequest && a.Status == Status.Pending;
                }

                if (exp != null)
                {
                    var otherItems = await this.sqlDatabase.Table<QueueDTO>().Where(exp).ToListAsync();
                    queueItems.AddRange(otherItems);
                }

                if (item.EntityType == EntityType.WorkOrder)
                {
                    Expression<Func<QueueDTO, bool>> exp1 = null;

                    // Matches only a one-element array holding exactly this temporary ID, e.g.
                    // "WOIds":[12] but not "WOIds":[12,40].
                    string woKey = "\"WOIds\":[" + item.TempID + "]";
                    exp1 = a => a.ProcessType == ProcessType.WO_FROM_INS
                                && a.EntityType == EntityType.Inspection
                                && a.Status == Status.Pending
                                && a.APIData.Contains(woKey);

                    if (exp1 != null)
                    {
                        var otherItems = await this.sqlDatabase.Table<QueueDTO>().Where(exp1).ToListAsync();
                        queueItems.AddRange(otherItems);
                    }
                }
				foreach (var queueItem in queueItems)
				{
					// Cross-type rows keep their own EntityID; only their payload fields are
					// rewritten below.
					if (queueItem.EntityType == item.EntityType)
					{
						queueItem.EntityID = result.LastInsertedID;
					}

					// The placeholder is filled from the row's EntityID. That ID is already the
					// new server ID for same-type rows, but unchanged for cross-type rows.
					switch (queueItem.ProcessType)
					{
						case ProcessType.RESOURCE_ADD:
							queueItem.API = queueItem.API.Replace("{SRID}", queueItem.EntityID.ToString());
							break;
						case ProcessType.ATTACHMENT_IMG_ADD:
						case ProcessType.COMMENT_ADD:
							queueItem.API = queueItem.API.Replace("{EntityID}", queueItem.EntityID.ToString());
							break;
						case ProcessType.ASSET_ADD:
						case ProcessType.PART_ADD:
						case ProcessType.MISCCOST_ADD:
						case ProcessType.METERREADING_ADD:
							queueItem.API = queueItem.API.Replace("{WOID}", queueItem.EntityID.ToString());
							break;
					}

					// Keys are quoted JSON property names and values start with the colon, because
					// UpdateAPIData keeps each matched segment only up to its first colon and
					// appends the value.
					var srchRplcStrDict = new Dictionary<string, string>();

					switch (queueItem.ProcessType)
					{
						case ProcessType.UPDATE:
						case ProcessType.ASSET_UPDATE:
						case ProcessType.RESOURCE_ADD:
						case ProcessType.RESOURCE_UPDATE:
						case ProcessType.PART_ADD:
						case ProcessType.WO_FROM_SR:
						case ProcessType.WO_FROM_INS:
                        case ProcessType.METERREADING_ADD:
							switch (item.EntityType)
							{
								case EntityType.WorkOrder:
									// "WOID" with its quotes does not occur inside "WOIds", so
									// these two keys rewrite different segments. The WOIds value
									// carries the closing bracket and brace, because the whole
									// segment after the colon is replaced.
									srchRplcStrDict.Add("\"WOID\"", ":" + result.LastInsertedID.ToString());
									srchRplcStrDict.Add("\"WONumber\"", ":\"" + result.UpdatedNumber + "\"");
									srchRplcStrDict.Add("\"WOIds\"", ":[" + result.LastInsertedID.ToString() +"]}");
									break;
								case EntityType.ServiceRequest:
									srchRplcStrDict.Add("\"SRID\"", ":" + result.LastInsertedID.ToString());
									srchRplcStrDict.Add("\"SRNumber\"", ":\"" + result.UpdatedNumber + "\"");
									break;
                                case EntityType.Inspection:
                                    srchRplcStrDict.Add("\"TestId\"", ":" + result.LastInsertedID.ToString());
                                    srchRplcStrDict.Add("\"InspectionID\"", ":" + result.LastInsertedID.ToString());
                                    srchRplcStrDict.Add("\"InspectionNumber\"", ":\"" + result.UpdatedNumber + "\"");
                                    break;
                                case EntityType.AssetInventory:
									srchRplcStrDict.Add("\"AssetID\"", ":" + result.LastInsertedID.ToString());
									srchRplcStrDict.Add("\"AssetNumber\"", ":\"" + result.UpdatedNumber + "\"");
									break;
							}
							break;
						// Misc cost payloads name the field EntityID, while attachments and
						// comments below use EntityId; matching is case-sensitive.
						case ProcessType.MISCCOST_ADD:
							srchRplcStrDict.Add("\"EntityID\"", ":" + result.LastInsertedID.ToString());
							break;
						case ProcessType.ATTACHMENT_IMG_ADD:
						case ProcessType.ATTACHMENT_URL_ADD:
						case ProcessType.COMMENT_ADD:
							srchRplcStrDict.Add("\"EntityId\"", ":" + result.LastInsertedID.ToString());
							break;
						default:
							break;
					}

					queueItem.APIData = UpdateAPIData(srchRplcStrDict, queueItem.APIData);
					await this.sqlDatabase.UpdateAsync(queueItem);
				}
			}
			catch (Exception e)
			{
				throw;
			}
		}


		/// <summary>
		/// Applies each key in turn to comma-separated segments of the payload. Each segment
		/// containing the key is cut at its first colon and the value is appended. For example,
		/// {"SRID":123 with key "SRID" and value :456 becomes {"SRID":456, and the segments are
		/// rejoined with commas. A comma inside a string value splits that value across segments,
		/// but the rejoin restores it.
		/// </summary>
		private string UpdateAPIData(Dictionary<string, string> srchRplcStrDict, string apiData)
		{
			foreach (var item in srchRplcStrDict)
			{
				String[] apiDataSplitArr = apiData.Split(',').ToArray();
				for (int i = 0; i < apiDataSplitArr.Length; i++)
				{
					if (apiDataSplitArr[i].IndexOf(item.Key) > -1)
					{
						string name = apiDataSplitArr[i].Substring(0, apiDataSplitArr[i].IndexOf(":"));
						name += item.Value;
						apiDataSplitArr[i] = name;
					}
				}
				apiData = String.Join(",", apiDataSplitArr);
			}
			return apiData;
		}

		/// <summary>
		/// Called with the server ID of a queued add. It patches the pending rows linked to it
		/// through ParentQueueID by filling API placeholders and one JSON field per process type.
		/// </summary>
		public async Task UpdateChildEntity(QueueDTO item, int lastInsertedID)
		{
			try
			{
				var queueItems = await this.sqlDatabase.Table<QueueDTO>().Where(a => a.ParentQueueID == item.ID && a.Status == Status.Pending).ToListAsync();
				foreach (var queueItem in queueItems)
				{

					switch (queueItem.ProcessType)
					{
						case ProcessType.ASSET_COMPLETE:
							queueItem.API = queueItem.API.Replace("{WOAssetID}", lastInsertedID.ToString());
							break;
						case ProcessType.RESOURCE_UPDATE:
							queueItem.API = queueItem.API.Replace("{SRResourceID}", lastInsertedID.ToString());
							break;
					}

					string searchString = string.Empty;
					string replaceStr = ":" + lastInsertedID.ToString();
					switch (queueItem.ProcessType)
					{
						case ProcessType.ASSET_UPDATE:
							// An asset update on any type other than a work order leaves
							// searchString empty, so its payload is not changed.
							searchString = queueItem.EntityType == EntityType.WorkOrder ? "\"WOAssetID\"" : string.Empty;
							break;
						case ProcessType.RESOURCE_UPDATE:
							searchString = queueItem.EntityType == EntityType.WorkOrder ? "\"WOResourceID\"" : queueItem.EntityType == EntityType.ServiceRequest ? "\"SRResourceID\"" : string.Empty;
							break;
						case ProcessType.WO_FROM_INS:
							searchString = "\"WOIds\"";
							break;
					}

					// Same segment rewrite as UpdateAPIData for a single key. For example,
					// "WOAssetID":-5 becomes "WOAssetID":88 when lastInsertedID is 88.
					if (!string.IsNullOrEmpty(searchString))
					{
						String[] apiDataSplitArr = queueItem.APIData.Split(',').ToArray();
						for (int i = 0; i < apiDataSplitArr.Length; i++)
						{
							if (apiDataSplitArr[i].IndexOf(searchString) > -1)
							{
								string name = apiDataSplitArr[i].Substring(0, apiDataSplitArr[i].IndexOf(":"));
								name += replaceStr;
								apiDataSplitArr[i] = name;
							}
						}
						queueItem.APIData = String.Join(",", apiDataSplitArr);
					}

					await this.sqlDatabase.UpdateAsync(queueItem);
				}
			}
			catch (Exception e)
			{
				throw;
			}
		}

		/// <summary>
		/// Removes the local entity row keyed by the row's TempID. Condition assessments,
		/// warehouses and any other type have no such row here, so nothing is deleted for them.
		/// </summary>
		public async Task DeleteEntity(QueueDTO item)
		{
			try
			{
				switch (item.EntityType)
				{
                    case EntityType.WorkOrder:
                        WorkOrderDTO ent = await this.sqlDatabase.Table<WorkOrderDTO>().Where(w => w.WOID == item.TempID).FirstOrDefaultAsync();
                        if (ent != null)
                        {
                            await this.sqlDatabase.DeleteAsync(ent);
                        }
                        break;
                    case EntityType.ServiceRequest:
						var sr = await this.sqlDatabase.Table<ServiceRequestDTO>().Where(s => s.SRID == item.TempID).FirstOrDefaultAsync();
						if (sr != null)
						{
							await this.sqlDatabase.DeleteAsync(sr);
						}
						break;
                    case EntityType.Inspection:
                        var insp = await this.sqlDatabase.Table<InspectionDTO>().Where(s => s.InspectionID == item.TempID).FirstOrDefaultAsync();
                        if (insp != null)
                        {
                            await this.sqlDatabase.DeleteAsync(insp);
                        }
                        break;
                    case EntityType.AssetInventory:
						var asset = await this.sqlDatabase.Table<AssetDTO>().Where(s => s.AssetID == item.TempID).FirstOrDefaultAsync();
						if (asset != null)
						{
							await this.sqlDatabase.DeleteAsync(asset);
						}
						break;
                    case EntityType.ConditionAssessment:
                    case EntityType.Warehouse:
                    default:
						break;
				}
			}
			catch (Exception e)
			{
				throw;
			}
		}

		/// <summary>
		/// Writes back the whole row by its primary key, for example after a status change.
		/// </summary>
		public async Task UpdateAsync(QueueDTO item)
		{
			try
			{
				await this.sqlDatabase.UpdateAsync(item);
			}
			catch (Exception e)
			{
				throw;
			}
		}
		#endregion

    }
}
