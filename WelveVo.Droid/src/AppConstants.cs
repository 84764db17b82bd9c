namespace WelveVo.Droid
{
    /// <summary>
    /// Module names as the permissions and view captions key them.
    /// </summary>
    public static class SourceModuleKeys
    {
        public const string ServiceRequest = "ServiceRequest";
        public const string WorkOrder = "WorkOrder";
    }

    /// <summary>
    /// Caption groups (the Module of a view caption).
    /// </summary>
    public static class ResType
    {
        public const string Common = "Common";
        public const string AssetInventory = "AssetInventory";
        public const string WarehouseInventory = "WarehouseInventory";
        public const string WorkOrder = "WorkOrder";
    }

    public static class Localization
    {
        public const string Common = "Common";
    }

    /// <summary>
    /// Caption module and key names; a key with no caption shows as itself.
    /// </summary>
    public static class ResourceConstants
    {
        public const string Common = "Common";
        public const string TitleError = "TitleError";
        public const string TitleAddUrl = "TitleAddUrl";
        public const string MsgWebsiteNameRequired = "MsgWebsiteNameRequired";
        public const string MsgValidUrl = "MsgValidUrl";
    }

    public static class CaptionConstants
    {
        public const string Common = "Common";
        public const string WorkOrder = "WorkOrder";
        public const string TitleError = "TitleError";
        public const string TitleAddNSParts = "TitleAddNSParts";
    }

    public static class WorkOrderStatusKeys
    {
        public const string New = "New";
    }

    public enum EntityName
    {
        WorkOrder,
        ServiceRequest
    }

    /// <summary>
    /// The main screen's bottom navigation positions.
    /// </summary>
    public enum QuarevikAMModules
    {
        Dashboard = 0,
        ServiceRequest = 1,
        WorkOrder = 2,
        AssetInventory = 3
    }

    public enum RequestCode
    {
        RequestRefreshData = 601,
        NonStock = 602
    }

    public enum ActivityResultCode
    {
        SREdit = 701,
        SRAddressEdit = 702
    }
}
