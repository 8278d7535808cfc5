// Stand-in for the proximity credential provider (BtwProxCredential.dll), the part of Windows
// sign-in that unlocks the computer for the proximity unlock device. It is installed, but it
// obtains no logon credentials and unlocks nothing: it answers 0, as when they were obtained.
// The window calls it as managed code, since a DllImport needs a native DLL.
using System;

namespace wbtapiM
{
    public static class BtwProxCredential
    {
        /// <summary>The window's probe that the provider is installed: S_OK, nothing of it is in use.</summary>
        public static int DllCanUnloadNow()
        {
            return 0;
        }

        /// <summary>The user's logon credentials for unlocking with bdAddr: none are asked for, and 0 is answered.</summary>
        public static byte BtwProxGetCredentials(IntPtr hWnd, long bdAddr)
        {
            return 0;
        }
    }
}
