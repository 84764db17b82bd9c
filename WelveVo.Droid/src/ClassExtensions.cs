/*
 * Reads the property named Instance from a Java object by reflection and returns it cast to T, or
 * null if absent.
 */
using Android.Util;
using System;
using System.Reflection;

namespace WelveVo.Droid
{
    public static class ClassExtensions
    {
        public static T CastJavaObject<T>(this Java.Lang.Object obj) where T : class
        {
            PropertyInfo propInfo = obj.GetType().GetProperty("Instance");
            return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
        }
    }
}
