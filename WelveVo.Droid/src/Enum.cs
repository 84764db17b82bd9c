namespace WelveVo.Droid
{
    /// <summary>
    /// Request codes of the work order pages' child screens, used as Enum.ActivityResult.X. Inside
    /// WelveVo.Droid this class hides System.Enum; write System.Enum for that one.
    /// </summary>
    public static class Enum
    {
        public enum ActivityResult
        {
            PartAdd = 801,
            PartAddNonStock = 802,
            AddMiscCost = 803
        }
    }
}
