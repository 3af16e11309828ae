/*
 * Declares the IDispatch callback interface the COM component calls for BarcodeEvent, PNPEvent and
 * ScanRMDEvent, each passing a short event type and a BSTR data string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("981E3D8B-C756-4195-A702-F198965031C6")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[TypeIdentifier]
public interface ICoreScannerEventSink
{
    /// <summary>
    /// Calls arrive late-bound by DispId, so these numbers, not method order, pick the method.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(3)]
    void BarcodeEvent([In] short eventType, [In] [MarshalAs(UnmanagedType.BStr)] ref string data);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(4)]
    void PNPEvent([In] short eventType, [In] [MarshalAs(UnmanagedType.BStr)] ref string data);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(6)]
    void ScanRMDEvent([In] short eventType, [In] [MarshalAs(UnmanagedType.BStr)] ref string data);
}
