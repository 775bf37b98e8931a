/*
 * Exposes a native library's flash and device-enumeration functions to managed code, passing
 * managed delegates to it as Cdecl function pointers. Both public methods keep their delegate
 * alive with a GCHandle for the duration of the native call, then free it. GetDevices turns each
 * enumeration callback into a DeviceInfo and returns them as an array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Jaltelio.DST.IO;

namespace Jaltelio.DST.CCI;

public class PCM001
{
    private const string DllName = "Jaltelio.DST.CCI.dll";

    /// <summary>
    /// When the working directory path contains "Stage", a CCI/Release directory found from it is
    /// appended to PATH, if it exists, so the native DLL can be resolved on first call.
    /// </summary>
    static PCM001()
    {
        if (Directory.GetCurrentDirectory().Contains("Stage"))
        {
            var cciDirectory = Directory.GetCurrentDirectory().Get()?.Parent?.Parent?.GetDirectory("CCI").GetDirectory("Release");
            if (cciDirectory != null && cciDirectory.Exists)
                Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + ";" + cciDirectory.FullName);
        }
    }

    public delegate void FlashCallbackDelegate(FlashCallbackParams @params);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern ResultCode pcm001_flash(FlashParams @params, IntPtr callback);
    public ResultCode Flash(FlashParams @params, FlashCallbackDelegate flashCallback)
    {
        // The handle keeps the delegate from being collected while native code may still call
        // through the pointer; after the finally block frees it, the pointer must not be called
        // again.
        var delegateHandle = GCHandle.Alloc(flashCallback);
        var callbackPointer = Marshal.GetFunctionPointerForDelegate<FlashCallbackDelegate>(flashCallback);
        try
        {
            return pcm001_flash(@params, callbackPointer);
        }
        finally { delegateHandle.Free(); }
    }
    /// <summary>
    /// Success is 1 and failure is -1, so zero matches neither member.
    /// </summary>
    public enum ResultCode : int
    {
        Ok = 1,
        Error = -1
    }
    /// <summary>
    /// Sequential struct layout with ANSI strings, so field order must match the native definition.
    /// </summary>
    public struct FlashParams
    {
        public string FlashFilePath;
        public int Device;
        public string FlashLock;
    }

    public struct FlashCallbackParams
    {
        public double Progress;
        public string Message;
        public bool IsError;
    }

    public delegate void EnumDeviceInfoCallbackDelegate(PcmDeviceInfoCallbackParams @params);

    [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern ResultCode pcm001_enum_devices(IntPtr callback);
    public DeviceInfo[] GetDevices()
    {
        var devices = new List<DeviceInfo>();
        // The lambda captures the list, so each native callback appends one new DeviceInfo built
        // from the reported fields.
        EnumDeviceInfoCallbackDelegate callback = (@params) => { devices.Add(new() { DeviceIndex = @params.DeviceIndex, SerialNumber = @params.SerialNumber, Description = @params.Description }); };
        var delegateHandle = GCHandle.Alloc(callback);
        var callbackPointer = Marshal.GetFunctionPointerForDelegate<EnumDeviceInfoCallbackDelegate>(callback);
        try
        {

            pcm001_enum_devices(callbackPointer);
        }
        finally { delegateHandle.Free(); }
        return devices.ToArray();
    }

    public struct PcmDeviceInfoCallbackParams
    {
        public Int32 DeviceIndex;
        public String? SerialNumber;
        public String? Description;
    }
    public class DeviceInfo
    {
        public int DeviceIndex { get; set; }
        public String? SerialNumber { get; set; }
        public String? Description { get; set; }
    }
}
