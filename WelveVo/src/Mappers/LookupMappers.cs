/*
 * Converts records between three kinds of shape: screen view models (VM), the DTO classes that the
 * mappers treat as stored rows, and the small LookupVM and TreeVM objects that pickers and tree
 * controls display. Each conversion is a public static delegate that builds a new target object
 * from the fields of one source object, plus an extra argument for a few of them. The mappers
 * share no state and need no call order, so any of them can be passed straight to
 * Enumerable.Select. Where a field is nullable on one side and not on the other, the mapper picks
 * a fixed fallback such as false, 0 or -1 at that point.
 */
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Models.Agreement;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.EmployeeTimeCard;
using WelveVo.Models.GIS;
using WelveVo.Models.WorkOrder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveVo.Mappers
{
    /// <summary>
    /// Holds the mappers as delegate fields rather than methods. Every lambda reads properties of
    /// its source argument while building the result, so passing a null source throws
    /// NullReferenceException instead of returning null. Fields not named in an initializer keep
    /// the target type's defaults.
    /// </summary>
    public static class LookupMappers
    {
        /// <summary>
        /// Takes the option name from the caller rather than fixing it, so one employee list can
        /// feed several pickers. For example, calling it with "SupervisorID" gives Id = EmployeeID,
        /// Text = FullName and OptionName = "SupervisorID".
        /// </summary>
        public static Func<EmployeeVM, string, LookupVM> Map_EmployeeVM_LookupVM =
        (c, optionName) => new LookupVM { Id = c.EmployeeID, Text = c.FullName, OptionName = optionName };

        /// <summary>
        /// Sets Id and Text from the equipment's id and name; OptionName and the other LookupVM
        /// members keep their defaults.
        /// </summary>
        public static Func<EquipmentVM, LookupVM> Map_EquipmentVM_LookupVM =
        c => new LookupVM { Id = c.EquipmentID, Text = c.EquipmentName };

        /// <summary>
        /// Uses the vendor's id and name as the lookup pair; no OptionName is set.
        /// </summary>
        public static Func<VendorContractorVM, LookupVM> Map_VendorContractorVM_LookupVM =
        c => new LookupVM { Id = c.VendorID, Text = c.VendorName };

        /// <summary>
        /// The displayed text is the PayType value and the key is PayTypeMasterID.
        /// </summary>
        public static Func<PayTypeMasterVM, LookupVM> Map_PayTypeMasterVM_LookupVM =
        c => new LookupVM { Id = c.PayTypeMasterID, Text = c.PayType };

        /// <summary>
        /// Turns a resource role into a tree node. A missing ParentRoleID becomes ParentId 0, so
        /// every top-level role hangs under the same parent value 0. The caller supplies the
        /// category. IsParentDepartment and HasChildren both start false because nothing here looks
        /// at other roles. Name is not set, so Map_PICategoryTreeVM_LookupVM would give a null Text
        /// for these nodes.
        /// </summary>
        public static Func<ResourceRoleVM, string, TreeVM> Map_ResourceRoleVM_TreeVM =
        (r, category) => new TreeVM
        {
            id = r.ResourceRoleID,
            text = r.RoleName,
            RoleRate = r.RoleRate,
            ParentId = r.ParentRoleID ?? 0,
            Category = category,
            IsParentDepartment = false,
            HasChildren = false
        };

        /// <summary>
        /// OptionName is the fixed string "DepartmentID", matching Map_DepartmentDTO_LookupVM but
        /// not the "DepartmentId" spelling used by Map_CAINDepartmentDTO_LookupVM. Code that
        /// compares option names case-sensitively sees these as two different names.
        /// </summary>
        public static Func<DepartmentVM, LookupVM> Map_DepartmentVM_LookupVM = c =>
            new LookupVM
            {
                Id = c.DepartmentID,
                Text = c.DepartmentName,
                OptionName = "DepartmentID"
            };

        /// <summary>
        /// IsChild is derived from whether ParentClassID has a value. For example, ParentClassID 7
        /// gives IsChild true and a null ParentClassID gives false; the parent id itself is not
        /// carried into the lookup.
        /// </summary>
        public static Func<PIClassVM, LookupVM> Map_PIClassVM_LookupVM =
        c => new LookupVM { Id = c.ClassID, Text = c.ClassName, IsChild = c.ParentClassID.HasValue };

        /// <summary>
        /// The location id and name become Id and Text. WarehouseID and ParentLocationID are not
        /// carried, so the lookup loses the location's place in the warehouse tree.
        /// </summary>
        public static Func<PILocationVM, LookupVM> Map_PILocationVM_LookupVM =
        l => new LookupVM { Id = l.LocationID, Text = l.LocationName };

        /// <summary>
        /// The warehouse id and name become Id and Text.
        /// </summary>
        public static Func<WarehouseVM, LookupVM> Map_WarehouseVM_LookupVM =
        w => new LookupVM { Id = w.WarehouseID, Text = w.WarehouseName };

        /// <summary>
        /// Text is the ConvTo unit, not ConvFrom, so a list of conversions shows the target units
        /// keyed by the conversion row's id.
        /// </summary>
        public static Func<UOMConvertVM, LookupVM> Map_UOMConvertVM_LookupVM =
        u => new LookupVM { Id = u.UOMConvID, Text = u.ConvTo };

        /// <summary>
        /// Copies OptionName and OptionID from the option itself instead of using a fixed name, so
        /// options from different option tables stay distinguishable in one list. OptionValue
        /// appears as Text here; Map_OptionDTO_LookupVM also fills OptionValue.
        /// </summary>
        public static Func<OptionVM, LookupVM> Map_OptionVM_LookupVM =
        c => new LookupVM { Id = c.ID, Text = c.OptionValue, Color = c.Color, OptionName = c.OptionName, OptionID = c.OptionID };

        /// <summary>
        /// The craft id and name become Id and Text.
        /// </summary>
        public static Func<CraftVM, LookupVM> Map_CraftVM_LookupVM =
        t => new LookupVM
        {
            Id = t.CraftID,
            Text = t.CraftName
        };

        /// <summary>
        /// Builds a lookup from the work order's Location text alone. Id keeps its default and
        /// OptionName is fixed to "Location". Mapping many work orders yields one entry per order,
        /// so duplicate locations stay unless the caller removes them.
        /// </summary>
        public static Func<WorkOrderVM, LookupVM> Map_WorkOrderVM_LookupVM =
        t => new LookupVM
        {
            OptionName = "Location",
            Text = t.Location
        };

        /// <summary>
        /// OptionName "WOTypeID" names the property the selected Id belongs to.
        /// Map_WorkOrderTypeDTO_LookupVM produces the same shape from the DTO.
        /// </summary>
        public static Func<WorkOrderTypeVM, LookupVM> Map_WorkOrderTypeVM_LookupVM =
        c => new LookupVM { Id = c.WOTypeID, Text = c.WOTypeName, OptionName = "WOTypeID" };

        /// <summary>
        /// Same pattern as the work order type lookup, with the fixed name "SRTypeID".
        /// Map_ServiceRequestTypeDTO_LookupVM produces the same shape from the DTO.
        /// </summary>
        public static Func<SRTypeVM, LookupVM> Map_SRTypeVM_LookupVM =
        c => new LookupVM { Id = c.SRTypeID, Text = c.SRTypeName, OptionName = "SRTypeID" };

        /// <summary>
        /// Text comes from the InspectionType string and OptionName is fixed to "InspectionTypeID".
        /// </summary>
        public static Func<InspectionTypeVM, LookupVM> Map_InspectionTypeVM_LookupVM =
        c => new LookupVM { Id = c.InspectionTypeID, Text = c.InspectionType, OptionName = "InspectionTypeID" };

        /// <summary>
        /// Text comes from the AssesmentType string and OptionName is fixed to "AssesmentTypeID".
        /// </summary>
        public static Func<AssesmentTypeVM, LookupVM> Map_AssesmentTypeVM_LookupVM =
        c => new LookupVM { Id = c.AssesmentTypeID, Text = c.AssesmentType, OptionName = "AssesmentTypeID" };

        /// <summary>
        /// OptionName is "MasterAddress", without an ID suffix, unlike most of the fixed names in
        /// this class.
        /// </summary>
        public static Func<MasterAddressVM, LookupVM> Map_MasterAddressVM_LookupVM =
        c => new LookupVM { Id = c.MasterAddressID, Text = c.Address, OptionName = "MasterAddress" };

        /// <summary>
        /// The crew id and name become Id and Text, with OptionName fixed to "CrewID";
        /// Map_CrewDTO_LookupVM builds the same shape from the DTO.
        /// </summary>
        public static Func<CrewVM, LookupVM> Map_CrewVM_LookupVM =
        c => new LookupVM { Id = c.CrewID, Text = c.CrewName, OptionName = "CrewID" };

        /// <summary>
        /// Carries the task's WOTypeID as TypeID, so each task lookup still records which work
        /// order type it belongs to. Map_TaskDTO_LookupVM leaves TypeID unset.
        /// </summary>
        public static Func<TaskVM, LookupVM> Map_TaskVM_LookupVM =
        t => new LookupVM
        {
            Id = t.TaskID,
            Text = t.TaskName,
            TypeID = t.WOTypeID,
        };

        /// <summary>
        /// The cause id and name become Id and Text.
        /// </summary>
        public static Func<CauseVM, LookupVM> Map_CauseVM_LookupVM =
        t => new LookupVM
        {
            Id = t.CauseID,
            Text = t.CauseName,
        };

        /// <summary>
        /// The resolution id and name become Id and Text.
        /// </summary>
        public static Func<ResolutionVM, LookupVM> Map_ResolutionVM_LookupVM =
        t => new LookupVM
        {
            Id = t.ResolutionID,
            Text = t.ResolutionName,
        };

        /// <summary>
        /// The project id and name become Id and Text; ParentProjectID is not carried.
        /// </summary>
        public static Func<ProjectVM, LookupVM> Map_ProjectVM_LookupVM =
        t => new LookupVM
        {
            Id = t.ProjectID,
            Text = t.ProjectName,
        };

        /// <summary>
        /// OptionName is the fixed string "Customer".
        /// </summary>
        public static Func<CustomerVM, LookupVM> Map_CustomerVM_LookupVM =
        c => new LookupVM { Id = c.CustomerID, Text = c.CustomerName, OptionName = "Customer" };

        /// <summary>
        /// The customer address row's AddressID and Address become Id and Text, with OptionName
        /// "Address".
        /// </summary>
        public static Func<CustomerAddressVM, LookupVM> Map_CustomerAddressVM_LookupVM =
        c => new LookupVM { Id = c.AddressID, Text = c.Address, OptionName = "Address" };

        /// <summary>
        /// Flattens an asset for list display. DepartmentID and Department are both chosen by
        /// whether DivisionID has a value, so the id and name always come from the same level. For
        /// example, DivisionID 12 gives DepartmentID 12 and Department = Division. A null
        /// DivisionID with ParentDivisionID 3 gives 3 and ParentDivision. If both ids are null,
        /// DepartmentID is null. The name follows the DivisionID test even when Division itself is
        /// null.
        /// </summary>
        public static Func<AssetVM, AssetListVM> Map_AssetVM_AssetListVM =
        assetVM => new AssetListVM
        {
            AssetID = assetVM.AssetID,
            AddressID = assetVM.AddressID,
            AMClass = assetVM.AMClass,
            AssetName = assetVM.AssetName,
            AssetNumber = assetVM.AssetNumber,
            ClassID = assetVM.ClassID,
            DepartmentID = assetVM.DivisionID.HasValue ? assetVM.DivisionID : assetVM.ParentDivisionID,
            ImageId = assetVM.ImageId,
            Address = assetVM.Address,
            Department = assetVM.DivisionID.HasValue ? assetVM.Division : assetVM.ParentDivision,
            CorrectiveCount = assetVM.CorrectiveCount,
            PreventativeCount = assetVM.PreventativeCount,
            IsActive = assetVM.IsActive
        };

        /// <summary>
        /// A null IsActive on the view model is stored as false rather than left undecided, so a
        /// cause saved without the flag counts as inactive.
        /// </summary>
        public static Func<CauseVM, CauseDTO> Map_CauseVM_CauseDTO =
        c => new CauseDTO
        {
            CauseID = c.CauseID,
            CauseName = c.CauseName,
            IsActive = c.IsActive ?? false,
            DepartmentID = c.DepartmentID,
            DomainID = c.DomainID,
            SortOrder = c.SortOrder,
        };

        /// <summary>
        /// IsActive is assigned as is, so the view model sees the stored flag unchanged.
        /// </summary>
        public static Func<CauseDTO, CauseVM> Map_CauseDTO_CauseVM =
        c => new CauseVM
        {
            CauseID = c.CauseID,
            CauseName = c.CauseName,
            IsActive = c.IsActive,
            DepartmentID = c.DepartmentID,
            DomainID = c.DomainID,
        };

        /// <summary>
        /// Copies crew fields one for one, including LeadName and SupervisorName alongside their
        /// ids, so both the keys and their display names travel with the crew.
        /// </summary>
        public static Func<CrewVM, CrewDTO> Map_CrewVM_CrewDTO =
        c => new CrewDTO
        {
            CrewID = c.CrewID,
            CrewName = c.CrewName,
            LeadID = c.LeadID,
            CrewNumber = c.CrewNumber,
            IsActive = c.IsActive,
            DepartmentID = c.DepartmentID,
            DomainID = c.DomainID,
            LeadName = c.LeadName,
            SupervisorID = c.SupervisorID,
            SupervisorName = c.SupervisorName,
        };

        /// <summary>
        /// Copies the same ten fields as Map_CrewVM_CrewDTO in the other direction.
        /// </summary>
        public static Func<CrewDTO, CrewVM> Map_CrewDTO_CrewVM =
        c => new CrewVM
        {
            CrewID = c.CrewID,
            CrewName = c.CrewName,
            LeadID = c.LeadID,
            CrewNumber = c.CrewNumber,
            IsActive = c.IsActive,
            DepartmentID = c.DepartmentID,
            DomainID = c.DomainID,
            LeadName = c.LeadName,
            SupervisorID = c.SupervisorID,
            SupervisorName = c.SupervisorName,
        };

        /// <summary>
        /// Copies the department's parent link, domain, active flag and sort order to the DTO. A
        /// chain of ParentDepartmentID values describes the tree that Map_DepartmentDTO_TreeVM
        /// rebuilds.
        /// </summary>
        public static Func<DepartmentVM, DepartmentDTO> Map_DepartmentVM_DepartmentDTO =
        d => new DepartmentDTO
        {
            DepartmentID = d.DepartmentID,
            DepartmentName = d.DepartmentName,
            ParentDepartmentID = d.ParentDepartmentID,
            IsActive = d.IsActive,
            DomainID = d.DomainID,
            SortOrder = d.SortOrder,
        };

        /// <summary>
        /// IsActive and SortOrder are copied into the screen model, so a read-then-save round trip
        /// keeps their stored values.
        /// </summary>
        public static Func<DepartmentDTO, DepartmentVM> Map_DepartmentDTO_DepartmentVM =
        d => new DepartmentVM
        {
            DepartmentID = d.DepartmentID,
            DepartmentName = d.DepartmentName,
            ParentDepartmentID = d.ParentDepartmentID,
            IsActive = d.IsActive == true,
            DomainID = d.DomainID,
            SortOrder = d.SortOrder,
        };

        /// <summary>
        /// The view model's DomainID is written to the DTO's CurrentDomainID, which is the one
        /// renamed field here. All four rates and both division levels are copied without change.
        /// </summary>
        public static Func<EmployeeVM, EmployeeDTO> Map_EmployeeVM_EmployeeDTO =
        e => new EmployeeDTO
        {
            EmployeeID = e.EmployeeID,
            EmployeeNumber = e.EmployeeNumber,
            FullName = e.FullName,
            FirstName = e.FirstName,
            LastName = e.LastName,
            HourlyRate = e.HourlyRate,
            HolidayRate = e.HolidayRate,
            OverTimeRate = e.OverTimeRate,
            OtherRate = e.OtherRate,
            UserID = e.UserID,
            SupervisorID = e.SupervisorID,
            IsActive = e.IsActive,
            IsLeadWorker = e.IsLeadWorker,
            IsSupervisor = e.IsSupervisor,
            CurrentDomainID = e.DomainID,
            ParentDivisionID = e.ParentDivisionID,
            ParentDivision = e.ParentDivision,
            DivisionID = e.DivisionID,
            Division = e.Division,
            IsResource = e.IsResource,
        };

        /// <summary>
        /// Builds a mention entry from an employee. Both name and username are the full name and id
        /// is EmployeeID, so the displayed name and the mention handle are the same text.
        /// </summary>
        public static Func<EmployeeDTO, CommentMentionVM> Map_EmployeeDTO_CommentMentionVM =
        e => new CommentMentionVM
        {
            id = e.EmployeeID,
            name = e.FullName,
            username = e.FullName,
        };

        /// <summary>
        /// Copies employee identity, rates, roles and both division levels from the DTO to the view
        /// model field for field.
        /// </summary>
        public static Func<EmployeeDTO, EmployeeVM> Map_EmployeeDTO_EmployeeVM =
        e => new EmployeeVM
        {
            EmployeeID = e.EmployeeID,
            EmployeeNumber = e.EmployeeNumber,
            FullName = e.FullName,
            FirstName = e.FirstName,
            LastName = e.LastName,
            HourlyRate = e.HourlyRate,
            HolidayRate = e.HolidayRate,
            OverTimeRate = e.OverTimeRate,
            OtherRate = e.OtherRate,
            UserID = e.UserID,
            SupervisorID = e.SupervisorID,
            IsActive = e.IsActive,
            IsLeadWorker = e.IsLeadWorker,
            IsSupervisor = e.IsSupervisor,
            ParentDivisionID = e.ParentDivisionID,
            ParentDivision = e.ParentDivision,
            DivisionID = e.DivisionID,
            Division = e.Division,
            IsResource = e.IsResource,
        };

        /// <summary>
        /// Copies equipment fields one for one. ResourceRoleID links the equipment to a resource
        /// role, and both division levels travel with their names.
        /// </summary>
        public static Func<EquipmentVM, EquipmentDTO> Map_EquipmentVM_EquipmentDTO =
        e => new EquipmentDTO
        {
            EquipmentID = e.EquipmentID,
            EquipmentName = e.EquipmentName,
            EquipmentNumber = e.EquipmentNumber,
            IsActive = e.IsActive,
            DomainID = e.DomainID,
            Status = e.Status,
            RateUnit = e.RateUnit,
            ResourceRoleID = e.ResourceRoleID,
            ParentDivisionID = e.ParentDivisionID,
            ParentDivision = e.ParentDivision,
            DivisionID = e.DivisionID,
            Division = e.Division,
        };

        /// <summary>
        /// Copies the same twelve fields as Map_EquipmentVM_EquipmentDTO in the other direction.
        /// </summary>
        public static Func<EquipmentDTO, EquipmentVM> Map_EquipmentDTO_EquipmentVM =
        e => new EquipmentVM
        {
            EquipmentID = e.EquipmentID,
            EquipmentName = e.EquipmentName,
            EquipmentNumber = e.EquipmentNumber,
            IsActive = e.IsActive,
            DomainID = e.DomainID,
            Status = e.Status,
            RateUnit = e.RateUnit,
            ResourceRoleID = e.ResourceRoleID,
            ParentDivisionID = e.ParentDivisionID,
            ParentDivision = e.ParentDivision,
            DivisionID = e.DivisionID,
            Division = e.Division,
        };

        /// <summary>
        /// Copies the task's flags (timesheet, main task, subtask), estimate, department, domain
        /// and sort order to the DTO.
        /// </summary>
        public static Func<TaskVM, TaskDTO> Map_TaskVM_TaskDTO =
        t => new TaskDTO
        {
            TaskID = t.TaskID,
            TaskName = t.TaskName,
            Description = t.Description,
            IsForTimeSheet = t.IsForTimeSheet,
            IsActive = t.IsActive,
            IsMainTask = t.IsMainTask,
            IsSubTask = t.IsSubTask,
            DepartmentID = t.DepartmentID,
            EstimatedUnits = t.EstimatedUnits,
            DomainID = t.DomainID,
            SortOrder = t.SortOrder
        };

        /// <summary>
        /// Copies the task's flags, estimate, department and domain back to the view model.
        /// </summary>
        public static Func<TaskDTO, TaskVM> Map_TaskDTO_TaskVM =
        t => new TaskVM
        {
            TaskID = t.TaskID,
            TaskName = t.TaskName,
            Description = t.Description,
            IsForTimeSheet = t.IsForTimeSheet,
            IsActive = t.IsActive,
            IsMainTask = t.IsMainTask,
            IsSubTask = t.IsSubTask,
            DepartmentID = t.DepartmentID,
            EstimatedUnits = t.EstimatedUnits,
            DomainID = t.DomainID,
        };

        /// <summary>
        /// Copies the link between a task and a service request type, with its sort order, to the
        /// DTO.
        /// </summary>
        public static Func<TaskTypeVM, TaskTypeDTO> Map_TaskTypeVM_TaskTypeDTO =
        t => new TaskTypeDTO
        {
            TaskID = t.TaskID,
            TaskTypeID = t.TaskTypeID,
            SRTypeID = t.SRTypeID,
            DomainID = t.DomainID,
            SortOrder = t.SortOrder
        };

        /// <summary>
        /// Copies the trip id, its work order id and its name to the DTO.
        /// </summary>
        public static Func<TripVM, WorkOrderTripDTO> Map_TripVM_WorkOrderTripDTO =
        t => new WorkOrderTripDTO
        {
            TripID = t.TripID,
            WOID = t.WOID,
            TripName = t.TripName,
        };

        /// <summary>
        /// Copies the trip id, work order id and trip name back to the view model.
        /// </summary>
        public static Func<WorkOrderTripDTO, TripVM> Map_WorkOrderTripDTO_TripVM =
        t => new TripVM
        {
            TripID = t.TripID,
            WOID = t.WOID,
            TripName = t.TripName,
        };

        /// <summary>
        /// Copies the same five task type fields back to the view model, sort order included.
        /// </summary>
        public static Func<TaskTypeDTO, TaskTypeVM> Map_TaskTypeDTO_TaskTypeVM =
        t => new TaskTypeVM
        {
            TaskID = t.TaskID,
            TaskTypeID = t.TaskTypeID,
            SRTypeID = t.SRTypeID,
            DomainID = t.DomainID,
            SortOrder = t.SortOrder
        };

        /// <summary>
        /// Copies craft fields, sort order included, to the DTO.
        /// </summary>
        public static Func<CraftVM, CraftDTO> Map_CraftVM_CraftDTO =
        t => new CraftDTO
        {
            CraftID = t.CraftID,
            CraftName = t.CraftName,
            IsActive = t.IsActive,
            DepartmentID = t.DepartmentID,
            DomainID = t.DomainID,
            SortOrder = t.SortOrder,
        };

        /// <summary>
        /// Copies the same six craft fields back to the view model, so a read-then-save round trip
        /// keeps them.
        /// </summary>
        public static Func<CraftDTO, CraftVM> Map_CraftDTO_CraftVM =
        t => new CraftVM
        {
            CraftID = t.CraftID,
            CraftName = t.CraftName,
            IsActive = t.IsActive,
            DepartmentID = t.DepartmentID,
            DomainID = t.DomainID,
            SortOrder = t.SortOrder,
        };

        /// <summary>
        /// The task DTO id and name become Id and Text; TypeID stays unset, unlike
        /// Map_TaskVM_LookupVM.
        /// </summary>
        public static Func<TaskDTO, LookupVM> Map_TaskDTO_LookupVM =
        t => new LookupVM
        {
            Id = t.TaskID,
            Text = t.TaskName,
        };

        /// <summary>
        /// Copies vendor fields one for one. HourlyRate, ResourceRoleID and both division levels
        /// move without change.
        /// </summary>
        public static Func<VendorContractorVM, VendorDTO> Map_VendorContractorVM_VendorDTO =
        v => new VendorDTO
        {
            VendorID = v.VendorID,
            VendorNumber = v.VendorNumber,
            VendorName = v.VendorName,
            VendorType = v.VendorType,
            IsActive = v.IsActive,
            HourlyRate = v.HourlyRate,
            DomainID = v.DomainID,
            ContactName = v.ContactName,
            ResourceRoleID = v.ResourceRoleID,
            ParentDivisionID = v.ParentDivisionID,
            ParentDivision = v.ParentDivision,
            DivisionID = v.DivisionID,
            Division = v.Division,
        };

        /// <summary>
        /// Copies the same thirteen vendor fields as Map_VendorContractorVM_VendorDTO in the other
        /// direction.
        /// </summary>
        public static Func<VendorDTO, VendorContractorVM> Map_VendorDTO_VendorContractorVM =
        v => new VendorContractorVM
        {
            VendorID = v.VendorID,
            VendorNumber = v.VendorNumber,
            VendorName = v.VendorName,
            VendorType = v.VendorType,
            IsActive = v.IsActive,
            HourlyRate = v.HourlyRate,
            DomainID = v.DomainID,
            ContactName = v.ContactName,
            ResourceRoleID = v.ResourceRoleID,
            ParentDivisionID = v.ParentDivisionID,
            ParentDivision = v.ParentDivision,
            DivisionID = v.DivisionID,
            Division = v.Division,
        };

        /// <summary>
        /// Copies work order type fields, sort order included, to the DTO.
        /// </summary>
        public static Func<WorkOrderTypeVM, WorkOrderTypeDTO> Map_WorkOrderTypeVM_WorkOrderTypeDTO =
        w => new WorkOrderTypeDTO
        {
            WOTypeID = w.WOTypeID,
            WOTypeName = w.WOTypeName,
            IsActive = w.IsActive,
            DomainID = w.DomainID,
            DepartmentID = w.DepartmentID,
            SortOrder = w.SortOrder,
        };

        /// <summary>
        /// Copies the work order type id, name, active flag, domain and department back to the view
        /// model.
        /// </summary>
        public static Func<WorkOrderTypeDTO, WorkOrderTypeVM> Map_WorkOrderTypeDTO_WorkOrderTypeVM =
        w => new WorkOrderTypeVM
        {
            WOTypeID = w.WOTypeID,
            WOTypeName = w.WOTypeName,
            IsActive = w.IsActive,
            DomainID = w.DomainID,
            DepartmentID = w.DepartmentID,
        };

        /// <summary>
        /// Copies the asset class, including its parent link and life-cycle values (UsefulLife,
        /// FinancialLife, InflationValue) and PMRequired, to the DTO.
        /// </summary>
        public static Func<ClassVM, ClassDTO> Map_ClassVM_ClassDTO =
        c => new ClassDTO
        {
            ClassID = c.ClassID,
            ParentClassID = c.ParentClassID,
            ClassName = c.ClassName,
            DomainID = c.DomainID,
            ShowParentUDF = c.ShowParentUDF,
            UsefulLife = c.UsefulLife,
            FinancialLife = c.FinancialLife,
            InflationValue = c.InflationValue,
            PMRequired = c.PMRequired,
        };

        /// <summary>
        /// Copies the same nine class fields back to the view model.
        /// </summary>
        public static Func<ClassDTO, ClassVM> Map_ClassDTO_ClassVM =
        c => new ClassVM
        {
            ClassID = c.ClassID,
            ParentClassID = c.ParentClassID,
            ClassName = c.ClassName,
            DomainID = c.DomainID,
            ShowParentUDF = c.ShowParentUDF,
            UsefulLife = c.UsefulLife,
            FinancialLife = c.FinancialLife,
            InflationValue = c.InflationValue,
            PMRequired = c.PMRequired,
        };

        /// <summary>
        /// Copies the category id, name, parent link and domain to the DTO.
        /// </summary>
        public static Func<CategoryVM, CategoryDTO> Map_CategoryVM_CategoryDTO =
        c => new CategoryDTO
        {
            CategoryID = c.CategoryID,
            CategoryName = c.CategoryName,
            ParentCategoryID = c.ParentCategoryID,
            DomainID = c.DomainID,
        };

        /// <summary>
        /// Copies the category id, name, parent link and domain back to the view model.
        /// </summary>
        public static Func<CategoryDTO, CategoryVM> Map_CategoryDTO_CategoryVM =
        c => new CategoryVM
        {
            CategoryID = c.CategoryID,
            CategoryName = c.CategoryName,
            ParentCategoryID = c.ParentCategoryID,
            DomainID = c.DomainID,
        };

        /// <summary>
        /// As with causes, a null IsActive is stored as false.
        /// </summary>
        public static Func<ResolutionVM, ResolutionDTO> Map_ResolutionVM_ResolutionDTO =
        r => new ResolutionDTO
        {
            ResolutionID = r.ResolutionID,
            ResolutionName = r.ResolutionName,
            IsActive = r.IsActive ?? false,
            DomainID = r.DomainID,
            DepartmentID = r.DepartmentID,
            SortOrder = r.SortOrder,
        };

        /// <summary>
        /// IsActive is passed through unchanged to the view model.
        /// </summary>
        public static Func<ResolutionDTO, ResolutionVM> Map_ResolutionDTO_ResolutionVM =
        r => new ResolutionVM
        {
            ResolutionID = r.ResolutionID,
            ResolutionName = r.ResolutionName,
            IsActive = r.IsActive,
            DomainID = r.DomainID,
            DepartmentID = r.DepartmentID,
        };

        /// <summary>
        /// Copies the meter type, its IsHigher flag, active flag, sort order and domain to the DTO.
        /// </summary>
        public static Func<MeterTypeVM, MeterTypeDTO> Map_MeterTypeVM_MeterTypeDTO =
        m => new MeterTypeDTO
        {
            MeterTypeID = m.MeterTypeID,
            MeterType = m.MeterType,
            IsActive = m.IsActive,
            IsHigher = m.IsHigher,
            SortOrder = m.SortOrder,
            DomainID = m.DomainID,
        };

        /// <summary>
        /// Copies the same six meter type fields back to the view model.
        /// </summary>
        public static Func<MeterTypeDTO, MeterTypeVM> Map_MeterTypeDTO_MeterTypeVM =
        m => new MeterTypeVM
        {
            MeterTypeID = m.MeterTypeID,
            MeterType = m.MeterType,
            IsActive = m.IsActive,
            IsHigher = m.IsHigher,
            SortOrder = m.SortOrder,
            DomainID = m.DomainID,
        };

        /// <summary>
        /// Copies the signed-in employee's identity, rates, role flags, user name, domain and
        /// divisions field for field. Unlike the plain employee mappers, DomainID keeps its own
        /// name on both sides.
        /// </summary>
        public static Func<LoggedInEmployeeDTO, LoggedInEmployeeVM> Logged_In_EmployeeDTO_Logged_In_EmployeeVM =
        e => new LoggedInEmployeeVM
        {
            EmployeeID = e.EmployeeID,
            EmployeeNumber = e.EmployeeNumber,
            IsActive = e.IsActive,
            FullName = e.FullName,
            FirstName = e.FirstName,
            LastName = e.LastName,
            HourlyRate = e.HourlyRate,
            HolidayRate = e.HolidayRate,
            OverTimeRate = e.OverTimeRate,
            OtherRate = e.OtherRate,
            UserID = e.UserID,
            SupervisorID = e.SupervisorID,
            IsSupervisor = e.IsSupervisor,
            IsLeadWorker = e.IsLeadWorker,
            IsResource = e.IsResource,
            UserName = e.UserName,
            DomainID = e.DomainID,
            ParentDivisionID = e.ParentDivisionID,
            ParentDivision = e.ParentDivision,
            DivisionID = e.DivisionID,
            Division = e.Division
        };

        /// <summary>
        /// Copies the same twenty-one fields as Logged_In_EmployeeDTO_Logged_In_EmployeeVM in the
        /// other direction.
        /// </summary>
        public static Func<LoggedInEmployeeVM, LoggedInEmployeeDTO> Logged_In_EmployeeVM_Logged_In_EmployeeDTO =
             e => new LoggedInEmployeeDTO
             {
                 EmployeeID = e.EmployeeID,
                 EmployeeNumber = e.EmployeeNumber,
                 IsActive = e.IsActive,
                 FullName = e.FullName,
                 FirstName = e.FirstName,
                 LastName = e.LastName,
                 HourlyRate = e.HourlyRate,
                 HolidayRate = e.HolidayRate,
                 OverTimeRate = e.OverTimeRate,
                 OtherRate = e.OtherRate,
                 UserID = e.UserID,
                 SupervisorID = e.SupervisorID,
                 IsSupervisor = e.IsSupervisor,
                 IsLeadWorker = e.IsLeadWorker,
                 IsResource = e.IsResource,
                 UserName = e.UserName,
                 DomainID = e.DomainID,
                 ParentDivisionID = e.ParentDivisionID,
                 ParentDivision = e.ParentDivision,
                 DivisionID = e.DivisionID,
                 Division = e.Division
             };

        /// <summary>
        /// Copies project fields, including ParentProjectID, so nested projects keep their parent
        /// link.
        /// </summary>
        public static Func<ProjectVM, ProjectDTO> Map_ProjectVM_ProjectDTO =
        p => new ProjectDTO
        {
            ProjectID = p.ProjectID,
            ParentProjectID = p.ParentProjectID,
            ProjectName = p.ProjectName,
            ProjectNumber = p.ProjectNumber,
            ProjectPriority = p.ProjectPriority,
            ProjectStatus = p.ProjectStatus,
            ProjectType = p.ProjectType,
            DomainID = p.DomainID,
        };

        /// <summary>
        /// Copies the same eight project fields back to the view model.
        /// </summary>
        public static Func<ProjectDTO, ProjectVM> Map_ProjectDTO_ProjectVM =
        p => new ProjectVM
        {
            ProjectID = p.ProjectID,
            ParentProjectID = p.ParentProjectID,
            ProjectName = p.ProjectName,
            ProjectNumber = p.ProjectNumber,
            ProjectPriority = p.ProjectPriority,
            ProjectStatus = p.ProjectStatus,
            ProjectType = p.ProjectType,
            DomainID = p.DomainID,
        };

        /// <summary>
        /// Copies the work order priority, including color, default flag, WOTask and TimeInHours,
        /// to the DTO.
        /// </summary>
        public static Func<WOPriorityVM, WOPriorityDTO> Map_WOPriorityVM_WOPriorityDTO =
        p => new WOPriorityDTO
        {
            Color = p.Color,
            PriorityID = p.PriorityID,
            PriorityText = p.PriorityText,
            PriorityValue = p.PriorityValue,
            IsActive = p.IsActive,
            IsDefault = p.IsDefault,
            OptionInitial = p.OptionInitial,
            SortOrder = p.SortOrder,
            WOTask = p.WOTask,
            DomainID = p.DomainID,
            TimeInHours = p.TimeInHours,
        };

        /// <summary>
        /// Copies the same eleven priority fields back to the view model.
        /// </summary>
        public static Func<WOPriorityDTO, WOPriorityVM> Map_WOPriorityDTO_WOPriorityVM =
        p => new WOPriorityVM
        {
            Color = p.Color,
            PriorityID = p.PriorityID,
            PriorityText = p.PriorityText,
            PriorityValue = p.PriorityValue,
            IsActive = p.IsActive,
            IsDefault = p.IsDefault,
            OptionInitial = p.OptionInitial,
            SortOrder = p.SortOrder,
            WOTask = p.WOTask,
            DomainID = p.DomainID,
            TimeInHours = p.TimeInHours,
        };

        /// <summary>
        /// Copies the service request priority to the DTO. It has the same shape as the work order
        /// version except that SRType takes the place of WOTask.
        /// </summary>
        public static Func<SRPriorityVM, SRPriorityDTO> Map_SRPriorityVM_SRPriorityDTO =
        p => new SRPriorityDTO
        {
            Color = p.Color,
            PriorityID = p.PriorityID,
            PriorityText = p.PriorityText,
            PriorityValue = p.PriorityValue,
            IsActive = p.IsActive,
            IsDefault = p.IsDefault,
            OptionInitial = p.OptionInitial,
            SortOrder = p.SortOrder,
            SRType = p.SRType,
            DomainID = p.DomainID,
            TimeInHours = p.TimeInHours,
        };

        /// <summary>
        /// Copies the same eleven fields back to the view model.
        /// </summary>
        public static Func<SRPriorityDTO, SRPriorityVM> Map_SRPriorityDTO_SRPriorityVM =
        p => new SRPriorityVM
        {
            Color = p.Color,
            PriorityID = p.PriorityID,
            PriorityText = p.PriorityText,
            PriorityValue = p.PriorityValue,
            IsActive = p.IsActive,
            IsDefault = p.IsDefault,
            OptionInitial = p.OptionInitial,
            SortOrder = p.SortOrder,
            SRType = p.SRType,
            DomainID = p.DomainID,
            TimeInHours = p.TimeInHours,
        };

        /// <summary>
        /// Builds a priority lookup without an Id. PriorityText serves as both Text and OptionID,
        /// and PriorityValue goes to OptionValue, so consumers identify the chosen priority by its
        /// text. OptionName is fixed to "WOPriority".
        /// </summary>
        public static Func<WOPriorityVM, LookupVM> Map_WOPriorityVM_LookupVM =
        c => new LookupVM { Text = c.PriorityText, Color = c.Color, OptionName = "WOPriority", OptionID = c.PriorityText, WOTask = c.WOTask, TimeInHours = c.TimeInHours, OptionValue = c.PriorityValue };

        /// <summary>
        /// Unlike the work order priority lookup, Text is PriorityValue here while OptionID is
        /// still PriorityText. OptionName is fixed to "SRPriority", SRType is carried, and no Id is
        /// set.
        /// </summary>
        public static Func<SRPriorityVM, LookupVM> Map_SRPriorityVM_LookupVM =
        c => new LookupVM { Text = c.PriorityValue, Color = c.Color, OptionName = "SRPriority", OptionID = c.PriorityText, SRType = c.SRType, TimeInHours = c.TimeInHours };

        /// <summary>
        /// Copies the inventory class with its parent link, account number, sort order and domain
        /// to the DTO.
        /// </summary>
        public static Func<PIClassVM, PIClassDTO> Map_PIClassVM_PIClassDTO =
        p => new PIClassDTO
        {
            ClassID = p.ClassID,
            ClassName = p.ClassName,
            ParentClassID = p.ParentClassID,
            AccountNumber = p.AccountNumber,
            SortOrder = p.SortOrder,
            DomainID = p.DomainID,
        };

        /// <summary>
        /// Copies the same six inventory class fields back to the view model.
        /// </summary>
        public static Func<PIClassDTO, PIClassVM> Map_PIClassDTO_PIClassVM =
        p => new PIClassVM
        {
            ClassID = p.ClassID,
            ClassName = p.ClassName,
            ParentClassID = p.ParentClassID,
            AccountNumber = p.AccountNumber,
            SortOrder = p.SortOrder,
            DomainID = p.DomainID,
        };

        /// <summary>
        /// Copies the inspection type id, name, domain and active flag to the DTO.
        /// </summary>
        public static Func<InspectionTypeVM, InspectionTypeDTO> Map_InspectionTypeVM_InspectionTypeDTO =
        i => new InspectionTypeDTO
        {
            InspectionTypeID = i.InspectionTypeID,
            InspectionType = i.InspectionType,
            DomainID = i.DomainID,
            IsActive = i.IsActive,
        };

        /// <summary>
        /// Copies the four inspection type fields back to the view model.
        /// </summary>
        public static Func<InspectionTypeDTO, InspectionTypeVM> Map_InspectionTypeDTO_InspectionTypeVM =
        i => new InspectionTypeVM
        {
            InspectionTypeID = i.InspectionTypeID,
            InspectionType = i.InspectionType,
            DomainID = i.DomainID,
            IsActive = i.IsActive,
        };

        /// <summary>
        /// Copies the assessment type id, name, domain and active flag to the DTO.
        /// </summary>
        public static Func<AssesmentTypeVM, AssesmentTypeDTO> Map_AssesmentTypeVM_AssesmentTypeDTO =
        a => new AssesmentTypeDTO
        {
            AssesmentTypeID = a.AssesmentTypeID,
            AssesmentType = a.AssesmentType,
            DomainID = a.DomainID,
            IsActive = a.IsActive,
        };

        /// <summary>
        /// Copies the four assessment type fields back to the view model.
        /// </summary>
        public static Func<AssesmentTypeDTO, AssesmentTypeVM> Map_AssesmentTypeDTO_AssesmentTypeVM =
        a => new AssesmentTypeVM
        {
            AssesmentTypeID = a.AssesmentTypeID,
            AssesmentType = a.AssesmentType,
            DomainID = a.DomainID,
            IsActive = a.IsActive,
        };

        /// <summary>
        /// Converts SRTypeVM to ServiceRequestTypeDTO, copying the estimate, department and sort
        /// order.
        /// </summary>
        public static Func<SRTypeVM, ServiceRequestTypeDTO> Map_ServiceRequestTypeVM_ServiceRequestTypeDTO =
        s => new ServiceRequestTypeDTO
        {
            SRTypeID = s.SRTypeID,
            SRTypeName = s.SRTypeName,
            IsActive = s.IsActive,
            DomainID = s.DomainID,
            EstimatedUnits = s.EstimatedUnits,
            DepartmentID = s.DepartmentID,
            SortOrder = s.SortOrder,
        };

        /// <summary>
        /// Copies the service request type id, name, active flag, domain, estimate and department
        /// back to SRTypeVM.
        /// </summary>
        public static Func<ServiceRequestTypeDTO, SRTypeVM> Map_ServiceRequestTypeDTO_ServiceRequestTypeVM =
        s => new SRTypeVM
        {
            SRTypeID = s.SRTypeID,
            SRTypeName = s.SRTypeName,
            IsActive = s.IsActive,
            DomainID = s.DomainID,
            EstimatedUnits = s.EstimatedUnits,
            DepartmentID = s.DepartmentID,
        };

        /// <summary>
        /// Copies the warehouse, including AddressID, AccountNumber and ShowInStore, to the DTO.
        /// </summary>
        public static Func<WarehouseVM, WarehouseDTO> Map_WarehouseVM_WarehouseDTO =
        w => new WarehouseDTO
        {
            WarehouseID = w.WarehouseID,
            WarehouseName = w.WarehouseName,
            Contact = w.Contact,
            AddressID = w.AddressID,
            SortOrder = w.SortOrder,
            AccountNumber = w.AccountNumber,
            DomainID = w.DomainID,
            ShowInStore = w.ShowInStore
        };

        /// <summary>
        /// Copies the same eight warehouse fields back to the view model.
        /// </summary>
        public static Func<WarehouseDTO, WarehouseVM> Map_WarehouseDTO_WarehouseVM =
        w => new WarehouseVM
        {
            WarehouseID = w.WarehouseID,
            WarehouseName = w.WarehouseName,
            Contact = w.Contact,
            AddressID = w.AddressID,
            SortOrder = w.SortOrder,
            AccountNumber = w.AccountNumber,
            DomainID = w.DomainID,
            ShowInStore = w.ShowInStore
        };

        /// <summary>
        /// Text is the account number string, keyed by AccountNumberID.
        /// </summary>
        public static Func<AccountNumberVM, LookupVM> Map_AccountNumberVM_LookupVM =
        a => new LookupVM { Id = a.AccountNumberID, Text = a.AccountNumber };

        /// <summary>
        /// Copies an option row, including its table id, color and default flag, to the DTO.
        /// </summary>
        public static Func<OptionVM, OptionDTO> Map_OptionVM_OptionDTO =
        o => new OptionDTO
        {
            ID = o.ID,
            OptionID = o.OptionID,
            OptionName = o.OptionName,
            OptionTableID = o.OptionTableID,
            OptionValue = o.OptionValue,
            IsActive = o.IsActive,
            IsDefault = o.IsDefault,
            DomainID = o.DomainID,
            SortOrder = o.SortOrder,
            Color = o.Color,
        };

        /// <summary>
        /// Copies the same ten option fields back to the view model.
        /// </summary>
        public static Func<OptionDTO, OptionVM> Map_OptionDTO_OptionVM =
        o => new OptionVM
        {
            ID = o.ID,
            OptionID = o.OptionID,
            OptionName = o.OptionName,
            OptionTableID = o.OptionTableID,
            OptionValue = o.OptionValue,
            IsActive = o.IsActive,
            IsDefault = o.IsDefault,
            DomainID = o.DomainID,
            SortOrder = o.SortOrder,
            Color = o.Color,
        };

        /// <summary>
        /// Copies WarehouseID and ParentLocationID, which together place a location inside a
        /// warehouse and under any parent location.
        /// </summary>
        public static Func<PILocationVM, PILocationDTO> Map_PILocationVM_PILocationDTO =
        c => new PILocationDTO
        {
            LocationID = c.LocationID,
            LocationName = c.LocationName,
            WarehouseID = c.WarehouseID,
            ParentLocationID = c.ParentLocationID,
            DomainID = c.DomainID,
            SortOrder = c.SortOrder,
        };

        /// <summary>
        /// Copies the same six location fields back to the view model.
        /// </summary>
        public static Func<PILocationDTO, PILocationVM> Map_PILocationDTO_PILocationVM =
        c => new PILocationVM
        {
            LocationID = c.LocationID,
            LocationName = c.LocationName,
            WarehouseID = c.WarehouseID,
            ParentLocationID = c.ParentLocationID,
            DomainID = c.DomainID,
            SortOrder = c.SortOrder,
        };

        /// <summary>
        /// Copies each caption and validation setting (required, min and max length, regex)
        /// together with its message, so every rule reaches the view model with its text.
        /// </summary>
        public static Func<EntityCaptionDTO, EntityCaptionVM> Map_EntityCaptionDTO_EntityCaptionVM =
        c => new EntityCaptionVM
        {
            Caption = c.Caption,
            CustomValMsg = c.CustomValMsg,
            Entity = c.Entity,
            EntityCaptionID = c.EntityCaptionID,
            Field = c.Field,
            FieldType = c.FieldType,
            FieldTypeMsg = c.FieldTypeMsg,
            IsRequired = c.IsRequired,
            IsRequiredMsg = c.IsRequiredMsg,
            Language = c.Language,
            MaxLength = c.MaxLength,
            MaxLengthMsg = c.MaxLengthMsg,
            MinLength = c.MinLength,
            MinLengthMsg = c.MinLengthMsg,
            Regex = c.Regex,
            RegexMsg = c.RegexMsg,
        };

        /// <summary>
        /// MaxLength and MinLength are copied to the stored row along with their messages, so
        /// length limits edited on the screen model are persisted by this mapper.
        /// </summary>
        public static Func<EntityCaptionVM, EntityCaptionDTO> Map_EntityCaptionVM_EntityCaptionDTO =
        c => new EntityCaptionDTO
        {
            Caption = c.Caption,
            CustomValMsg = c.CustomValMsg,
            Entity = c.Entity,
            EntityCaptionID = c.EntityCaptionID,
            Field = c.Field,
            FieldType = c.FieldType,
            FieldTypeMsg = c.FieldTypeMsg,
            IsRequired = c.IsRequired,
            IsRequiredMsg = c.IsRequiredMsg,
            Language = c.Language,
            MaxLength = c.MaxLength ?? 0,
            MaxLengthMsg = c.MaxLengthMsg,
            MinLength = c.MinLength ?? 0,
            MinLengthMsg = c.MinLengthMsg,
            Regex = c.Regex,
            RegexMsg = c.RegexMsg,
        };

        /// <summary>
        /// Copies the saved filter's property, operator, module and default flag to the DTO.
        /// </summary>
        public static Func<FilterOptionVM, FilterOptionDTO> Map_FilterOptionVM_FilterOptionDTO =
        f => new FilterOptionDTO
        {
            FilterID = f.FilterID,
            Property = f.Property,
            ModuleID = f.ModuleID,
            DefaultFilter = f.DefaultFilter,
            Name = f.Name,
            Operator = f.Operator,
        };

        /// <summary>
        /// Copies the six filter fields back to the view model.
        /// </summary>
        public static Func<FilterOptionDTO, FilterOptionVM> Map_FilterOptionDTO_FilterOptionVM =
        f => new FilterOptionVM
        {
            FilterID = f.FilterID,
            Property = f.Property,
            ModuleID = f.ModuleID,
            DefaultFilter = f.DefaultFilter,
            Name = f.Name,
            Operator = f.Operator,
        };

        /// <summary>
        /// Besides copying the column fields, stores the entire view model, as produced by
        /// SerializationHelper.Serialize, in ClassAttribute. Fields such as ClassID and SortOrder
        /// therefore appear both as columns and inside that text.
        /// </summary>
        public static Func<ClassAttributeZoneVM, ClassAttributeDTO> Map_ClassAttributeZoneVM_ClassAttributeDTO =
        f => new ClassAttributeDTO
        {
            ClassID = f.ClassID,
            SortOrder = f.SortOrder,
            ClassAttribute = SerializationHelper.Serialize(f),
            DomainID = f.DomainID,
            ClassAttributeZoneID = f.ClassAttributeZoneID,
            DockZone = f.DockZone,
        };

        /// <summary>
        /// Builds the view model from the column fields; the serialized ClassAttribute text is not
        /// read here. A null ClassAttributeZoneID becomes 0.
        /// </summary>
        public static Func<ClassAttributeDTO, ClassAttributeZoneVM> Map_ClassAttributeDTO_ClassAttributeZoneVM =
        f => new ClassAttributeZoneVM
        {
            ClassID = f.ClassID,
            SortOrder = f.SortOrder,
            DomainID = f.DomainID,
            ClassAttributeZoneID = f.ClassAttributeZoneID ?? 0,
            DockZone = f.DockZone,
        };

        /// <summary>
        /// Like the class attribute mapper, serializes the whole pay type view model into the
        /// PayTypeMaster field next to the copied columns.
        /// </summary>
        public static Func<PayTypeMasterVM, PayTypeMasterDTO> Map_PayTypeMasterVM_PayTypeMasterDTO =
        c => new PayTypeMasterDTO
        {
            PayTypeMasterID = c.PayTypeMasterID,
            PayTypeModule = c.PayTypeModule,
            PayType = c.PayType,
            IsDefault = c.IsDefault,
            DomainID = c.DomainID,
            SortOrder = c.SortOrder,
            PayTypeMaster = SerializationHelper.Serialize(c),
        };

        /// <summary>
        /// Rebuilds the view model from the six column fields; the serialized PayTypeMaster text is
        /// not read.
        /// </summary>
        public static Func<PayTypeMasterDTO, PayTypeMasterVM> Map_PayTypeMasterDTO_PayTypeMasterVM =
        c => new PayTypeMasterVM
        {
            PayTypeMasterID = c.PayTypeMasterID,
            PayTypeModule = c.PayTypeModule,
            PayType = c.PayType,
            IsDefault = c.IsDefault,
            DomainID = c.DomainID,
            SortOrder = c.SortOrder,
        };

        /// <summary>
        /// A null IsActive is saved as false. ParentRoleID stays nullable here, whereas the tree
        /// mappers turn null into 0.
        /// </summary>
        public static Func<ResourceRoleVM, ResourceRoleDTO> Map_ResourceRoleVM_ResourceRoleDTO =
        t => new ResourceRoleDTO
        {
            ResourceRoleID = t.ResourceRoleID,
            RoleName = t.RoleName,
            RoleRate = t.RoleRate,
            ParentRoleID = t.ParentRoleID,
            IsActive = t.IsActive ?? false,
            DepartmentID = t.DepartmentID,
            DomainID = t.DomainID,
            ResourceType = t.ResourceType,
        };

        /// <summary>
        /// Also applies IsActive ?? false on the way back, so a role loaded without the flag shows
        /// as inactive.
        /// </summary>
        public static Func<ResourceRoleDTO, ResourceRoleVM> Map_ResourceRoleDTO_ResourceRoleVM =
        t => new ResourceRoleVM
        {
            ResourceRoleID = t.ResourceRoleID,
            RoleName = t.RoleName,
            RoleRate = t.RoleRate,
            ParentRoleID = t.ParentRoleID,
            IsActive = t.IsActive ?? false,
            DepartmentID = t.DepartmentID,
            DomainID = t.DomainID,
            ResourceType = t.ResourceType,
        };

        /// <summary>
        /// Copies the domain id and name to the DTO.
        /// </summary>
        public static Func<DomainVM, DomainDTO> Map_DomainVM_DomainDTO =
        f => new DomainDTO
        {
            DomainID = f.DomainID,
            DomainName = f.DomainName,
        };

        /// <summary>
        /// Converts QuarevikObjectVM to ObjectDTO, copying the three availability and security
        /// flags.
        /// </summary>
        public static Func<QuarevikObjectVM, ObjectDTO> Map_ObjectVM_ObjectDTO =
        p => new ObjectDTO
        {
            ObjectID = p.ObjectID,
            ObjectName = p.ObjectName,
            ObjectType = p.ObjectType,
            IsUDFAvail = p.IsUDFAvail,
            IsOptionAvail = p.IsOptionAvail,
            IsSecurityMod = p.IsSecurityMod,
        };

        /// <summary>
        /// Copies the object id, name, type and three flags back to QuarevikObjectVM.
        /// </summary>
        public static Func<ObjectDTO, QuarevikObjectVM> Map_ObjectDTO_ObjectVM =
        p => new QuarevikObjectVM
        {
            ObjectID = p.ObjectID,
            ObjectName = p.ObjectName,
            ObjectType = p.ObjectType,
            IsUDFAvail = p.IsUDFAvail,
            IsOptionAvail = p.IsOptionAvail,
            IsSecurityMod = p.IsSecurityMod,
        };

        /// <summary>
        /// Copies the conversion pair and its ConvValue to the DTO.
        /// </summary>
        public static Func<UOMConvertVM, UOMConvertDTO> Map_UOMConvertVM_UOMConvertDTO =
        p => new UOMConvertDTO
        {
            UOMConvID = p.UOMConvID,
            ConvFrom = p.ConvFrom,
            ConvTo = p.ConvTo,
            ConvValue = p.ConvValue,
        };

        /// <summary>
        /// Copies the four conversion fields back to the view model.
        /// </summary>
        public static Func<UOMConvertDTO, UOMConvertVM> Map_UOMConvertDTO_UOMConvertVM =
        p => new UOMConvertVM
        {
            UOMConvID = p.UOMConvID,
            ConvFrom = p.ConvFrom,
            ConvTo = p.ConvTo,
            ConvValue = p.ConvValue,
        };

        /// <summary>
        /// Copies shape file metadata, including its path, unique column name and type and
        /// HasAssets, to the DTO.
        /// </summary>
        public static Func<ShapeFileVM, ShapeFileDTO> Map_ShapeFileVM_ShapeFileDTO =
        p => new ShapeFileDTO
        {
            ShapeFileID = p.ShapeFileID,
            DomainID = p.DomainID,
            ShapeFileName = p.ShapeFileName,
            ShapeFilePath = p.ShapeFilePath,
            Description = p.Description,
            UniqueColumnName = p.UniqueColumnName,
            UniqueColumnType = p.UniqueColumnType,
            HasAssets = p.HasAssets,
        };

        /// <summary>
        /// Copies the same eight shape file fields back to the view model.
        /// </summary>
        public static Func<ShapeFileDTO, ShapeFileVM> Map_ShapeFileDTO_ShapeFileVM =
        p => new ShapeFileVM
        {
            ShapeFileID = p.ShapeFileID,
            DomainID = p.DomainID,
            ShapeFileName = p.ShapeFileName,
            ShapeFilePath = p.ShapeFilePath,
            Description = p.Description,
            UniqueColumnName = p.UniqueColumnName,
            UniqueColumnType = p.UniqueColumnType,
            HasAssets = p.HasAssets,
        };

        /// <summary>
        /// RecentIds is copied as a single value without parsing, so its format is decided wherever
        /// it is built or read.
        /// </summary>
        public static Func<RecentViewVM, RecentViewDTO> Map_RecentViewVM_RecentViewDTO =
        p => new RecentViewDTO
        {
            ObjectId = p.ObjectId,
            UserId = p.UserId,
            RecentIds = p.RecentIds,
        };

        /// <summary>
        /// Copies ObjectId, UserId and RecentIds back unchanged.
        /// </summary>
        public static Func<RecentViewDTO, RecentViewVM> Map_RecentViewDTO_RecentViewVM =
        p => new RecentViewVM
        {
            ObjectId = p.ObjectId,
            UserId = p.UserId,
            RecentIds = p.RecentIds,
        };

        /// <summary>
        /// The Label is trimmed before saving, so "  Name " is stored as "Name". A null Label makes
        /// Trim throw NullReferenceException.
        /// </summary>
        public static Func<ViewCaptionVM, ViewCaptionDTO> Map_ViewCaptionVM_ViewCaptionDTO =
        p => new ViewCaptionDTO
        {
            ViewCaptionID = p.ViewCaptionID,
            Module = p.Module,
            Label = p.Label.Trim(),
            Caption = p.Caption,
            Language = p.Language,
        };

        /// <summary>
        /// Copies the label as stored, with no trimming on the way back.
        /// </summary>
        public static Func<ViewCaptionDTO, ViewCaptionVM> Map_ViewCaptionDTO_ViewCaptionVM =
        p => new ViewCaptionVM
        {
            ViewCaptionID = p.ViewCaptionID,
            Module = p.Module,
            Label = p.Label,
            Caption = p.Caption,
            Language = p.Language,
        };

        /// <summary>
        /// Copies the master address id, street, city, zip and MiscInfo to the DTO.
        /// </summary>
        public static Func<MasterAddressVM, MasterAddressDTO> Map_MasterAddressVM_MasterAddressDTO =
        p => new MasterAddressDTO
        {
            MasterAddressID = p.MasterAddressID,
            Address = p.Address,
            City = p.City,
            Zip = p.Zip,
            MiscInfo = p.MiscInfo,
        };

        /// <summary>
        /// Copies the same five address fields back to the view model.
        /// </summary>
        public static Func<MasterAddressDTO, MasterAddressVM> Map_MasterAddressDTO_MasterAddressVM =
        p => new MasterAddressVM
        {
            MasterAddressID = p.MasterAddressID,
            Address = p.Address,
            City = p.City,
            Zip = p.Zip,
            MiscInfo = p.MiscInfo,
        };

        /// <summary>
        /// Copies the map data source and display settings field for field to the DTO.
        /// </summary>
        public static Func<MapOptionVM, MapOptionDTO> Map_MapOptionVM_MapOptionDTO =
        e => new MapOptionDTO
        {
            ArcGISUserName = e.ArcGISUserName,
            DataSourceType = e.DataSourceType,
            GeocodeServerURL = e.GeocodeServerURL,
            IsDefault = e.IsDefault,
            ResourceDefinition = e.ResourceDefinition,
            ResourceName = e.ResourceName,
            TokenURL = e.TokenURL,
            FeatureServer = e.FeatureServer,
            ArcGISPassword = e.ArcGISPassword,
            DataSourceDefinition = e.DataSourceDefinition,
            DataSourceDefinition2 = e.DataSourceDefinition2,
            DisplayCaption = e.DisplayCaption,
            ArcGISOnline = e.ArcGISOnline,
            EnableDetailConfiguration = e.EnableDetailConfiguration,
        };

        /// <summary>
        /// Copies the same fourteen map settings back to the view model.
        /// </summary>
        public static Func<MapOptionDTO, MapOptionVM> Map_MapOptionDTO_MapOptionVM =
        e => new MapOptionVM
        {
            ArcGISUserName = e.ArcGISUserName,
            DataSourceType = e.DataSourceType,
            GeocodeServerURL = e.GeocodeServerURL,
            IsDefault = e.IsDefault,
            ResourceDefinition = e.ResourceDefinition,
            ResourceName = e.ResourceName,
            TokenURL = e.TokenURL,
            FeatureServer = e.FeatureServer,
            ArcGISPassword = e.ArcGISPassword,
            DataSourceDefinition = e.DataSourceDefinition,
            DataSourceDefinition2 = e.DataSourceDefinition2,
            DisplayCaption = e.DisplayCaption,
            ArcGISOnline = e.ArcGISOnline,
            EnableDetailConfiguration = e.EnableDetailConfiguration,
        };

        /// <summary>
        /// Converts a LayersDTO into an AssetShapeFileVM; it has the same eight fields as
        /// Map_ShapeFileDTO_ShapeFileVM.
        /// </summary>
        public static Func<LayersDTO, AssetShapeFileVM> Map_LayersDTO_ShapeFileVM =
        e => new AssetShapeFileVM
        {
            ShapeFileID = e.ShapeFileID,
            ShapeFileName = e.ShapeFileName,
            ShapeFilePath = e.ShapeFilePath,
            Description = e.Description,
            DomainID = e.DomainID,
            UniqueColumnName = e.UniqueColumnName,
            UniqueColumnType = e.UniqueColumnType,
            HasAssets = e.HasAssets,
        };

        /// <summary>
        /// Copies the eight AssetShapeFileVM fields into a LayersDTO.
        /// </summary>
        public static Func<AssetShapeFileVM, LayersDTO> Map_ShapeFileVM_LayersDTO =
        e => new LayersDTO
        {
            ShapeFileID = e.ShapeFileID,
            ShapeFileName = e.ShapeFileName,
            ShapeFilePath = e.ShapeFilePath,
            Description = e.Description,
            DomainID = e.DomainID,
            UniqueColumnName = e.UniqueColumnName,
            UniqueColumnType = e.UniqueColumnType,
            HasAssets = e.HasAssets,
        };

        /// <summary>
        /// Copies the non-stock part's number, model, manufacturer, unit and cost to the DTO.
        /// </summary>
        public static Func<NonStockPartVM, NonStockPartDTO> Map_NonStockPartVM_NonStockPartDTO =
        t => new NonStockPartDTO
        {
            PartID = t.PartID,
            PartName = t.PartName,
            PartNumber = t.PartNumber,
            ModelNumber = t.ModelNumber,
            Manufacturer = t.Manufacturer,
            UOM = t.UOM,
            Cost = t.Cost,
        };

        /// <summary>
        /// Copies the same seven part fields back to the view model.
        /// </summary>
        public static Func<NonStockPartDTO, NonStockPartVM> Map_NonStockPartDTO_NonStockPartVM =
        t => new NonStockPartVM
        {
            PartID = t.PartID,
            PartName = t.PartName,
            PartNumber = t.PartNumber,
            ModelNumber = t.ModelNumber,
            Manufacturer = t.Manufacturer,
            UOM = t.UOM,
            Cost = t.Cost,
        };

        /// <summary>
        /// Copies the option's field id, option id, value and active flag.
        /// </summary>
        public static Func<CustomFieldOptionDTO, CustomFieldOptionVM> Map_CustomFieldOptionDTO_CustomFieldOptionVM =
        t => new CustomFieldOptionVM
        {
            FieldID = t.FieldID,
            IsActive = t.IsActive,
            FieldOptionID = t.FieldOptionID,
            FieldOptionValue = t.FieldOptionValue,
        };

        /// <summary>
        /// Attaches the options whose FieldID matches this field, so one shared option list can be
        /// passed for many fields. For example, options for fields 4 and 9 give field 4 only its
        /// own. Caption falls back to LabelCaption when ModifiedCaption is null or empty. A null
        /// options list makes Where throw ArgumentNullException. Each call scans the whole list, so
        /// m fields over n options cost m times n comparisons.
        /// </summary>
        public static Func<CustomFieldDTO, List<CustomFieldOptionVM>, CustomFieldVM> Map_CustomFieldDTO_CustomFieldVM =
            (t, customFieldOptions) => new CustomFieldVM
            {
                FieldID = t.FieldID,
                AssesmentTypeID = t.AssesmentTypeID,
                CalculationFormula = t.CalculationFormula,
                Caption = string.IsNullOrEmpty(t.ModifiedCaption) ? t.LabelCaption : t.ModifiedCaption,
                DepartmentID = t.DepartmentID,
                DockZone = t.DockZone,
                FieldDataType = t.FieldDataType,
                FieldName = t.FieldName,
                IsEditable = t.IsEditable,
                LabelCaption = t.LabelCaption,
                FieldType = t.FieldType,
                FieldLength = t.FieldLength,
                IsMandatory = t.IsMandatory,
                IsCalculated = t.IsCalculated,
                IsHidden = t.IsHidden,
                ObjectName = t.ObjectName,
                DomainID = t.DomainID,
                SortOrder = t.SortOrder,
                TaskID = t.TaskID,
                ModifiedCaption = t.ModifiedCaption,
                ShowInFilter = t.ShowInFilter,
                ShowInGrid = t.ShowInGrid,
                CustomFieldOptions = customFieldOptions.Where(a => a.FieldID == t.FieldID).ToList(),
                strStatus = t.strStatus
            };

        /// <summary>
        /// Copies the option's field id, option id, value and active flag back to the DTO.
        /// </summary>
        public static Func<CustomFieldOptionVM, CustomFieldOptionDTO> Map_CustomFieldOptionVM_CustomFieldOptionDTO =
        t => new CustomFieldOptionDTO
        {
            FieldID = t.FieldID,
            IsActive = t.IsActive,
            FieldOptionID = t.FieldOptionID,
            FieldOptionValue = t.FieldOptionValue,
        };

        /// <summary>
        /// Copies the link between an employee and a resource role, with its own EmployeeRoleID.
        /// </summary>
        public static Func<EmployeeRoleVM, EmployeeRoleDTO> Map_EmployeeRoleVM_EmployeeRoleDTO =
        t => new EmployeeRoleDTO
        {
            ResourceRoleID = t.ResourceRoleID,
            EmployeeID = t.EmployeeID,
            EmployeeRoleID = t.EmployeeRoleID,
        };

        /// <summary>
        /// Copies Caption as it is on the view model, with no fallback to LabelCaption, and copies
        /// ModifiedCaption separately.
        /// </summary>
        public static Func<CustomFieldVM, CustomFieldDTO> Map_CustomFieldVM_CustomFieldDTO =
        t => new CustomFieldDTO
        {
            FieldID = t.FieldID,
            AssesmentTypeID = t.AssesmentTypeID,
            CalculationFormula = t.CalculationFormula,
            Caption = t.Caption,
            DepartmentID = t.DepartmentID,
            DockZone = t.DockZone,
            FieldDataType = t.FieldDataType,
            FieldName = t.FieldName,
            IsEditable = t.IsEditable,
            LabelCaption = t.LabelCaption,
            FieldType = t.FieldType,
            FieldLength = t.FieldLength,
            IsMandatory = t.IsMandatory,
            IsCalculated = t.IsCalculated,
            IsHidden = t.IsHidden,
            ObjectName = t.ObjectName,
            DomainID = t.DomainID,
            SortOrder = t.SortOrder,
            TaskID = t.TaskID,
            ModifiedCaption = t.ModifiedCaption,
            ShowInFilter = t.ShowInFilter,
            ShowInGrid = t.ShowInGrid,
            strStatus = t.strStatus
        };

        /// <summary>
        /// Builds the same view model as Map_CustomFieldDTO_CustomFieldVM, with the same caption
        /// fallback, but takes no option list. CustomFieldOptions is left unset.
        /// </summary>
        public static Func<CustomFieldDTO, CustomFieldVM> Map_CustomFieldDTO_CustomFieldListVM =
        t => new CustomFieldVM
        {
            FieldID = t.FieldID,
            AssesmentTypeID = t.AssesmentTypeID,
            CalculationFormula = t.CalculationFormula,
            Caption = string.IsNullOrEmpty(t.ModifiedCaption) ? t.LabelCaption : t.ModifiedCaption,
            DepartmentID = t.DepartmentID,
            DockZone = t.DockZone,
            FieldDataType = t.FieldDataType,
            FieldName = t.FieldName,
            IsEditable = t.IsEditable,
            LabelCaption = t.LabelCaption,
            FieldType = t.FieldType,
            FieldLength = t.FieldLength,
            IsMandatory = t.IsMandatory,
            IsCalculated = t.IsCalculated,
            IsHidden = t.IsHidden,
            ObjectName = t.ObjectName,
            DomainID = t.DomainID,
            SortOrder = t.SortOrder,
            TaskID = t.TaskID,
            ModifiedCaption = t.ModifiedCaption,
            ShowInFilter = t.ShowInFilter,
            ShowInGrid = t.ShowInGrid,
            strStatus = t.strStatus
        };

        /// <summary>
        /// Fills both text and Name with the category name and links the node to ParentCategoryID.
        /// </summary>
        public static Func<CategoryDTO, TreeVM> Map_CategoryDTO_TreeVM =
        c => new TreeVM
        {
            id = c.CategoryID,
            text = c.CategoryName,
            Name = c.CategoryName,
            ParentId = c.ParentCategoryID,
        };

        /// <summary>
        /// Marks the node as "Department" and links it through ParentDepartmentID.
        /// </summary>
        public static Func<DepartmentDTO, TreeVM> Map_DepartmentDTO_TreeVM =
        c => new TreeVM
        {
            id = c.DepartmentID,
            text = c.DepartmentName,
            Name = c.DepartmentName,
            ParentId = c.ParentDepartmentID,
            NodeType = "Department",
        };

        /// <summary>
        /// Links the class node through ParentClassID and carries PMRequired onto the node.
        /// </summary>
        public static Func<ClassDTO, TreeVM> Map_ClassDTO_TreeVM =
        c => new TreeVM
        {
            id = c.ClassID,
            text = c.ClassName,
            Name = c.ClassName,
            ParentId = c.ParentClassID,
            PMRequired = c.PMRequired,
        };

        /// <summary>
        /// Warehouses become level 0 nodes with no ParentId, so they form the roots under which the
        /// location nodes are placed.
        /// </summary>
        public static Func<WarehouseDTO, TreeVM> Map_WarehouseDTO_TreeVM =
        c => new TreeVM
        {
            id = c.WarehouseID,
            text = c.WarehouseName,
            Name = c.WarehouseName,
            NodeType = "Warehouse",
            IsMultiselect = false,
            Level = 0,
        };

        /// <summary>
        /// The caller passes the depth as level, since a location DTO alone does not know how deep
        /// it sits. For example, a location directly under a warehouse would get 1 if the caller
        /// counts that way.
        /// </summary>
        public static Func<PILocationDTO, int, TreeVM> Map_PILocationDTO_TreeVM =
        (c, level) =>
        new TreeVM
        {
            id = c.LocationID,
            text = c.LocationName,
            Name = c.LocationName,
            ParentId = c.ParentLocationID,
            NodeType = "Location",
            Level = level,
            IsMultiselect = false,
        };

        /// <summary>
        /// As with locations, the level comes from the caller. The node type is "Class" and it is
        /// linked through ParentClassID.
        /// </summary>
        public static Func<PIClassDTO, int, TreeVM> Map_PIClassDTO_TreeVM =
        (c, level) => new TreeVM
        {
            id = c.ClassID,
            text = c.ClassName,
            Name = c.ClassName,
            ParentId = c.ParentClassID,
            NodeType = "Class",
            IsMultiselect = false,
            Level = level,
        };

        /// <summary>
        /// Gives the same Id, Text and "SRTypeID" option name as Map_SRTypeVM_LookupVM, starting
        /// from the DTO.
        /// </summary>
        public static Func<ServiceRequestTypeDTO, LookupVM> Map_ServiceRequestTypeDTO_LookupVM =
            s => new LookupVM
            {
                Id = s.SRTypeID,
                Text = s.SRTypeName,
                OptionName = "SRTypeID"
            };

        /// <summary>
        /// Builds the assessment type lookup from the DTO, with OptionName "AssesmentTypeID".
        /// </summary>
        public static Func<AssesmentTypeDTO, LookupVM> Map_AssesmentTypeDTO_LookupVM =
            s => new LookupVM
            {
                Id = s.AssesmentTypeID,
                Text = s.AssesmentType,
                OptionName = "AssesmentTypeID"
            };

        /// <summary>
        /// Builds the department lookup from the DTO, with OptionName "DepartmentID".
        /// </summary>
        public static Func<DepartmentDTO, LookupVM> Map_DepartmentDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.DepartmentID,
                Text = c.DepartmentName,
                OptionName = "DepartmentID"
            };
        /// <summary>
        /// Identical to Map_DepartmentDTO_LookupVM except that OptionName is spelled "DepartmentId"
        /// with a lower-case d.
        /// </summary>
        public static Func<DepartmentDTO, LookupVM> Map_CAINDepartmentDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.DepartmentID,
                Text = c.DepartmentName,
                OptionName = "DepartmentId"
            };

        /// <summary>
        /// Builds the crew lookup from the DTO, with OptionName "CrewID".
        /// </summary>
        public static Func<CrewDTO, LookupVM> Map_CrewDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.CrewID,
                Text = c.CrewName,
                OptionName = "CrewID"
            };

        /// <summary>
        /// Like Map_EmployeeVM_LookupVM, the option name is supplied by the caller.
        /// </summary>
        public static Func<EmployeeDTO, string, LookupVM> Map_EmployeeDTO_LookupVM =
            (c, optionName) => new LookupVM
            {
                Id = c.EmployeeID,
                Text = c.FullName,
                OptionName = optionName
            };

        /// <summary>
        /// The equipment DTO's id and name become Id and Text.
        /// </summary>
        public static Func<EquipmentDTO, LookupVM> Map_EquipmentDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.EquipmentID,
                Text = c.EquipmentName
            };

        /// <summary>
        /// The vendor DTO's id and name become Id and Text.
        /// </summary>
        public static Func<VendorDTO, LookupVM> Map_VendorDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.VendorID,
                Text = c.VendorName
            };

        /// <summary>
        /// Builds the work order type lookup from the DTO, with OptionName "WOTypeID".
        /// </summary>
        public static Func<WorkOrderTypeDTO, LookupVM> Map_WorkOrderTypeDTO_LookupVM =
            c =>
            new LookupVM { Id = c.WOTypeID, Text = c.WOTypeName, OptionName = "WOTypeID" };

        /// <summary>
        /// Puts OptionValue into both Text and OptionValue, and keeps the row's own OptionName and
        /// OptionID.
        /// </summary>
        public static Func<OptionDTO, LookupVM> Map_OptionDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.ID,
                Text = c.OptionValue,
                Color = c.Color,
                OptionName = c.OptionName,
                OptionID = c.OptionID,
                OptionValue = c.OptionValue
            };

        /// <summary>
        /// The meter type id and name become Id and Text.
        /// </summary>
        public static Func<MeterTypeDTO, LookupVM> Map_MeterTypeDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.MeterTypeID,
                Text = c.MeterType,
            };

        /// <summary>
        /// The location DTO's id and name become Id and Text; the parent link is dropped.
        /// </summary>
        public static Func<PILocationDTO, LookupVM> Map_PILocationDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.LocationID,
                Text = c.LocationName,
            };

        /// <summary>
        /// The inventory class DTO's id and name become Id and Text; IsChild is not set, unlike
        /// Map_PIClassVM_LookupVM.
        /// </summary>
        public static Func<PIClassDTO, LookupVM> Map_PIClassDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.ClassID,
                Text = c.ClassName,
            };

        /// <summary>
        /// The warehouse DTO's id and name become Id and Text.
        /// </summary>
        public static Func<WarehouseDTO, LookupVM> Map_WarehouseDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.WarehouseID,
                Text = c.WarehouseName,
            };

        /// <summary>
        /// The pay type DTO's id and PayType become Id and Text.
        /// </summary>
        public static Func<PayTypeMasterDTO, LookupVM> Map_PayTypeMasterDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.PayTypeMasterID,
                Text = c.PayType,
            };

        /// <summary>
        /// Builds the inspection type lookup from the DTO, with OptionName "InspectionTypeID".
        /// </summary>
        public static Func<InspectionTypeDTO, LookupVM> Map_InspectionTypeDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.InspectionTypeID,
                Text = c.InspectionType,
                OptionName = "InspectionTypeID"

            };

        /// <summary>
        /// The asset id and name become Id and Text.
        /// </summary>
        public static Func<AssetDTO, LookupVM> Map_AssetDTO_LookupVM =
            c => new LookupVM
            {
                Id = c.AssetID,
                Text = c.AssetName
            };

        /// <summary>
        /// The project DTO's id and name become Id and Text.
        /// </summary>
        public static Func<ProjectDTO, LookupVM> Map_ProjectDTO_LookupVM =
           p => new LookupVM
           {
               Id = p.ProjectID,
               Text = p.ProjectName
           };

        /// <summary>
        /// The domain id and name become Id and Text.
        /// </summary>
        public static Func<DomainDTO, LookupVM> Map_DomainsDTO_LookupVM =
           p => new LookupVM
           {
               Id = p.DomainID,
               Text = p.DomainName
           };

        /// <summary>
        /// As with the view model version, Text is the ConvTo unit.
        /// </summary>
        public static Func<UOMConvertDTO, LookupVM> Map_UOMConvertDTO_LookupVM =
           p => new LookupVM
           {
               Id = p.UOMConvID,
               Text = p.ConvTo
           };

        /// <summary>
        /// The trip id and name become Id and Text.
        /// </summary>
        public static Func<WorkOrderTripDTO, LookupVM> Map_WorkOrderTripDTO_LookupVM =
            t => new LookupVM
            {
                Id = t.TripID,
                Text = t.TripName
            };

        /// <summary>
        /// The resolution DTO's id and name become Id and Text.
        /// </summary>
        public static Func<ResolutionDTO, LookupVM> Map_ResolutionDTO_LookupVM =
            t => new LookupVM
            {
                Id = t.ResolutionID,
                Text = t.ResolutionName
            };

        /// <summary>
        /// A null CraftID becomes Id 0, so crafts without an id all share that key in the list.
        /// </summary>
        public static Func<RAMCraftDTO, LookupVM> Map_RAMCraftDTO_LookupVM =
            t => new LookupVM
            {
                Id = t.CraftID ?? 0,
                Text = t.CraftName
            };

        /// <summary>
        /// The craft DTO's id and name become Id and Text.
        /// </summary>
        public static Func<CraftDTO, LookupVM> Map_CraftDTO_LookupVM =
            t => new LookupVM
            {
                Id = t.CraftID,
                Text = t.CraftName
            };

        /// <summary>
        /// Like the view model version, there is no Id, Text is the Location and OptionName is
        /// "Location".
        /// </summary>
        public static Func<WorkOrderDTO, LookupVM> Map_WorkOrderDTO_LookupVM =
            t => new LookupVM
            {
                OptionName = "Location",
                Text = t.Location
            };

        /// <summary>
        /// Builds the same node as Map_ResourceRoleVM_TreeVM from the DTO, with ParentRoleID null
        /// turned into 0 and both flags false.
        /// </summary>
        public static Func<ResourceRoleDTO, string, TreeVM> Map_ResourceRoleDTO_TreeVM =
            (r, category) => new TreeVM
            {
                id = r.ResourceRoleID,
                text = r.RoleName,
                RoleRate = r.RoleRate,
                ParentId = r.ParentRoleID ?? 0,
                Category = category,
                IsParentDepartment = false,
                HasChildren = false
            };

        /// <summary>
        /// The meter type view model's id and name become Id and Text.
        /// </summary>
        public static Func<MeterTypeVM, LookupVM> Map_MeterTypeVM_LookupVM =
        m => new LookupVM { Id = m.MeterTypeID, Text = m.MeterType };

        /// <summary>
        /// Reads Name, not text, from the node. Both are set to the same name by the category,
        /// department, class, warehouse, location and inventory class tree mappers, but the
        /// resource role tree mappers leave Name unset.
        /// </summary>
        public static Func<TreeVM, LookupVM> Map_PICategoryTreeVM_LookupVM =
        m => new LookupVM { Id = m.id, Text = m.Name };

        /// <summary>
        /// The agreement number becomes Text and the vendor name goes into OptionName, so each
        /// entry shows which vendor holds the agreement.
        /// </summary>
        public static Func<AgreementVM, LookupVM> Map_AGREEMENTVM_LookupVM =
        m => new LookupVM { Id = m.AgreementID, Text = m.AgreementNumber, AgreementType = m.AgreementType, OptionName = m.Vendor };

        /// <summary>
        /// Keys the lookup by the agreement's vendor. A missing VendorID becomes -1, which keeps it
        /// apart from real ids and from the 0 used elsewhere. Agreements with the same vendor
        /// produce repeated entries unless the caller removes them.
        /// </summary>
        public static Func<AgreementVM, LookupVM> Map_AGREEMENTVM_VENDORLookupVM =
        m => new LookupVM { Id = m.VendorID ?? -1, Text = m.Vendor, AgreementType = m.AgreementType };
    }
}
