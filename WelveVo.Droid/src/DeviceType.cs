namespace WelveVo.Droid
{
    /// <summary>The platform a push registration (UserDeviceVM.DeviceType) comes from.</summary>
    public enum DeviceType
    {
        Android = 1,
        IOS = 2
    }
}
