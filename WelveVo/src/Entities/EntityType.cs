/*
 * Names six kinds of domain record, with implicit values 0 to 5.
 */
namespace WelveVo.Entities
{
    public enum EntityType
    {
        WorkOrder,
        AssetInventory,
        ConditionAssessment,
        Inspection,
        Warehouse,
        ServiceRequest
    }
}
