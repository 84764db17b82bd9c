namespace WelveVo.Entities
{
    /// <summary>
    /// Sixteen operation kinds with implicit values 0 to 15, so inserting or reordering members
    /// shifts the numbers of every later member.
    /// </summary>
    public enum ProcessType
    {
        ADD,
        UPDATE,
        ASSET_ADD,
        ASSET_UPDATE,
        ASSET_COMPLETE,
        RESOURCE_ADD,
        RESOURCE_UPDATE,
        PART_ADD,
        MISCCOST_ADD,
        ATTACHMENT_IMG_ADD,
        ATTACHMENT_URL_ADD,
        COMMENT_ADD,
        CHECKLIST_COMPLETE,
        WO_FROM_SR,
        WO_FROM_INS,
        METERREADING_ADD
    }
}
