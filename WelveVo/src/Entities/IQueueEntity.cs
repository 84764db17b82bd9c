namespace WelveVo.Entities
{
    /// <summary>
    /// Contract exposing a writable integer LastInsertedID and a string UpdatedNumber.
    /// </summary>
    public interface IQueueEntity
    {
        int LastInsertedID { get; set; }
        string UpdatedNumber { get; set; }
    }
}
