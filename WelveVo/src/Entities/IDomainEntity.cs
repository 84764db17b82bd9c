namespace WelveVo.Entities
{
    /// <summary>
    /// Contract for any record that carries a readable and writable integer DomainID.
    /// </summary>
    public interface IDomainEntity
    {
        int DomainID { get; set; }
    }
}
