/*
 * Declares the Shell's icon overlay COM interface under its fixed interface GUID, which
 * IconOverlayHandlerBase implements.
 */
using Microsoft.Win32;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IconOverlayHandlers
{
    [ComImport, ComVisible(false), Guid("0C6C4200-C589-11D0-999A-00C04FD655E1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellIconOverlayIdentifier
    {
        /// <summary>
        /// PreserveSig hands the returned int straight back as the HRESULT, so S_OK and S_FALSE
        /// stay distinct to the Shell.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] string path, uint attributes);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetPriority(out int priority);        
    }



    
}
