/*
 * Answers the app's lookup queries. Most methods read a list from the shared Config.MasterLookups
 * object, filter it with an optional predicate, department, domain or active flag, sort it, and
 * map it to LookupVM or TreeVM through LookupMappers. Others call ApiService endpoints when
 * online, or LookupRepository when Config.IS_OFFLINE is set. FetchMasterLookups fills
 * Config.MasterLookups, either as a whole at startup or piecemeal by requesting only the
 * properties that are still null or empty. LoadLookups and the Load methods pull data from the API
 * and pass it to the repository. The synchronous readers expect Config.MasterLookups to be filled
 * first, and many of them use its collections without a null check.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using WelveVo.Models;
using WelveVo.Models.Common;
using Newtonsoft.Json;
using System.Threading.Tasks;
using WelveVo.Mappers;
using WelveVo.Repository;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using WelveVo.Helpers.Filters;
using System.Linq.Expressions;
using WelveVo.Entities;
using System.Runtime.CompilerServices;
using WelveVo.Models.GIS;
using WelveVo.Helpers.Extensions;
using Newtonsoft.Json.Linq;
using Net = System.Net.Http;
using WelveVo.Models.Agreement;

namespace WelveVo.Services
{
	/// <summary>
	/// One shared instance is exposed through Instance. The public constructor still allows more
	/// instances, and each one takes ApiService.Instance and LookupRepository.Instance when it is
	/// built.
	/// </summary>
	public class LookupService
	{
		/// <summary>
		/// Holds the instance that the Instance getter creates on first access and returns on every
		/// later access.
		/// </summary>
		private static LookupService _Instance;
		private LookupRepository lookupRepository;
		private ApiService apiService;

		public static LookupService Instance
		{

			get
			{
				if (_Instance == null)
					_Instance = new LookupService();
				return _Instance;
			}
		}

		public LookupService()
		{
			this.apiService = ApiService.Instance;
			this.lookupRepository = LookupRepository.Instance;
		}

		#region GetAppVersion
		/// <summary>
		/// Builds the version URL from deviceType and platform and returns the string the server
		/// sends back.
		/// </summary>
		public async Task<string> GetAppVersion(string platform, string deviceType)
		{
			try
			{
				var apiUrl = string.Empty;

				// Only "Tablet" and "Phone" choose a path. For any other deviceType, apiUrl stays
				// empty, so the request path is the platform value alone.
				switch (deviceType)
				{
					case "Tablet":
						apiUrl = "/api/mobile/LookUps/AppVersion/";
						break;
					case "Phone":
						apiUrl = "/api/mobile/LookUps/Phone/AppVersion/";
						break;
				}

				// For example, deviceType "Phone" with platform "Android" requests
				// "/api/mobile/LookUps/Phone/AppVersion/Android".
				return await this.apiService.GetAsync<string>(apiUrl + platform);
			}
			catch (Exception)
			{
				throw;
			}

		}

		#endregion

		#region FetchDomains
		/// <summary>
		/// Fetches the domain list straight from the API. It does not read or write
		/// Config.MasterLookups, and it passes on any failure.
		/// </summary>
		public async Task<List<DomainVM>> FetchDomains()
		{
			try
			{
				return await this.apiService.GetAsync<List<DomainVM>>("/api/mobile/LookUps/domains");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion

		#region FetchLanguages
		/// <summary>
		/// Fetches the language list from the API with no caching.
		/// </summary>
		public async Task<List<LanguageVM>> FetchLanguages()
		{
			try
			{
				return await this.apiService.GetAsync<List<LanguageVM>>("/api/mobile/LookUps/languages");
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region FetchAgreements
		/// <summary>
		/// Has three modes. When isGroupByVendor is true it wins over vendorID and gives one vendor
		/// entry per VendorID. Otherwise a vendorID of -1 means no filter, 0 selects agreements
		/// with no vendor, and any other value selects that vendor. It returns an empty list when
		/// Agreements is null.
		/// </summary>
		public List<LookupVM> FetchAgreements(bool isGroupByVendor = false, int vendorID = -1)
		{
			List<AgreementVM> agreementList = new List<AgreementVM>();
			List<LookupVM> lookupList = new List<LookupVM>();

			try
			{
				if (Config.MasterLookups.Agreements != null)
				{
					if (isGroupByVendor)
					{
						// Agreements with an empty Vendor name are dropped first. GroupBy keeps
						// groups in the order they first appear, and First takes the earliest
						// agreement in each. Agreements A(VendorID 1), B(1) and C(2) therefore map
						// to the vendor entries of A and C.
						foreach (AgreementVM vendor in Config.MasterLookups.Agreements.Where(p => !string.IsNullOrEmpty(p.Vendor)).GroupBy(p => p.VendorID).Select(g => g.First()).ToList())
						{
							lookupList.Add(LookupMappers.Map_AGREEMENTVM_VENDORLookupVM(vendor));
						}
					}
					else if (vendorID != -1)
					{
						// VendorID is nullable. The special value 0 is turned into a match on a
						// null VendorID, not on the number 0.
						var filteredAgreements = (vendorID == 0) ? Config.MasterLookups.Agreements.Where(p => p.VendorID == null).ToList() : Config.MasterLookups.Agreements.Where(p => p.VendorID == vendorID).ToList();

						foreach (AgreementVM agreement in filteredAgreements)
						{
							lookupList.Add(LookupMappers.Map_AGREEMENTVM_LookupVM(agreement));
						}
					}
					else
					{
						foreach (AgreementVM agreement in Config.MasterLookups.Agreements.ToList())
						{
							lookupList.Add(LookupMappers.Map_AGREEMENTVM_LookupVM(agreement));
						}
					}
				}
				return lookupList;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns a blank AgreementVM when no agreement list is loaded. It returns null when the
		/// list exists but no AgreementID matches.
		/// </summary>
		public AgreementVM GetAgreement(int agreementID)
		{
			try
			{
				AgreementVM returnAgreement = new AgreementVM();
				if (Config.MasterLookups.Agreements != null)
				{
					returnAgreement = Config.MasterLookups.Agreements.Where(p => p.AgreementID == agreementID).FirstOrDefault();
				}
				return returnAgreement;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// vendorID is checked before agreementID, so when both are given the agreementID is
		/// ignored. The vendorID values -1 and 0 mean the same as in FetchAgreements. Each branch
		/// returns a new list, and an empty list comes back when Agreements is null.
		/// </summary>
		public List<AgreementVM> FetchAgreementList(int vendorID = -1, int agreementID = 0)
		{
			try
			{
				List<AgreementVM> agreementList = new List<AgreementVM>();
				if (Config.MasterLookups.Agreements != null)
				{
					if (vendorID != -1)
					{
						agreementList = (vendorID == 0) ? Config.MasterLookups.Agreements.Where(p => !p.VendorID.HasValue).ToList() : Config.MasterLookups.Agreements.Where(p => p.VendorID == vendorID).ToList();
					}
					else if (agreementID != 0)
					{
						agreementList = Config.MasterLookups.Agreements.Where(p => p.AgreementID == agreementID).ToList();
					}
					else
					{
						agreementList = Config.MasterLookups.Agreements.ToList();
					}
				}

				return agreementList;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Refreshes only the Agreements property of Config.MasterLookups and leaves the other
		/// lookups as they are.
		/// </summary>
		public async Task RefreshLookupAgreements()
		{
			try
			{
				var agreementType = new string[] { "Agreements" };
				// The request body is a JSON array of property names, here the single name
				// "Agreements". FetchMasterLookups posts its lists to the same endpoint in the
				// same form.
				var agreementJSON = JsonConvert.SerializeObject(agreementType);

				var agreementRes = await apiService.PostAsync<MasterLookupVM>("/api/mobile/LookUps/Phone/Masterlookups/" + Config.DomainID, agreementJSON);

				// A null response keeps the current list. A response whose Agreements is null
				// replaces the list with null.
				if (agreementRes != null)
				{
					Config.MasterLookups.Agreements = agreementRes.Agreements;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region UpdateLanguage
		public async Task UpdateLanguage(string code)
		{
			try
			{
				// The server's answer replaces the stored "Token" preference, so later calls that
				// read "Token" use the value returned for the new language.
				Xamarin.Essentials.Preferences.Set("Token", await this.apiService.GetAsync<string>(string.Format("/api/authentication/change-language?languageCode={0}", code)));
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region Changelogs
		/// <summary>
		/// The boolean in the path is formatted by string interpolation as "False". For example,
		/// deviceType 2 requests "/api/LookUps/announcement/2/False".
		/// </summary>
		public async Task<AnnouncementVM> FetchAnnouncement(int deviceType)
		{
			try
			{
				return await apiService.GetAsync<AnnouncementVM>($"/api/LookUps/announcement/{deviceType}/{false}");
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region FetchMasterLookups
		/// <summary>
		/// At startup it replaces the whole lookup object and stores user settings in Preferences.
		/// Later calls with lookupTypes only fill the named properties that are still null or
		/// empty, and only when online. In every path the result is written back to
		/// Config.MasterLookups and returned.
		/// </summary>
		public async Task<MasterLookupVM> FetchMasterLookups(bool isStartupLoad, string[] lookupTypes = null)
		{
			try
			{
				var masterLookup = Config.MasterLookups;
				// A null lookupTypes becomes an empty array, so the Any calls below can run
				// without a null check.
				lookupTypes = lookupTypes == null ? new string[] { } : lookupTypes;

				// At startup the source depends on IS_OFFLINE: the repository's stored copy when
				// offline, or a GET for the current DomainID when online.
				if (isStartupLoad)
				{
					if (Config.IS_OFFLINE)
					{
						masterLookup = await this.lookupRepository.FetchOfflineLookups();
					}
					else
					{
						masterLookup = await apiService.GetAsync<MasterLookupVM>("/api/mobile/LookUps/Phone/Masterlookups/" + Config.DomainID);
					}

					Xamarin.Essentials.Preferences.Set("MaxUploadLimit", (masterLookup != null && masterLookup.MaxFileSize != 0) ? masterLookup.MaxFileSize : 0);

					// Each preference falls back to 0 or an empty string when masterLookup or its
					// LoggedInEmployee is null. This way a missing response leaves defined values
					// rather than throwing.
					Xamarin.Essentials.Preferences.Set("EmployeeID", (masterLookup != null && masterLookup.LoggedInEmployee != null) ? masterLookup.LoggedInEmployee.EmployeeID : 0);
					// Stores the first and last names joined by a single space.
					Xamarin.Essentials.Preferences.Set("EmployeeName", (masterLookup != null && masterLookup.LoggedInEmployee != null) ? masterLookup.LoggedInEmployee.FirstName + " " + masterLookup.LoggedInEmployee.LastName : string.Empty);
					Xamarin.Essentials.Preferences.Set("UserID", masterLookup != null ? masterLookup.UserId : 0);

					Xamarin.Essentials.Preferences.Set("MaxUploadLimit", masterLookup != null ? masterLookup.MaxFileSize : 0);

					// Passes null when masterLookup is null. SavePermissions then leaves the
					// stored permissions unchanged.
					SavePermissions(masterLookup?.Permissions);
				}
				else if (lookupTypes.Any() && !Config.IS_OFFLINE)
				{
					// Removes the names whose properties already hold data. A second call for the
					// same types therefore sends no request once they are filled.
					lookupTypes = CheckMasterLookups(lookupTypes);

					if (lookupTypes.Any())
					{
						// Posts only the missing names, for example ["Crews","Tasks"], and expects
						// a MasterLookupVM in which those properties are filled.
						var res = await apiService.PostAsync<MasterLookupVM>("/api/mobile/LookUps/Phone/Masterlookups/" + Config.DomainID, JsonConvert.SerializeObject(lookupTypes));

						if (res != null)
						{
							foreach (var param in lookupTypes)
							{
								// Properties are matched by name through reflection. A name that
								// is not a property of the response is skipped.
								var responseProperty = res.GetType().GetRuntimeProperty(param);

								if (responseProperty != null)
								{
									var responseValue = responseProperty.GetValue(res);

									// A null value in the response does not overwrite what the
									// shared object already holds.
									if (responseValue != null)
									{
										// masterLookup is the same object as Config.MasterLookups
										// here, so setting the property changes the shared lookups
										// in place.
										var masterLookupProperty = masterLookup.GetType().GetRuntimeProperty(param);

										if (masterLookupProperty != null)
										{
											// Both objects are of type MasterLookupVM, so the
											// property types are the same. Convert.ChangeType then
											// returns the value as it is, including list values
											// that do not implement IConvertible.
											masterLookupProperty.SetValue(masterLookup, Convert.ChangeType(responseValue, masterLookupProperty.PropertyType));
										}
									}
								}
							}
						}
					}
				}

				// At startup this replaces the shared object, which becomes null if the API or
				// repository returned null.
				Config.MasterLookups = masterLookup;

				return masterLookup;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region InspectionTypeLookups
		/// <summary>
		/// Applies the optional predicate to the cached inspection types, sorts them by
		/// InspectionType and maps them. It returns an empty list when none are loaded.
		/// </summary>
		public IList<LookupVM> GetInspectionTypes(Func<InspectionTypeVM, bool> predicate = null)
		{
			try
			{
				var typeList = new List<InspectionTypeVM>();

				if (Config.MasterLookups.InspectionTypes != null)
				{
					if (predicate == null)
					{
						typeList = Config.MasterLookups.InspectionTypes.ToList();
					}
					else
					{
						typeList = Config.MasterLookups.InspectionTypes.Where(predicate).ToList();
					}
				}
				return typeList.OrderBy(t => t.InspectionType).Select(LookupMappers.Map_InspectionTypeVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region AssesmentTypeLookups
		/// <summary>
		/// Works like GetInspectionTypes over AssesmentTypes and sorts by the AssesmentType text.
		/// </summary>
		public IList<LookupVM> GetAssesmentTypes(Func<AssesmentTypeVM, bool> predicate = null)
		{
			try
			{
				var typeList = new List<AssesmentTypeVM>();
				if (Config.MasterLookups.AssesmentTypes != null)
				{
					if (predicate == null)
					{
						typeList = Config.MasterLookups.AssesmentTypes.ToList();
					}
					else
					{
						typeList = Config.MasterLookups.AssesmentTypes.Where(predicate).ToList();
					}
				}

				return typeList.OrderBy(t => t.AssesmentType).Select(LookupMappers.Map_AssesmentTypeVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Returns the subset of the given names whose property on Config.MasterLookups is null or
		/// an empty generic list. Names that are not properties are dropped. For example,
		/// ["Crews","Foo","Tasks"] with Crews empty and Tasks filled gives ["Crews"].
		/// </summary>
		private string[] CheckMasterLookups(string[] lookups)
		{
			List<string> lookupTypes = new List<string>();
			var lookupInstance = Config.MasterLookups;

			foreach (var param in lookups)
			{
				var lookupProperty = lookupInstance.GetType().GetRuntimeProperty(param);

				if (lookupProperty != null)
				{
					var value = lookupProperty.GetValue(lookupInstance);

					if (value == null)
					{
						lookupTypes.Add(param);
					}
					else if (value is System.Collections.IList && value.GetType().IsConstructedGenericType && (value as System.Collections.IList).Count == 0)
					{
						lookupTypes.Add(param);
					}
				}

			}

			return lookupTypes.ToArray();
		}

		/// <summary>
		/// A null or empty dictionary leaves the stored "Permissions" preference as it was. A
		/// non-empty one replaces it with indented JSON of the form {"Module":{"Action":true}}.
		/// </summary>
		public void SavePermissions(IDictionary<string, Dictionary<string, bool>> permissions)
		{
			try
			{
				if (permissions != null)
				{
					if (permissions.Count > 0)
					{
						// Any earlier value is blanked first and then overwritten by the new JSON
						// in the next step.
						if (!string.IsNullOrEmpty(Xamarin.Essentials.Preferences.Get("Permissions", string.Empty)))
						{
							Xamarin.Essentials.Preferences.Set("Permissions", string.Empty);
						}

						string json = JsonConvert.SerializeObject(permissions, Newtonsoft.Json.Formatting.Indented);
						Xamarin.Essentials.Preferences.Set("Permissions", json);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<bool> AnnouncementViewed(AnnouncementVM announcementVM)
		{
			try
			{
				// The whole announcement is sent as JSON. The boolean the server returns is passed
				// to the caller.
				var json = JsonConvert.SerializeObject(announcementVM);
				return await apiService.PostAsync<bool>("/api/LookUps/announcement", json);
			}
			catch (Exception)
			{
				throw;
			}
		}

		#region FetchEntityCaptions
		/// <summary>
		/// Matches Entity exactly, including case. It returns an empty list when
		/// Config.MasterLookups is null but expects EntityCaptions to be set when it is not.
		/// </summary>
		public List<EntityCaptionVM> FetchEntityCaptions(string moduleName)
		{
			try
			{
				var captionList = new List<EntityCaptionVM>();

				if (Config.MasterLookups != null)
				{
					captionList = Config.MasterLookups.EntityCaptions.Where(t => t.Entity == moduleName).ToList();
				}

				return captionList;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetEntityCaption
		/// <summary>
		/// Never returns null. When no caption matches the module and field, or no lookups are
		/// loaded, the caller gets a blank EntityCaptionVM.
		/// </summary>
		public EntityCaptionVM GetEntityCaption(string moduleName, string fieldName)
		{
			try
			{
				EntityCaptionVM entityCaption = new EntityCaptionVM();

				if (Config.MasterLookups != null)
				{
					entityCaption = Config.MasterLookups.EntityCaptions.Where(t => t.Entity == moduleName && t.Field == fieldName).FirstOrDefault() ?? new EntityCaptionVM();
				}

				return entityCaption;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region FetchViewCaptions
		/// <summary>
		/// Returns every view caption, or those the predicate accepts, as a new list. The list is
		/// empty when no lookups are loaded.
		/// </summary>
		public List<ViewCaptionVM> FetchViewCaptions(Func<ViewCaptionVM, bool> predicate = null)
		{
			try
			{
				var captionList = new List<ViewCaptionVM>();

				if (Config.MasterLookups != null)
				{
					captionList = (predicate == null) ? Config.MasterLookups.ViewCaptions.ToList() : Config.MasterLookups.ViewCaptions.Where(predicate).ToList();
				}

				return captionList;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetParentClass
		/// <summary>
		/// Always reads from the repository, whatever IS_OFFLINE says.
		/// </summary>
		public async Task<ClassVM> GetParentClass(int classId)
		{
			try
			{
				return await lookupRepository.GetClass(classId);
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region FetchUniqueAssets
		/// <summary>
		/// Filters the cached ShapeFiles with the optional predicate, without sorting or mapping.
		/// </summary>
		public List<ShapeFileVM> FetchUniqueAssets(Func<ShapeFileVM, bool> predicate = null)
		{
			try
			{
				var list = new List<ShapeFileVM>();

				if (Config.MasterLookups != null)
				{
					list = (predicate == null) ? Config.MasterLookups.ShapeFiles.ToList() : Config.MasterLookups.ShapeFiles.Where(predicate).ToList();
				}

				return list;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetWarehouses
		/// <summary>
		/// Sorts warehouses by SortOrder before mapping. GetWarehouse further down returns the same
		/// list.
		/// </summary>
		public List<LookupVM> GetWarehouses()
		{
			try
			{
				var warehouseList = new List<WarehouseVM>();
				if (Config.MasterLookups.Warehouses != null)
				{
					warehouseList = Config.MasterLookups.Warehouses.OrderBy(t => t.SortOrder).ToList();
				}

				return warehouseList.Select(LookupMappers.Map_WarehouseVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}//GetWarehouses
		#endregion

		#region GetCompanyOption
		/// <summary>
		/// Returns an empty string when the key is absent or no lookups are loaded. The dictionary
		/// must not be null once lookups exist.
		/// </summary>
		public string GetCompanyOption(string key)
		{
			try
			{
				string option = string.Empty;
				if (Config.MasterLookups != null && Config.MasterLookups.CompanyOptions.ContainsKey(key))
				{
					option = Config.MasterLookups.CompanyOptions[key];
				}

				return option;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetMapOption
		/// <summary>
		/// MapOptions is serialized to JSON and read back as a string dictionary. Its JSON property
		/// names become the keys, so the lookup works whatever type MapOptions has. A missing key
		/// gives an empty string.
		/// </summary>
		public string GetMapOption(string key)
		{
			try
			{
				string option = string.Empty;
				if (Config.MasterLookups != null)
				{
					var deserializedMapOption = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(Config.MasterLookups.MapOptions));

					if (deserializedMapOption.ContainsKey(key))
					{
						option = deserializedMapOption[key];
					}
				}

				return option;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetQuarevikObject
		/// <summary>
		/// Compares each ObjectName against objectName after RemoveWhiteSpaces has been applied to
		/// it. It returns null when nothing matches.
		/// </summary>
		public QuarevikObjectVM GetQuarevikObject(string objectName)
		{
			try
			{
				return Config.MasterLookups.QuarevikObjects.FirstOrDefault(t => t.ObjectName == objectName.RemoveWhiteSpaces());
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetEmployee
		/// <summary>
		/// Sorts by FullName after the optional predicate. Inactive employees are kept unless the
		/// predicate removes them.
		/// </summary>
		public IList<EmployeeVM> GetEmployee(Func<EmployeeVM, bool> predicate = null)
		{
			try
			{
				var employeeList = new List<EmployeeVM>();
				if (predicate == null)
				{
					employeeList = Config.MasterLookups.Employees.ToList();
				}
				else
				{
					employeeList = Config.MasterLookups.Employees.Where(predicate).ToList();
				}
				return employeeList.OrderBy(e => e.FullName).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}//GetEmployee
		#endregion

		#region GetLeadByCrew
		/// <summary>
		/// Goes from the crew to its LeadID and then to an active employee with that ID. It returns
		/// null when the crew is missing, has no lead, or the lead is inactive or absent.
		/// </summary>
		public EmployeeVM GetLeadByCrew(int crewID)
		{
			try
			{
				var crew = Config.MasterLookups.Crews.FirstOrDefault(r => r.CrewID == crewID);
				if (crew != null)
				{
					if (crew.LeadID != null)
					{
						return Config.MasterLookups.Employees.FirstOrDefault(r => r.IsActive == true && r.EmployeeID == crew.LeadID.Value);
					}
				}
				return null;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetLeadSupervisorByCrew
		/// <summary>
		/// Offline the crew comes from the repository, online from the cached Crews list. Null
		/// means no crew with that ID.
		/// </summary>
		public async Task<CrewVM> GetLeadSupervisorByCrew(int crewID)
		{
			try
			{
				CrewVM returnObj = null;

				if (Config.IS_OFFLINE)
				{
					returnObj = await lookupRepository.GetLeadSupervisorByCrew(crewID);
				}
				else
				{
					returnObj = Config.MasterLookups.Crews.FirstOrDefault(r => r.CrewID == crewID);
				}

				return returnObj;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetSupervisorByLead
		/// <summary>
		/// Finds the employee with leadID, whether active or not, and returns that employee's
		/// supervisor only if the supervisor is active. Otherwise it returns null.
		/// </summary>
		public EmployeeVM GetSupervisorByLead(int leadID)
		{
			try
			{
				var employee = Config.MasterLookups.Employees.FirstOrDefault(r => r.EmployeeID == leadID);
				if (employee != null)
				{
					if (employee.SupervisorID != null)
					{
						return Config.MasterLookups.Employees.FirstOrDefault(r => r.IsActive == true && r.EmployeeID == employee.SupervisorID.Value);
					}
				}
				return null;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetEmployeeLookupVM
		/// <summary>
		/// Maps each selected employee with an empty prefix and sorts the result by the mapped
		/// Text.
		/// </summary>
		public IList<LookupVM> GetEmployeeLookupVM(Func<EmployeeVM, bool> predicate = null)
		{
			try
			{
				var employeeList = new List<EmployeeVM>();
				var lookupList = new List<LookupVM>();

				if (predicate == null)
				{
					employeeList = Config.MasterLookups.Employees.ToList();
				}
				else
				{
					employeeList = Config.MasterLookups.Employees.Where(predicate).ToList();
				}

				foreach (EmployeeVM employee in employeeList)
				{
					lookupList.Add(LookupMappers.Map_EmployeeVM_LookupVM(employee, ""));
				}

				return lookupList.OrderBy(e => e.Text).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Returns active resource employees of the current preference domain who belong to the
		/// given department, to its parent, or to no division at all.
		/// </summary>
		public IList<LookupVM> GetEmployeeLookupVM(int departmentID)
		{
			try
			{
				int domainID = Xamarin.Essentials.Preferences.Get("DomainID", 0);

				// The helper returns the department only when it is active and belongs to the
				// domain stored in Preferences. Otherwise it returns an empty list.
				var list = GetDepartmentHierarchy(departmentID);
				var divisionID = list?.FirstOrDefault()?.DepartmentID;
				// deptID is the department's parent when it has one, and otherwise departmentID
				// itself. For example, department 5 with parent 2 gives divisionID 5 and deptID 2.
				var deptID = (list != null && list.FirstOrDefault() != null) ? list.FirstOrDefault().ParentDepartmentID.HasValue ? list.FirstOrDefault().ParentDepartmentID.Value : departmentID : departmentID;

				// With divisionID 5 and deptID 2, an employee matches through ParentDivisionID 2,
				// DivisionID 5, or both division fields null. If department 5 was not found,
				// divisionID is null, so every employee with a null DivisionID also matches.
				return Config.MasterLookups.Employees.Where(e => e.IsActive == true && e.DomainID == domainID && e.IsResource).Where(e => e.ParentDivisionID == deptID || e.DivisionID == divisionID || (e.DivisionID == null && e.ParentDivisionID == null)).Select(r => LookupMappers.Map_EmployeeVM_LookupVM(r, "")).OrderBy(e => e.Text).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns a list with at most one department. It is empty when departmentID is 0 or less,
		/// or when no active department with that ID exists in the preference domain.
		/// </summary>
		private List<DepartmentVM> GetDepartmentHierarchy(int departmentID)
		{
			List<DepartmentVM> list = new List<DepartmentVM> { };
			if (departmentID > 0)
			{
				int domainID = Xamarin.Essentials.Preferences.Get("DomainID", 0);
				var department = Config.MasterLookups.Departments.Where(c => c.IsActive == true && c.DepartmentID == departmentID && c.DomainID == domainID).FirstOrDefault();

				if (department != null)
				{
					list.Add(department);
				}
			}
			return list;
		}

		#region GetEquipmentLookupVM
		/// <summary>
		/// Maps first and then sorts by the mapped Text. It does not filter by active state.
		/// </summary>
		public IList<LookupVM> GetEquipmentLookupVM(Func<EquipmentVM, bool> predicate = null)
		{
			try
			{
				var equipmentList = new List<EquipmentVM>();
				var lookupList = new List<LookupVM>();

				if (predicate == null)
				{
					equipmentList = Config.MasterLookups.Equipments.ToList();
				}
				else
				{
					equipmentList = Config.MasterLookups.Equipments.Where(predicate).ToList();
				}

				return equipmentList.Select(LookupMappers.Map_EquipmentVM_LookupVM).OrderBy(v => v.Text).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Uses the same department derivation as the employee overload but has no active filter.
		/// Equipment matches when its ParentDivisionID equals deptID or divisionID, or when both
		/// its division fields are null. Department 5 with parent 2 matches ParentDivisionID 2 or
		/// 5.
		/// </summary>
		public IList<LookupVM> GetEquipmentLookupVM(int departmentID)
		{
			try
			{
				int domainID = Xamarin.Essentials.Preferences.Get("DomainID", 0);

				var list = GetDepartmentHierarchy(departmentID);
				var divisionID = list?.FirstOrDefault()?.DepartmentID;
				var deptID = (list != null && list.FirstOrDefault() != null) ? list.FirstOrDefault().ParentDepartmentID.HasValue ? list.FirstOrDefault().ParentDepartmentID.Value : departmentID : departmentID;

				return Config.MasterLookups.Equipments.Where(e => e.DomainID == domainID).Where(e => e.ParentDivisionID == deptID || e.ParentDivisionID == divisionID || (e.DivisionID == null && e.ParentDivisionID == null)).Select(LookupMappers.Map_EquipmentVM_LookupVM).OrderBy(e => e.Text).ToList();

			}
			catch (Exception)
			{
				throw;
			}
		}

		#region GetVendorContractor
		/// <summary>
		/// Maps the selected vendors and then sorts them by the mapped Text.
		/// </summary>
		public IList<LookupVM> GetVendorContractor(Func<VendorContractorVM, bool> predicate = null)
		{
			try
			{
				var vendorContractorList = new List<VendorContractorVM>();
				var lookupList = new List<LookupVM>();

				if (predicate == null)
				{
					vendorContractorList = Config.MasterLookups.Vendors.ToList();
				}
				else
				{
					vendorContractorList = Config.MasterLookups.Vendors.Where(predicate).ToList();
				}
				return vendorContractorList.Select(LookupMappers.Map_VendorContractorVM_LookupVM).OrderBy(v => v.Text).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns the selected VendorContractorVM items themselves, sorted by VendorName, without
		/// mapping.
		/// </summary>
		public IList<VendorContractorVM> GetVendor(Func<VendorContractorVM, bool> predicate = null)
		{
			try
			{
				var vendorContractorList = new List<VendorContractorVM>();
				if (predicate == null)
				{
					vendorContractorList = Config.MasterLookups.Vendors.ToList();
				}
				else
				{
					vendorContractorList = Config.MasterLookups.Vendors.Where(predicate).ToList();
				}
				return vendorContractorList.OrderBy(v => v.VendorName).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetVendorContractorLookupVM
		/// <summary>
		/// Filters by exact VendorType and the preference domain. It then applies the same
		/// department rule as GetEmployeeLookupVM(int): the parent department, the department
		/// itself as DivisionID, or no division.
		/// </summary>
		public IList<LookupVM> GetVendorContractorLookupVM(string type, int departmentID)
		{
			try
			{
				int domainID = Xamarin.Essentials.Preferences.Get("DomainID", 0);

				var list = GetDepartmentHierarchy(departmentID);
				var divisionID = list?.FirstOrDefault()?.DepartmentID;
				var deptID = (list != null && list.FirstOrDefault() != null) ? list.FirstOrDefault().ParentDepartmentID.HasValue ? list.FirstOrDefault().ParentDepartmentID.Value : departmentID : departmentID;

				var vendorList = Config.MasterLookups.Vendors.Where(e => e.VendorType == type).Where(t => t.DomainID == domainID).ToList();
				vendorList = vendorList.Where(e => e.ParentDivisionID == deptID || e.DivisionID == divisionID || (e.DivisionID == null && e.ParentDivisionID == null)).ToList();
				return vendorList.Select(LookupMappers.Map_VendorContractorVM_LookupVM).OrderBy(v => v.Text).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetPayTypes
		/// <summary>
		/// Offline the repository filters by type. Online the cached PayTypes are matched on
		/// PayTypeModule. Both results are sorted by SortOrder.
		/// </summary>
		public async Task<IList<PayTypeMasterVM>> GetPayTypes(string type)
		{
			try
			{
				IList<PayTypeMasterVM> payTypeList;

				if (Config.IS_OFFLINE)
				{
					payTypeList = await lookupRepository.GetPayTypes(type);
				}
				else
				{
					payTypeList = Config.MasterLookups.PayTypes.Where(t => t.PayTypeModule == type).ToList();
				}

				return payTypeList.OrderBy(t => t.SortOrder).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Sorts by SortOrder before mapping, so the lookup order follows SortOrder and not the
		/// text.
		/// </summary>
		public IList<LookupVM> GetPayTypeLookupVM(Func<PayTypeMasterVM, bool> predicate = null)
		{
			try
			{
				var payTypeList = new List<PayTypeMasterVM>();

				if (predicate == null)
				{
					payTypeList = Config.MasterLookups.PayTypes.ToList();
				}
				else
				{
					payTypeList = Config.MasterLookups.PayTypes.Where(predicate).ToList();
				}
				payTypeList = payTypeList.OrderBy(t => t.SortOrder).ToList();
				return payTypeList.Select(LookupMappers.Map_PayTypeMasterVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region FetchDashboardStats
		/// <summary>
		/// Offline it reads JSON from the "DashboardStats" preference and returns null when nothing
		/// is stored. This method only reads that preference. Online it fetches the statistics from
		/// the API.
		/// </summary>
		public async Task<Dictionary<string, DashboardVM>> FetchDashboardStats()
		{
			try
			{
				Dictionary<string, DashboardVM> dashboardStats = new Dictionary<string, DashboardVM>();

				if (Config.IS_OFFLINE)
				{
					var localString = Xamarin.Essentials.Preferences.Get("DashboardStats", string.Empty);

					if (string.IsNullOrEmpty(localString))
					{
						return null;
					}

					dashboardStats = JsonConvert.DeserializeObject<Dictionary<string, DashboardVM>>(localString);					
				}
				else
				{
					dashboardStats = await apiService.GetAsync<Dictionary<string, DashboardVM>>("/api/mobile/LookUps/Dashboard");
				}

				return dashboardStats;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetSkilledLabor
		/// <summary>
		/// Builds a one-level tree whose root stands for the preference domain. Offline the roles
		/// come from the cache and online from the API. Both are then filtered to the requested
		/// type, to active roles, and to the current domain or to roles with no domain.
		/// </summary>
		public async Task<TreeVM> GetResourceRoles(string resourceType)
		{
			try
			{
				var filteredRoleList = new List<ResourceRoleVM>();

				if (Config.IS_OFFLINE)
				{
					filteredRoleList = Config.MasterLookups.ResourceRoles;
				}
				else
				{
					filteredRoleList = await apiService.GetAsync<List<ResourceRoleVM>>($"/api/mobile/lookups/Phone/ResourceRoles/{resourceType}/{Config.DomainID.Value}");
				}
				filteredRoleList = filteredRoleList.Where(t => t.ResourceType == resourceType && t.IsActive == true && (t.DomainID == Config.DomainID.Value || t.DomainID == null)).ToList();

				var domainName = Xamarin.Essentials.Preferences.Get("DomainName", string.Empty);
				var domainId = Xamarin.Essentials.Preferences.Get("DomainID", 0);

				TreeVM mainRecord = new TreeVM();
				mainRecord.text = domainName;
				mainRecord.id = domainId;
				mainRecord.Category = "Domain";

				// Any resourceType other than the three handled cases returns the root without
				// roles added.
				switch (resourceType)
				{
					case "Labor":
						// Walks the roles by RoleName. Each role is added unless its id is already
						// present, and then all its children are added without that check. With
						// A(id 1) sorted before its child B(id 2), A is added, B is added as a
						// child, and B's own turn is skipped by the id check.
						using (var role = filteredRoleList.OrderBy(r => r.RoleName).GetEnumerator())
						{
							while (role.MoveNext())
							{
								List<ResourceRoleVM> childList = filteredRoleList.Where(r => r.ParentRoleID == role.Current.ResourceRoleID).ToList();

								TreeVM treeVM = new TreeVM();
								treeVM.id = role.Current.ResourceRoleID;
								treeVM.text = role.Current.RoleName;
								treeVM.RoleRate = role.Current.RoleRate;
								treeVM.ParentId = role.Current.ParentRoleID.HasValue ? role.Current.ParentRoleID.Value : 0;
								treeVM.Category = "EmployeeRole";
								// Both flags are true exactly when the role has at least one child
								// in the filtered list.
								treeVM.IsParentDepartment = childList.Any();
								treeVM.HasChildren = childList.Any();

								if (mainRecord.Items.Where(n => n.id == role.Current.ResourceRoleID).Count() == 0)
								{
									mainRecord.Items.Add(treeVM);
								}

								foreach (var child in childList)
								{
									TreeVM childRecord = new TreeVM();
									childRecord.id = child.ResourceRoleID;
									childRecord.text = child.RoleName;
									childRecord.RoleRate = child.RoleRate;
									childRecord.ParentId = child.ParentRoleID.HasValue ? child.ParentRoleID.Value : 0;
									childRecord.Category = "EmployeeRole";
									childRecord.IsParentDepartment = false;
									childRecord.HasChildren = false;

									mainRecord.Items.Add(childRecord);
								}
							}
						}
						break;
					case "Equipment":
						// Equipment and Contractor replace Items with a flat list of the mapped
						// roles in the filtered order.
						mainRecord.Items = filteredRoleList.Select(res => LookupMappers.Map_ResourceRoleVM_TreeVM(res, resourceType)).ToList();
						break;
					case "Contractor":
						mainRecord.Items = filteredRoleList.Select(res => LookupMappers.Map_ResourceRoleVM_TreeVM(res, resourceType)).ToList();
						break;
				}

				return mainRecord;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetResourceNames
		/// <summary>
		/// Offline the repository is asked by type and role and deptId is not used. Online all
		/// three go into the path.
		/// </summary>
		public async Task<List<LookupVM>> GetResourceNames(string resourceType, int roleId, int? deptId = null)
		{
			try
			{
				var resourceList = new List<LookupVM>();

				if (Config.IS_OFFLINE)
				{
					resourceList = await lookupRepository.OL_GetResourceNames(resourceType, roleId);
				}
				else
				{
					// A null deptId formats as an empty string, so "Labor", role 4 and no
					// department give ".../ResourceNamesByRole/Labor/4/".
					resourceList = await apiService.GetAsync<List<LookupVM>>("/api/mobile/LookUps/ResourceNamesByRole/" + resourceType + "/" + roleId.ToString() + "/" + deptId.ToString());
				}

				return resourceList;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetWOTrips
		/// <summary>
		/// Loads the trip lookups for one work order id, from the repository offline or from the
		/// API online.
		/// </summary>
		public async Task<List<LookupVM>> GetWOTrips(int woID)
		{
			try
			{
				var tripList = new List<LookupVM>();

				if (Config.IS_OFFLINE)
				{
					tripList = await lookupRepository.GetWorkOrderTrips(woID);
				}
				else
				{

					tripList = await apiService.GetAsync<List<LookupVM>>("/api/mobile/lookups/Phone/WOTrips/" + woID.ToString());
				}

				return tripList;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetDepartments
		/// <summary>
		/// A null parentDepartmentID selects departments without a parent, and a value selects that
		/// department's children, sorted by SortOrder. This method has no try block, so errors
		/// reach the caller directly.
		/// </summary>
		public IList<LookupVM> GetDepartments(int? parentDepartmentID = null)
		{
			var departmentList = new List<DepartmentVM>();
			if (Config.MasterLookups.Departments != null)
			{
				departmentList = Config.MasterLookups.Departments.Where(c => c.ParentDepartmentID == parentDepartmentID).OrderBy(t => t.SortOrder).ToList();
			}

			return departmentList.Select(LookupMappers.Map_DepartmentVM_LookupVM).ToList();
		}//GetDepartments
		#endregion

		#region GetLeadWorkers
		/// <summary>
		/// moduleName only chooses the prefix passed to the mapper, and an unknown or empty name
		/// gives an empty prefix. The selection is every lead worker who is also a resource,
		/// whether active or not, sorted by FullName.
		/// </summary>
		public IList<LookupVM> GetLeadWorkers(string moduleName = "")
		{
			try
			{
				var employeeList = new List<EmployeeVM>();
				var prefixText = string.Empty;
				switch (moduleName)
				{
					case "WorkOrder":
						prefixText = "LeadWorker";
						break;
					case "ServiceRequest":
						prefixText = "CompletedBy";
						break;
					case "ConditionAssessment":
						prefixText = "AssignedTo";
						break;
					case "Inspection":
						prefixText = "AssignedTo";
						break;
					case "Flushing":
						prefixText = "AssignedTo";
						break;

				}
				if (Config.MasterLookups.Employees != null)
				{
					employeeList = Config.MasterLookups.Employees.Where(e => e.IsLeadWorker == true && e.IsResource == true).OrderBy(o => o.FullName).ToList();
				}

				List<LookupVM> lookup = new List<LookupVM>();
				foreach (EmployeeVM employee in employeeList)
				{

					lookup.Add(LookupMappers.Map_EmployeeVM_LookupVM(employee, prefixText));
				}
				return lookup.ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetSupervisor
		/// <summary>
		/// Unlike the other readers, any exception here yields null instead of propagating. Null
		/// also means the employee, the supervisor ID, or an active supervisor was not found.
		/// </summary>
		public EmployeeVM GetSupervisor(int employeeId)
		{
			try
			{
				if (Config.MasterLookups.Employees != null)
				{
					var employee = Config.MasterLookups.Employees.Where(e => e.EmployeeID == employeeId).FirstOrDefault();

					if (employee != null)
					{
						if (employee.SupervisorID != null)
						{
							return Config.MasterLookups.Employees.Where(r => r.IsActive == true && r.EmployeeID == employee.SupervisorID.Value).FirstOrDefault();
						}
					}
				}
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}
		#endregion

		#region GetSupervisors
		/// <summary>
		/// Same as GetLeadWorkers, but selects supervisors and uses a different prefix for each
		/// module.
		/// </summary>
		public IList<LookupVM> GetSupervisors(string moduleName)
		{
			try
			{
				var employeeList = new List<EmployeeVM>();
				var prefixText = string.Empty;

				switch (moduleName)
				{
					case "WorkOrder":
						prefixText = "Supervisor";
						break;
					case "ServiceRequest":
						prefixText = "AssignedTo";
						break;
					case "ConditionAssessment":
						prefixText = "Supervisor";
						break;
					case "Inspection":
						prefixText = "Supervisor";
						break;
					case "Flushing":
						prefixText = "Supervisor";
						break;
				}

				if (Config.MasterLookups.Employees != null)
				{
					employeeList = Config.MasterLookups.Employees.Where(e => e.IsSupervisor == true && e.IsResource == true).OrderBy(o => o.FullName).ToList();
				}


				List<LookupVM> lookup = new List<LookupVM>();
				foreach (EmployeeVM employee in employeeList)
				{
					lookup.Add(LookupMappers.Map_EmployeeVM_LookupVM(employee, prefixText));
				}
				return lookup.ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetOptions
		/// <summary>
		/// optionName chooses one cached option list, which is sorted by SortOrder and mapped. An
		/// unknown name returns an empty list.
		/// </summary>
		public IList<LookupVM> GetOptions(string optionName)
		{
			try
			{
				var ret = new List<LookupVM>();
				var optList = new List<OptionVM>();

				switch (optionName)
				{
					case "WOPriority":
						// This sort reads SortOrder.Value, so every WOPriority entry needs a
						// SortOrder.
						ret = Config.MasterLookups.WOPriority.OrderBy(a => a.SortOrder.Value).ToList().Select(LookupMappers.Map_WOPriorityVM_LookupVM).ToList();
						break;
					case "SRPriority":
						ret = Config.MasterLookups.SRPriority.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_SRPriorityVM_LookupVM).ToList();
						break;
					case "WOStatus":
						ret = Config.MasterLookups.WOStatus.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "SRStatus":
						ret = Config.MasterLookups.SRStatus.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "CustomerAddressType":
						ret = Config.MasterLookups.CustomerAddressType.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "InspectionStatus":
						ret = Config.MasterLookups.InspectionStatus.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "CAStatus":
						ret = Config.MasterLookups.CAStatus.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "CostMethod":
						ret = Config.MasterLookups.CostMethod.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "UOM":
						ret = Config.MasterLookups.UOM.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "CustomerType":
						ret = Config.MasterLookups.CustomerType.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "BILevel":
						ret = Config.MasterLookups.BILevel.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
					case "SafetyImpact":
						ret = Config.MasterLookups.SafetyImpact.OrderBy(a => a.SortOrder).ToList().Select(LookupMappers.Map_OptionVM_LookupVM).ToList();
						break;
				}
				return ret;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetWOTypes
		/// <summary>
		/// When deptIds is not empty, types belonging to those departments or to no department are
		/// kept. When isFilter is set, only active types remain. Either way the result is sorted by
		/// SortOrder before mapping.
		/// </summary>
		public IList<LookupVM> GetWOTypes(List<int?> deptIds = null, bool isFilter = false)
		{
			try
			{
				var woTypeList = new List<WorkOrderTypeVM>();

				if (Config.MasterLookups.WOTypes != null)
				{
					if (deptIds != null && deptIds.Count() > 0)
					{
						Func<WorkOrderTypeVM, bool> predicate = t => deptIds.Contains(t.DepartmentID) || t.DepartmentID == null;
						woTypeList = Config.MasterLookups.WOTypes.Where(predicate).ToList();
					}
					else
					{
						woTypeList = Config.MasterLookups.WOTypes.ToList();
					}

					if (isFilter)
					{
						woTypeList = woTypeList.Where(t => t.IsActive == true).OrderBy(t => t.SortOrder).ToList();
					}
					else
					{
						woTypeList = woTypeList.OrderBy(t => t.SortOrder).ToList();
					}
				}
				return woTypeList.Select(LookupMappers.Map_WorkOrderTypeVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetCrews
		/// <summary>
		/// loadAll wins over deptIds. A deptIds list, even an empty one, keeps crews of those
		/// departments plus unassigned crews. A null deptIds keeps only unassigned crews.
		/// </summary>
		public IList<LookupVM> GetCrews(List<int?> deptIds = null, bool loadAll = false)
		{
			try
			{
				var crewList = new List<CrewVM>();

				if (Config.MasterLookups.Crews != null)
				{
					if (loadAll)
					{
						crewList = Config.MasterLookups.Crews.ToList();
					}
					else if (deptIds != null)
					{
						crewList = Config.MasterLookups.Crews.Where(crew => deptIds.Contains(crew.DepartmentID) || crew.DepartmentID == null).ToList();
					}
					else
					{
						crewList = Config.MasterLookups.Crews.Where(crew => crew.DepartmentID == null).ToList();
					}
				}

				return crewList.Select(LookupMappers.Map_CrewVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetWOTasks
		public IList<LookupVM> GetWOTasks(List<int?> deptIds = null, int? typeId = null)
		{
			try
			{
				var taskList = new List<TaskVM>();
				if (Config.MasterLookups.Tasks != null)
				{
					// Main tasks with neither a work order type nor a department are always
					// offered. At most one more clause is added through Or. Department and type
					// together select tasks for both. Department alone selects department tasks
					// without a type. Type alone selects type tasks without a department. A typeId
					// of 0 or less counts as no type.
					Expression<Func<TaskVM, bool>> predicate = t => t.IsMainTask == true && t.WOTypeID == null && t.DepartmentID == null;

					// Outside the cases in the comment above, no clause is added. For example,
					// deptIds [3] with typeId -1 fails all three checks, so only the unassigned
					// main tasks are returned.
					if ((deptIds != null && deptIds.Any()) || (typeId != null && typeId.Value > 0))
					{
						if (deptIds != null && deptIds.Any() && typeId != null && typeId.Value > 0)
						{
							predicate = predicate.Or(t => t.IsMainTask == true && deptIds.Contains(t.DepartmentID) && t.WOTypeID == typeId.Value);
						}
						else
						{
							if (deptIds != null && deptIds.Any() && (typeId == null || typeId.Value == 0))
							{
								predicate = predicate.Or(t => t.IsMainTask == true && deptIds.Contains(t.DepartmentID) && t.WOTypeID == null);
							}
							else
							{
								if (deptIds == null || !deptIds.Any())
								{
									if (typeId != null && typeId.Value > 0)
									{
										predicate = predicate.Or(t => t.IsMainTask == true && t.WOTypeID == typeId.Value && t.DepartmentID == null);
									}
								}
							}
						}
					}

					// The combined expression is compiled once into a delegate and run in memory
					// over the cached Tasks, and the result is sorted by TaskName.
					var workOrderTask = predicate.Compile();
					taskList = Config.MasterLookups.Tasks.Where(workOrderTask).OrderBy(t => t.TaskName).ToList();
				}

				return taskList.Select(LookupMappers.Map_TaskVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetWOLocations
		/// <summary>
		/// Returns the cached WOLocations list itself rather than a copy, so changes made by the
		/// caller are made to the cache.
		/// </summary>
		public IList<LookupVM> GetWOLocations()
		{
			try
			{
				var locationList = new List<LookupVM>();
				if (Config.MasterLookups.WOLocations != null)
				{
					locationList = Config.MasterLookups.WOLocations;
				}

				return locationList;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetWOTasksFilter
		/// <summary>
		/// Keeps active tasks that have no department or belong to one of deptIds. Main and sub
		/// tasks are both kept, sorted by TaskName.
		/// </summary>
		public IList<LookupVM> GetWOTasksFilter(List<int?> deptIds = null)
		{
			try
			{
				var taskList = new List<TaskVM>();

				if (deptIds != null && deptIds.Count() > 0)
				{
					taskList = Config.MasterLookups.Tasks.Where(task => task.IsActive == true && ((task.DepartmentID == null) || deptIds.Contains(task.DepartmentID))).ToList();
				}
				else
				{
					taskList = Config.MasterLookups.Tasks.Where(task => task.IsActive == true).ToList();
				}

				var lookupList = new List<LookupVM>();

				taskList = taskList.OrderBy(t => t.TaskName).ToList();

				return taskList.Select(LookupMappers.Map_TaskVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetWOTask
		/// <summary>
		/// Returns a blank TaskVM when no tasks are loaded or taskId is 0 or less. It returns null
		/// when no active main task has that ID.
		/// </summary>
		public TaskVM GetWOTask(int taskId)
		{
			try
			{
				TaskVM returnTask = new TaskVM();
				if (Config.MasterLookups.Tasks != null && taskId > 0)
				{
					returnTask = Config.MasterLookups.Tasks.Where(task => task.IsMainTask == true && task.IsActive == true && taskId == task.TaskID).FirstOrDefault();
				}
				return returnTask;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetCrafts
		/// <summary>
		/// Keeps active crafts of the given departments or of no department, or every active craft
		/// when deptIds is null or empty, sorted by SortOrder.
		/// </summary>
		public IList<LookupVM> GetCrafts(List<int?> deptIds = null)
		{
			try
			{
				var craftList = new List<CraftVM>();

				if (Config.MasterLookups.Crafts != null)
				{
					if (deptIds != null && deptIds.Count() > 0)
					{
						craftList = Config.MasterLookups.Crafts.Where(c => c.IsActive == true && (deptIds.Contains(c.DepartmentID) || c.DepartmentID == null)).OrderBy(t => t.SortOrder).ToList();
					}
					else
					{
						craftList = Config.MasterLookups.Crafts.Where(c => c.IsActive == true).OrderBy(t => t.SortOrder).ToList();
					}
				}

				return craftList.Select(LookupMappers.Map_CraftVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetLeadResourceNames
		/// <summary>
		/// Offline, a positive roleId is resolved by the repository, and otherwise every lead
		/// worker from the cache is returned. Online the API filters by roleId.
		/// </summary>
		public async Task<List<LookupVM>> GetLeadResourceNames(int roleId)
		{
			try
			{
				IList<LookupVM> resourceList = new List<LookupVM>();

				if (Config.IS_OFFLINE)
				{
					resourceList = roleId > 0 ? await OL_GetLeadResourceNames(roleId) : GetLeadWorkers();
				}
				else
				{
					resourceList = await apiService.GetAsync<List<LookupVM>>("/api/mobile/LookUps/FilterLeadWorkerByRoleID/" + roleId.ToString());
				}

				return resourceList.ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetTasks
		/// <summary>
		/// Keeps active subtasks of the given department plus unassigned ones, or only unassigned
		/// subtasks when dept is null, sorted by TaskName.
		/// </summary>
		public IList<TaskVM> GetTasks(int? dept = null)
		{
			try
			{
				var taskList = new List<TaskVM>();
				if (dept != null)
				{
					taskList = Config.MasterLookups.Tasks.Where(task => task.IsActive == true && task.IsSubTask == true && (task.DepartmentID == dept || task.DepartmentID == null)).ToList();
				}
				else
				{
					taskList = Config.MasterLookups.Tasks.Where(task => task.IsActive == true && task.IsSubTask == true && task.DepartmentID == null).ToList();
				}
				return taskList.OrderBy(t => t.TaskName).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetTasksLookup
		/// <summary>
		/// Applies the same selection as GetTasks and maps each task to a LookupVM.
		/// </summary>
		public IList<LookupVM> GetTasksLookup(int? dept = null)
		{
			try
			{
				var taskList = new List<TaskVM>();
				var lookup = new List<LookupVM>();

				if (dept != null)
				{
					taskList = Config.MasterLookups.Tasks.Where(task => task.IsActive == true && task.IsSubTask == true && (task.DepartmentID == dept || task.DepartmentID == null)).ToList();
				}
				else
				{
					taskList = Config.MasterLookups.Tasks.Where(task => task.IsActive == true && task.IsSubTask == true && task.DepartmentID == null).ToList();
				}

				taskList = taskList.OrderBy(t => t.TaskName).ToList();

				foreach (TaskVM task in taskList)
				{
					lookup.Add(LookupMappers.Map_TaskVM_LookupVM(task));
				}

				return lookup.ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetSRTypes
		/// <summary>
		/// Applies the optional predicate to the cached SR types, sorts them by SortOrder and maps
		/// them.
		/// </summary>
		public IList<LookupVM> GetSRTypes(Func<SRTypeVM, bool> predicate = null)
		{
			try
			{
				var srTypeList = new List<SRTypeVM>();

				if (Config.MasterLookups.SRTypes != null)
				{
					if (predicate == null)
					{
						srTypeList = Config.MasterLookups.SRTypes.ToList();
					}
					else
					{
						srTypeList = Config.MasterLookups.SRTypes.Where(predicate).ToList();
					}
				}

				return srTypeList.OrderBy(t => t.SortOrder).Select(LookupMappers.Map_SRTypeVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region FetchAddresses
		/// <summary>
		/// Offline it takes, in cache order, the first pageSize addresses containing searchFilter
		/// as a case-sensitive substring. Online the filter is URL-escaped, with null sent as an
		/// empty string.
		/// </summary>
		public async Task<List<MasterAddressVM>> FetchAddresses(int pageSize, string searchFilter)
		{
			try
			{
				if (Config.IS_OFFLINE)
				{
					return Config.MasterLookups.MasterAddresses.Where(arg => arg.Address.Contains(searchFilter)).Take(pageSize).ToList();
				}

				return await apiService.GetAsync<List<MasterAddressVM>>("/api/mobile/LookUps/Phone/PagedAddressMaster/" + pageSize + "?address=" + Uri.EscapeDataString(searchFilter ?? string.Empty));
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region IsValidMasterAddress
		/// <summary>
		/// Offline an address is valid only if it equals a cached MasterAddress exactly, and the
		/// result is false when no lookups are loaded. Online the server decides.
		/// </summary>
		public async Task<bool> IsValidMasterAddress(string masterAddress)
		{
			try
			{
				bool status = false;
				if (Config.IS_OFFLINE)
				{
					if (Config.MasterLookups != null)
					{
						status = Config.MasterLookups.MasterAddresses.Any(p => p.Address == masterAddress);
					}
				}
				else
				{
					status = await apiService.GetAsync<bool>("/api/mobile/LookUps/Phone/ValidateAddressMaster?address=" + Uri.EscapeDataString(masterAddress ?? string.Empty));
				}
				return status;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetCauses
		/// <summary>
		/// A dept list, even an empty one, keeps active causes of those departments plus unassigned
		/// ones. A null list keeps only the unassigned causes. The result is sorted by CauseName.
		/// </summary>
		public IList<LookupVM> GetCauses(List<int?> dept = null)
		{
			try
			{
				var taskList = new List<CauseVM>();
				var lookup = new List<LookupVM>();

				if (dept != null)
				{
					taskList = Config.MasterLookups.Causes.Where(task => task.IsActive == true && (dept.Contains(task.DepartmentID) || task.DepartmentID == null)).ToList();
				}
				else
				{
					taskList = Config.MasterLookups.Causes.Where(task => task.IsActive == true && task.DepartmentID == null).ToList();
				}

				taskList = taskList.OrderBy(t => t.CauseName).ToList();

				foreach (CauseVM task in taskList)
				{
					lookup.Add(LookupMappers.Map_CauseVM_LookupVM(task));
				}

				return lookup.ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetResolutions
		/// <summary>
		/// Same selection as GetCauses, applied to Resolutions and sorted by ResolutionName.
		/// </summary>
		public IList<LookupVM> GetResolutions(List<int?> dept = null)
		{
			try
			{
				var taskList = new List<ResolutionVM>();
				var lookup = new List<LookupVM>();

				if (dept != null)
				{
					taskList = Config.MasterLookups.Resolutions.Where(task => task.IsActive == true && (dept.Contains(task.DepartmentID) || task.DepartmentID == null)).ToList();
				}
				else
				{
					taskList = Config.MasterLookups.Resolutions.Where(task => task.IsActive == true && task.DepartmentID == null).ToList();
				}

				taskList = taskList.OrderBy(t => t.ResolutionName).ToList();

				foreach (ResolutionVM task in taskList)
				{
					lookup.Add(LookupMappers.Map_ResolutionVM_LookupVM(task));
				}

				return lookup.ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetProjects
		/// <summary>
		/// Sorts every cached project by ProjectName and maps it, without filtering.
		/// </summary>
		public IList<LookupVM> GetProjects()
		{
			try
			{
				var projectList = new List<ProjectVM>();
				var lookup = new List<LookupVM>();
				projectList = Config.MasterLookups.Projects.ToList().OrderBy(t => t.ProjectName).ToList();

				foreach (ProjectVM project in projectList)
				{
					lookup.Add(LookupMappers.Map_ProjectVM_LookupVM(project));
				}
				return lookup;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region GetMasterAddresses
		/// <summary>
		/// Returns only the address strings, in cache order. The list is empty when no lookups are
		/// loaded.
		/// </summary>
		public List<string> GetMasterAddresses()
		{
			try
			{
				var masterAddressList = new List<string>();
				if (Config.MasterLookups != null)
				{
					masterAddressList = Config.MasterLookups.MasterAddresses.Select(t => t.Address).ToList();
				}
				return masterAddressList;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region FetchCustomFields
		/// <summary>
		/// Offline the repository filters by task, department and type, and entityId is not used.
		/// Online all five values go into the URL.
		/// </summary>
		public async Task<IList<CustomFieldVM>> FetchCustomFields(string objectName, int? entityId = null, int? taskId = null, int? departmentId = null, int? typeId = null)
		{
			try
			{
				var fieldList = new List<CustomFieldVM>();

				if (Config.IS_OFFLINE)
				{
					fieldList = await this.lookupRepository.FetchCustomFields(objectName, taskId, departmentId, typeId);
				}
				else
				{
					// Null values format as empty text, and all three query keys are always sent.
					// For example, entityId null, objectName "X" and taskId 7 give
					// "/api/mobile/LookUps//CustomFields/X?taskId=7&departmentId=&typeId=".
					var url = "/api/mobile/LookUps/" + entityId + "/CustomFields/" + objectName;
					url += "?taskId=" + (taskId != null ? taskId.ToString() : string.Empty);
					url += "&departmentId=" + (departmentId != null ? departmentId.ToString() : string.Empty);
					url += "&typeId=" + (typeId != null ? typeId.ToString() : string.Empty);

					fieldList = await apiService.GetAsync<List<CustomFieldVM>>(url);
				}

				return fieldList;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region FetchGISLayerPermissions
		/// <summary>
		/// Fetches the layer permissions straight from the API with no caching.
		/// </summary>
		public async Task<List<GISLayerPermissionsVM>> FetchGISLayerPermissions()
		{
			try
			{
				return await this.apiService.GetAsync<List<GISLayerPermissionsVM>>("/api/LookUps/GISLayerPermissions");
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region GetWOPriority
		/// <summary>
		/// Returns the first priority whose comma-separated WOTask list contains taskID as an exact
		/// piece. "3,15,27" matches 15, but a piece such as " 15" with a leading space does not.
		/// </summary>
		public WOPriorityVM GetWOPriority(int taskID)
		{
			try
			{
				if (Config.MasterLookups != null && Config.MasterLookups.WOPriority.Count > 0)
				{
					return Config.MasterLookups.WOPriority.Where(x => ((x.WOTask != null) && (x.WOTask.Split(',').ToList().Contains(taskID.ToString())))).FirstOrDefault();
				}
				return null;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region GetSRPriority
		/// <summary>
		/// Applies the same comma-separated match to the SRType list of each SR priority.
		/// </summary>
		public SRPriorityVM GetSRPriority(int typeID)
		{
			try
			{
				if (Config.MasterLookups != null && Config.MasterLookups.SRPriority.Count > 0)
				{
					return Config.MasterLookups.SRPriority.Where(x => ((x.SRType != null) && (x.SRType.Split(',').ToList().Contains(typeID.ToString())))).FirstOrDefault();
				}
				return null;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region LoadLookups
		/// <summary>
		/// Prepares the local tables, stores the company options, and fills any missing lookups
		/// from the API. It then saves the whole Config.MasterLookups to the repository. These
		/// steps run in this order.
		/// </summary>
		public async Task LoadLookups()
		{
			try
			{
				await this.lookupRepository.InitTables();

				var dictionary = await this.apiService.GetAsync<Dictionary<string, string>>("/api/mobile/LookUps/CompanyOption");

				await this.lookupRepository.SaveCompanyOptions(dictionary);

				// nameof keeps each name in step with a MasterLookupVM property, which
				// FetchMasterLookups needs for its reflection match. Properties that already hold
				// data are not requested again.
				await FetchMasterLookups(false,
										new string[] { nameof(MasterLookupVM.Causes),
													 nameof(MasterLookupVM.Crews),
													 nameof(MasterLookupVM.Departments),
													 nameof(MasterLookupVM.Employees),
													 nameof(MasterLookupVM.Equipments),
													 nameof(MasterLookupVM.Tasks),
													 nameof(MasterLookupVM.Vendors),
													 nameof(MasterLookupVM.WOTypes),
													 nameof(MasterLookupVM.Crafts),
													 nameof(MasterLookupVM.SearchFilterOptions),
													 nameof(MasterLookupVM.TaskTypes),
													 nameof(MasterLookupVM.Classes),
													 nameof(MasterLookupVM.Categories),
													 nameof(MasterLookupVM.MeterTypes),
													 nameof(MasterLookupVM.MasterAddresses),
													 nameof(MasterLookupVM.WOTrips),
													 nameof(MasterLookupVM.ResourceRoles),
													 nameof(MasterLookupVM.Resolutions),
													 nameof(MasterLookupVM.Projects),
													 nameof(MasterLookupVM.WOStatus),
													 nameof(MasterLookupVM.WOPriority),
													 nameof(MasterLookupVM.WOResource),
													 nameof(MasterLookupVM.WOSearchType),
													 nameof(MasterLookupVM.CustomerAddressType),
													 nameof(MasterLookupVM.SRStatus),
													 nameof(MasterLookupVM.SRPriority),
													 nameof(MasterLookupVM.PayTypes),
													 nameof(MasterLookupVM.SRTypes),
													 nameof(MasterLookupVM.ShapeFiles),
													 nameof(MasterLookupVM.InspectionStatus),
													 nameof(MasterLookupVM.InspectionTypes),
													 nameof(MasterLookupVM.MapOptions),
													 nameof(MasterLookupVM.Layers),
													 nameof(MasterLookupVM.PIClasses),
													 nameof(MasterLookupVM.Warehouses),
													 nameof(MasterLookupVM.PILocations),
													 nameof(MasterLookupVM.NSParts),
													 nameof(MasterLookupVM.BILevel),
													 nameof(MasterLookupVM.SafetyImpact)
										});

				// Saves every lookup held in memory, both the ones already loaded and those just
				// fetched.
				await this.lookupRepository.SaveLookups(Config.MasterLookups);
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region InitCustomFieldTables
		/// <summary>
		/// Passes straight through to the repository's custom field table setup.
		/// </summary>
		public async Task InitCustomFieldTables()
		{
			try
			{
				await this.lookupRepository.InitCustomFieldTables();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region LoadCustomFields
		/// <summary>
		/// Select is deferred, so each CustomFieldVM is mapped to its DTO while the repository
		/// enumerates the sequence.
		/// </summary>
		public async Task LoadCustomFields()
		{
			try
			{
				var customFields = await this.apiService.GetAsync<List<CustomFieldVM>>("/api/mobile/LookUps/OfflineCustomFields");

				IEnumerable<CustomFieldDTO> customFieldDTO = customFields.Select(t => LookupMappers.Map_CustomFieldVM_CustomFieldDTO(t));

				await this.lookupRepository.SaveCustomFields(customFieldDTO);
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region LoadCustomFieldOptions
		/// <summary>
		/// Fetches the custom field options, maps them lazily to DTOs, and hands them to the
		/// repository to save.
		/// </summary>
		public async Task LoadCustomFieldOptions()
		{
			try
			{
				var customFieldOptions = await this.apiService.GetAsync<List<CustomFieldOptionVM>>("/api/mobile/LookUps/OfflineCustomFieldOptions");

				IEnumerable<CustomFieldOptionDTO> customFieldOptionDTO = customFieldOptions.Select(t => LookupMappers.Map_CustomFieldOptionVM_CustomFieldOptionDTO(t));

				await this.lookupRepository.SaveCustomFieldOptions(customFieldOptionDTO);
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region LoadEmployeeRoles
		/// <summary>
		/// Fetches the employee roles from the API and passes the lazily mapped DTOs to the
		/// repository.
		/// </summary>
		public async Task LoadEmployeeRoles()
		{
			try
			{
				var employeRoles = await this.apiService.GetAsync<List<EmployeeRoleVM>>("/api/mobile/LookUps/EmployeeRoles");

				var employeRolesDTO = employeRoles.Select(t => LookupMappers.Map_EmployeeRoleVM_EmployeeRoleDTO(t));

				await this.lookupRepository.SaveEmployeeRoles(employeRolesDTO);
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		/// <summary>
		/// This method and the lookups that follow, up to GetTask, read only from the repository,
		/// whatever IS_OFFLINE says.
		/// </summary>
		public async Task<LookupVM> GetOption(string optionID, string optionName)
		{
			try
			{
				return await lookupRepository.GetOption(optionID, optionName);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<LookupVM> GetResolution(int resolutionID)
		{
			try
			{
				return await this.lookupRepository.GetResolution(resolutionID);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<CauseVM> GetCause(int causeID)
		{
			try
			{
				return await this.lookupRepository.GetCause(causeID);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<QuarevikObjectVM> GetObject(string moduleName)
		{
			try
			{
				return await this.lookupRepository.GetObject(moduleName);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<QuarevikObjectVM> GetObject(int objectID)
		{
			try
			{
				return await this.lookupRepository.GetObject(objectID);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<TaskTypeVM> GetTaskType(int srTypeID)
		{
			try
			{
				return await this.lookupRepository.GetTaskType(srTypeID);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task<TaskVM> GetTask(int taskID)
		{
			try
			{
				return await this.lookupRepository.GetTask(taskID);
			}
			catch (Exception)
			{
				throw;
			}
		}

		#region GetMeterTypes
		/// <summary>
		/// Offline it reads the meter types from the repository. Online it first requests
		/// MeterTypes only if the cache is empty, then maps the cached list and sorts it by Text.
		/// </summary>
		public async Task<IList<LookupVM>> GetMeterTypes()
		{
			try
			{
				if (Config.IS_OFFLINE)
				{
					return await lookupRepository.GetMeterTypes();
				}

				await FetchMasterLookups(false, new string[] { nameof(MasterLookupVM.MeterTypes) });

				List<LookupVM> lookup = new List<LookupVM>();
				foreach (MeterTypeVM meter in Config.MasterLookups.MeterTypes)
				{

					lookup.Add(LookupMappers.Map_MeterTypeVM_LookupVM(meter));
				}

				return lookup.OrderBy(t => t.Text).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region FetchLayers
		/// <summary>
		/// Always reads the layers from the repository.
		/// </summary>
		public async Task<IList<AssetShapeFileVM>> FetchLayers()
		{
			try
			{
				return await this.lookupRepository.FetchLayers();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region GetNSPartsList
		/// <summary>
		/// Offline it reads the parts from the repository. Online it copies the cached NSParts,
		/// giving an empty list when none are loaded.
		/// </summary>
		public async Task<List<NonStockPartVM>> GetNSPartsList()
		{
			try
			{
				var parts = new List<NonStockPartVM>();
				if (Config.IS_OFFLINE)
				{
					parts = await this.lookupRepository.GetNSParts();
				}
				else
				{
					if (Config.MasterLookups.NSParts != null)
					{
						parts = Config.MasterLookups.NSParts.ToList();
					}
				}

				return parts;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetAccountNumbers
		/// <summary>
		/// The domain comes from the "DomainID" preference, which defaults to 0, and the module
		/// name is added to the path.
		/// </summary>
		public async Task<IList<AccountNumberVM>> GetAccountNumbers(string moduleName)
		{
			try
			{
				return await apiService.GetAsync<List<AccountNumberVM>>("/api/mobile/LookUps/Phone/AccountNumber/" + Xamarin.Essentials.Preferences.Get("DomainID", 0) + "/" + moduleName);
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetFromWarehouse
		/// <summary>
		/// Returns the warehouses sorted by SortOrder and mapped, the same result as GetWarehouses.
		/// </summary>
		public IList<LookupVM> GetWarehouse()
		{
			try
			{
				var warehouseList = new List<WarehouseVM>();
				if (Config.MasterLookups.Warehouses != null)
				{
					warehouseList = Config.MasterLookups.Warehouses.OrderBy(t => t.SortOrder).ToList();
				}

				return warehouseList.Select(LookupMappers.Map_WarehouseVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetUOMSale
		/// <summary>
		/// Keeps the conversions from UOM to a different unit, then adds one entry whose Text is
		/// UOM itself at the end. Conversions EA→BOX and EA→EA give the mapped EA→BOX entry
		/// followed by the "EA" entry. The list is empty when no conversions are loaded.
		/// </summary>
		public IList<LookupVM> GetUOMSale(string UOM)
		{
			try
			{
				List<LookupVM> lookupList = new List<LookupVM>();

				if (Config.MasterLookups.UOMConvertList != null)
				{
					foreach (UOMConvertVM uom in Config.MasterLookups.UOMConvertList.Where(r => r.ConvFrom == UOM).ToList())
					{
						if (uom.ConvFrom == UOM && uom.ConvTo != UOM)
						{
							lookupList.Add(LookupMappers.Map_UOMConvertVM_LookupVM(uom));
						}
						else if (uom.ConvTo == UOM && uom.ConvFrom != UOM)
						{
							lookupList.Add(LookupMappers.Map_UOMConvertVM_LookupVM(uom));
						}
					}

					LookupVM lookupUOM = new LookupVM
					{
						Text = UOM
					};
					lookupList.Add(lookupUOM);
				}
				return lookupList;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region GetPIClasses
		/// <summary>
		/// A parentClassId selects that class's children. A null value returns every class, not
		/// only the top-level ones. Both are sorted by SortOrder.
		/// </summary>
		public IList<LookupVM> GetPIClasses(int? parentClassId = null)
		{
			try
			{
				var classList = new List<PIClassVM>();
				if (Config.MasterLookups.PIClasses != null)
				{
					if (parentClassId != null)
					{
						classList = Config.MasterLookups.PIClasses.Where(c => c.ParentClassID == parentClassId).OrderBy(t => t.SortOrder).ToList();
					}
					else
					{
						classList = Config.MasterLookups.PIClasses.OrderBy(t => t.SortOrder).ToList();
					}
				}

				return classList.Select(LookupMappers.Map_PIClassVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region GetPICategoriesTreeList
		/// <summary>
		/// Builds a flat list in the same way as the Labor tree in GetResourceRoles. Classes are
		/// walked by ClassID, each class is added unless its id is already present, and then its
		/// children are added with HasChildren false.
		/// </summary>
		public List<TreeVM> GetPICategoriesTreeList()
		{
			try
			{
				var classList = new List<PIClassVM>();

				if (Config.MasterLookups.PIClasses != null)
				{
					classList = Config.MasterLookups.PIClasses.OrderBy(t => t.SortOrder).ToList();
				}
				TreeVM mainRecord = new TreeVM();

				using (var category = classList.OrderBy(r => r.ClassID).GetEnumerator())
				{
					while (category.MoveNext())
					{
						List<PIClassVM> childList = classList.Where(r => r.ParentClassID == category.Current.ClassID).ToList();

						TreeVM treeVM = new TreeVM();
						treeVM.id = category.Current.ClassID;
						treeVM.text = category.Current.ClassName;
						treeVM.ParentId = category.Current.ParentClassID.HasValue ? category.Current.ParentClassID.Value : 0;
						treeVM.HasChildren = childList.Any();

						if (mainRecord.Items.Where(n => n.id == category.Current.ClassID).Count() == 0)
						{
							mainRecord.Items.Add(treeVM);
						}

						foreach (var child in childList)
						{
							TreeVM childRecord = new TreeVM();
							childRecord.id = child.ClassID;
							childRecord.text = child.ClassName;
							childRecord.ParentId = child.ParentClassID.HasValue ? child.ParentClassID.Value : 0;
							childRecord.HasChildren = false;

							mainRecord.Items.Add(childRecord);
						}
					}
				}

				return mainRecord.Items == null ? new List<TreeVM>() : mainRecord.Items;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region GetPILocations
		/// <summary>
		/// Both values given select the children of that parent in that warehouse. The warehouse
		/// alone selects all its locations, and the parent alone selects its children in any
		/// warehouse. Neither selects the top-level locations of all warehouses. Results are sorted
		/// by SortOrder.
		/// </summary>
		public IList<LookupVM> GetPILocations(int? parentLocationId = null, int warehouseId = 0)
		{
			try
			{
				var classList = new List<PILocationVM>();
				if (Config.MasterLookups.PILocations != null)
				{
					if (parentLocationId != null && warehouseId != 0)
					{
						classList = Config.MasterLookups.PILocations.Where(c => c.ParentLocationID == parentLocationId && c.WarehouseID == warehouseId).OrderBy(t => t.SortOrder).ToList();
					}
					else if (parentLocationId == null && warehouseId != 0)
					{
						classList = Config.MasterLookups.PILocations.Where(c => c.WarehouseID == warehouseId).OrderBy(t => t.SortOrder).ToList();
					}
					else if (parentLocationId != null && warehouseId == 0)
					{
						classList = Config.MasterLookups.PILocations.Where(c => c.ParentLocationID == parentLocationId).OrderBy(t => t.SortOrder).ToList();
					}
					else
					{
						classList = Config.MasterLookups.PILocations.Where(c => c.ParentLocationID == null && c.ParentLocationID == null).OrderBy(t => t.SortOrder).ToList();
					}
				}

				return classList.Select(LookupMappers.Map_PILocationVM_LookupVM).ToList();
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Reads the employees used for mentions from the repository.
		/// </summary>
		public async Task<List<CommentMentionVM>> OL_GetMentionEmployees()
		{
			try
			{
				return await lookupRepository.OL_GetMentionEmployees();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// GetLeadResourceNames uses this path when offline and roleId is positive.
		/// </summary>
		public async Task<List<LookupVM>> OL_GetLeadResourceNames(int roleId)
		{
			try
			{
				return await lookupRepository.OL_GetLeadResourceNames(roleId);
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
