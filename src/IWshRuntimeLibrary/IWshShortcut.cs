/*
 * Declares the Windows Script Host shortcut interface as a COM import, so managed code can set a
 * .lnk file's target and arguments and write it to disk. Each member is reached through its
 * DispId, and the GUID ties the interface to the COM type it stands for.
 */
namespace IWshRuntimeLibrary
{
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("FullName")]
    [System.Runtime.InteropServices.Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IWshShortcut
    {
        /// <summary>
        /// Id 0 makes this the default member, as the DefaultMember attribute also states; it
        /// returns the shortcut's own path, and it has no setter.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        string FullName
        {
            [System.Runtime.InteropServices.DispId(0)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The InternalCall accessors have no managed body, and strings cross to COM as BSTR in
        /// both directions.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1000)]
        string Arguments
        {
            [System.Runtime.InteropServices.DispId(1000)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispId(1000)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [param: System.Runtime.InteropServices.In]
            set;
        }

        [System.Runtime.InteropServices.DispId(1005)]
        string TargetPath
        {
            [System.Runtime.InteropServices.DispId(1005)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispId(1005)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [param: System.Runtime.InteropServices.In]
            set;
        }

        /// <summary>
        /// Nothing reaches disk until Save is called, so setting TargetPath or Arguments alone
        /// changes only the in-memory shortcut.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2001)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Save();
    }
}
