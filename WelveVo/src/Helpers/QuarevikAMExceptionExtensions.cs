/*
 * Lets an exception be handed to QuarevikAMExceptionHelper.Handle as an extension call, returning
 * that helper's string.
 */
using System;

namespace WelveVo.Helpers
{
    public static class QuarevikAMExceptionExtensions
    {
        /// <summary>ex.Handle(): the same as QuarevikAMExceptionHelper.Handle(ex).</summary>
        public static string Handle(this Exception exception)
        {
            return QuarevikAMExceptionHelper.Handle(exception);
        }
    }
}
