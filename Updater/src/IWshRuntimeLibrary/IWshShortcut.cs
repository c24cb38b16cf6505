/*
 * Declares the part of the Windows Script Host shortcut COM interface used to create .lnk files:
 * full name, arguments, target path, working directory and Save. The GUID and TypeIdentifier let
 * the runtime match it to the type library's interface by identity. The DispId values name the
 * dispatch members.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComVisible(false)]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [DefaultMember("FullName")]
    [CompilerGenerated]
    [TypeIdentifier("f935dc23-1cf0-11d0-adb9-00c04fd58a0b", "IWshRuntimeLibrary.IWshShortcut")]
    [ComImport]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0), TypeLibFunc(1)][return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(1000)]
        string Arguments { [MethodImpl(MethodImplOptions.InternalCall), DispId(1000), TypeLibFunc(1)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1000), TypeLibFunc(1)] set; }

        /// <summary>
        /// Reserves seven vtable slots for members not declared here, so TargetPath lands in its
        /// real slot. The later gap methods do the same for two slots and one slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void _VtblGap1_7();

        [DispId(1005)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall), DispId(1005), TypeLibFunc(1)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1005), TypeLibFunc(1)] set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        void _VtblGap2_2();

        [DispId(1007)]
        string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall), DispId(1007), TypeLibFunc(1)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1007), TypeLibFunc(1)] set; }

        [MethodImpl(MethodImplOptions.InternalCall)]
        void _VtblGap3_1();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(65)]
        [DispId(2001)]
        void Save();
    }
}
