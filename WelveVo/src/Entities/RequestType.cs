namespace WelveVo.Entities
{
    /// <summary>
    /// Three request kinds; Put is 0 and so is also the enum's default value.
    /// </summary>
    public enum RequestType
    {
        Put,
        Post,
        Delete
    }
}
