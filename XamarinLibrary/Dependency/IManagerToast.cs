/*
 * A platform service that shows a short text message to the user.
 */
using System;

namespace XamarinLibrary.Dependency
{
    public interface IManagerToast
    {
        [Obsolete]
        void Toast(string text);
    }
}
