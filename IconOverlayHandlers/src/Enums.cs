/*
 * Holds the status codes and icon flags that the overlay handler returns to the Shell through its
 * COM methods.
 */
using System;

namespace IconOverlayHandlers
{
    [Flags]
    public enum HRESULT : uint
    {
        S_OK = 0x0,
        S_FALSE = 0x00000001,

        /// <summary>
        /// Failure codes set the top bit, so converting one to int needs unchecked, as IsMemberOf
        /// does with E_FAIL.
        /// </summary>
        E_ABORT = 0x80004004,
        E_ACCESSDENIED = 0x80070005,
        E_FAIL = 0x80004005,
        E_HANDLE = 0x80070006,
        E_INVALIDARG = 0x80070057,
        E_NOINTERFACE = 0x80004002,
        E_OUTOFMEMORY = 0x8007000E,
        E_POINTER = 0x80004003,
        E_UNEXPECTED = 0x8000FFFF
    }

    [Flags]
    public enum HFLAGS : uint
    {
        ISIOI_ICONFILE = 0x00000001,
        ISIOI_ICONINDEX = 0x00000002
    }

    /// <summary>
    /// Nothing in these handlers uses this enum.
    /// </summary>
    public enum PFSTATUS
    {
        SYNCING = 0,
        OK = 1,
        LOCKED = 2,
        UNLOCKED = 3,
        CLOUD = 4,
        SHORTCUT = 5,
        NULL = 6
    }
}
