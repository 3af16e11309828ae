/*
 * Declares a COM interface, identified by its GUID and embedded as a local type, whose calls pass
 * integer opcodes, arrays or XML strings in and report the outcome through an out status code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("2105896C-2B38-4031-BD0B-7A9C4A39FB93")]
[TypeIdentifier]
public interface ICoreScanner
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    void SetParameters(
        [In] int type,
        [In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I2)] Array values,
        [In] short count,
        out int status);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(3)]
    void GetDeviceList(
        out short count,
        [In] [Out] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)] Array deviceIds,
        [MarshalAs(UnmanagedType.BStr)] out string outXml,
        out int status);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(4)]
    void ExecuteCommand(
        [In] int opcode,
        [In] [MarshalAs(UnmanagedType.BStr)] ref string inXml,
        [MarshalAs(UnmanagedType.BStr)] out string outXml,
        out int status);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(5)]
    void GetDeviceInfo(
        [In] int opcode,
        [In] [MarshalAs(UnmanagedType.BStr)] ref string inXml,
        out int status);
}
