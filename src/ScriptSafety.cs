/*
 * Declares the COM object-safety interface and a class that answers every query, for any interface
 * id, with the same fixed flag pair, and accepts every change request without storing it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WELRODEX.DigitalSignature
{
    [ComVisible(true), Serializable]
    public enum ObjectSafetyOptions
    {
        /// <summary>
        /// Each value is a distinct bit, so the options combine with bitwise OR.
        /// </summary>
        InterfacesafeForUntrustedCaller = 1,
        InterfacesafeForUntrustedData = 2,
        InterfaceUsesDispex = 4,
        InterfaceUsesSecurityManager = 8,
    }
    
    [ComImport, Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int64 GetInterfaceSafetyOptions(ref Guid iid, out Int32 pdwSupportedOptions, out Int32 pdwEnabledOptions);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        Int64 SetInterfaceSafetyOptions(ref Guid iid, Int32 dwOptionSetMask, Int32 dwEnabledOptions);
    }

    public class ScriptSafety : IObjectSafety
    {
        /// <summary>
        /// 2 | 1 gives 3, the value both methods hand back.
        /// </summary>
        private const ObjectSafetyOptions Options = ObjectSafetyOptions.InterfacesafeForUntrustedData | ObjectSafetyOptions.InterfacesafeForUntrustedCaller;

        /// <summary>
        /// The iid argument is never read, so every interface receives identical flags.
        /// </summary>
        public Int64 GetInterfaceSafetyOptions(ref Guid iid, out Int32 pdwSupportedOptions, out Int32 pdwEnabledOptions)
        {
            // always respond safe for scripting
            pdwSupportedOptions = (int)(Options);
            pdwEnabledOptions = (int)(Options);
            return 0; // return S_OK
        }
        
        /// <summary>
        /// Mask and requested flags are discarded, so a later Get call still reports 3.
        /// </summary>
        public Int64 SetInterfaceSafetyOptions(ref Guid iid, Int32 dwOptionSetMask, Int32 dwEnabledOptions)
        {
            // ignore requests to change safety
            return 0; // S_OK
        }
    }
}
