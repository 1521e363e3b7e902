/*
 * Enumerates every present device through SetupAPI and reads each one's instance ID, bus relations
 * and location with SetupDiGetDevicePropertyW. It keeps only devices whose instance ID contains a
 * fixed model string and whose first hardware ID contains USBPRINT. For each kept device it
 * derives a serial, a name, a VID/PID pair and a USB path, formats them as one '|'-terminated
 * ASCII record, and appends it to the caller's buffer. At the end, the final '|' becomes a NUL.
 * The outcome is a negative code, zero, or a positive Win32 error when the device list cannot be
 * opened.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DorbeTix.Helpers
{
    public class UsbPrinterHelper
    {
        #region 常量定义

        // 设备接口类型
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid(0xA5DCBF10, 0x6530, 0x11D2, 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED);
        private static readonly Guid GUID_DEVINTERFACE_USBPRINT = new Guid(0x28D78FAD, 0x5A12, 0x11D1, 0xAE, 0x5B, 0x00, 0x00, 0xF8, 0x03, 0xA8, 0xC2);

        // 设备管理常量
        private const uint DIGCF_PRESENT = 0x00000002;          // 只返回系统中当前存在的设备
        private const uint DIGCF_DEVICEINTERFACE = 0x00000010;  // 返回已注册设备接口的设备
        private const uint DIGCF_ALLCLASSES = 0x00000004;       // 返回所有设备类
        /// <summary>
        /// Compared against the returned handle's ToInt64 value, which is how SetupDiGetClassDevs
        /// signals failure.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;

        // 错误代码
        private const int DALNERIX_SUCCESS = 0;
        /// <summary>
        /// These values are local to this class. In UsbObject's constant table, the same names
        /// stand for -300 and -372, and -2 there means a different error.
        /// </summary>
        private const int DALNERIX_E_INVALID_PARAMETER = -1;
        private const int DALNERIX_E_IO_ERROR = -2;
        private const int DALNERIX_E_IO_USB_DEVICE_NOT_FOUND = -3;

        // 设备描述符常量
        private const uint SPDRP_HARDWAREID = 0x00000001;                // 设备硬件ID
        private const uint SPDRP_LOCATION_INFORMATION = 0x0000000D;      // 设备位置信息
        private const uint SPDRP_SERVICE = 0x00000004;                   // 设备服务名称
        private const uint SPDRP_FRIENDLYNAME = 0x0000000C;              // 设备友好名称
        private const uint SPDRP_DEVICEDESC = 0x00000000;                // 设备描述
        private const uint SPDRP_MFG = 0x0000000B;                       // 制造商名称

        // 设备属性结构体
        private struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;
        }

        // DEVPKEY常量定义
        private static DEVPROPKEY DEVPKEY_Device_BusRelations = new DEVPROPKEY
        {
            fmtid = new Guid(0x4340A6C5, 0x93FA, 0x4706, 0x97, 0x2C, 0x7B, 0x64, 0x80, 0x08, 0xA5, 0xA7),
            pid = 23
        };

        /// <summary>
        /// These keys are static but not readonly because they are passed by ref to
        /// SetupDiGetDevicePropertyW, which C# does not allow for readonly fields outside a
        /// constructor.
        /// </summary>
        private static DEVPROPKEY DEVPKEY_Device_LocationInfo = new DEVPROPKEY
        {
            fmtid = new Guid(0xa45c254e, 0xdf1c, 0x4efd, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0),
            pid = 15
        };

        private static DEVPROPKEY DEVPKEY_Device_InstanceId = new DEVPROPKEY
        {
            fmtid = new Guid(0x78C34FC8, 0x104A, 0x4ACA, 0x9E, 0xA4, 0x52, 0x4D, 0x52, 0x99, 0x6E, 0x57),
            pid = 256
        };

        // 属性类型
        private enum DEVPROPTYPE : uint
        {
            DEVPROP_TYPE_STRING = 0x12
        }

        #endregion

        #region Win32 API

        // 设备结构体
        [StructLayout(LayoutKind.Sequential)] private struct SP_DEVICE_INTERFACE_DATA
        {
            public uint cbSize;
            public Guid InterfaceClassGuid;
            public uint Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public uint cbSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            /// <summary>
            /// cbSize must hold the marshaled size of this struct before it reaches
            /// SetupDiEnumDeviceInfo. GetUsbDescList sets it once and reuses the struct for every
            /// index.
            /// </summary>
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(
            ref Guid ClassGuid,
            IntPtr Enumerator,
            IntPtr hwndParent,
            uint Flags);

        /// <summary>
        /// Takes the class GUID as a pointer so that IntPtr.Zero can be passed, which the ref Guid
        /// overload cannot express. GetUsbDescList uses it together with DIGCF_ALLCLASSES.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(
            IntPtr ClassGuid,
            IntPtr Enumerator,
            IntPtr hwndParent,
            uint Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInterfaces(
            IntPtr DeviceInfoSet,
            IntPtr DeviceInfoData,
            ref Guid InterfaceClassGuid,
            uint MemberIndex,
            ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(
            IntPtr DeviceInfoSet,
            uint MemberIndex,
            ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(
            IntPtr DeviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData,
            IntPtr DeviceInterfaceDetailData,
            uint DeviceInterfaceDetailDataSize,
            out uint RequiredSize,
            IntPtr DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(
            IntPtr DeviceInfoSet,
            ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData,
            IntPtr DeviceInterfaceDetailData,
            uint DeviceInterfaceDetailDataSize,
            IntPtr RequiredSize,
            ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(
            IntPtr DeviceInfoSet);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryProperty(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            uint Property,
            IntPtr PropertyRegDataType,
            IntPtr PropertyBuffer,
            uint PropertyBufferSize,
            IntPtr RequiredSize);

        /// <summary>
        /// Unicode marshalling matches the W entry point, and the filled buffers are decoded as
        /// UTF-16. RequiredSize is IntPtr.Zero, so a buffer that is too small simply makes the call
        /// return false.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetupDiGetDevicePropertyW(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            ref DEVPROPKEY PropertyKey,
            out DEVPROPTYPE PropertyType,
            byte[] PropertyBuffer,
            uint PropertyBufferSize,
            IntPtr RequiredSize,
            uint Flags);

        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();

        #endregion

        /// <summary>
        /// 获取打印机USB设备列表
        /// </summary>
        /// <param name="buffer">输出缓冲区</param>
        /// <param name="bufferLength">缓冲区长度</param>
        /// <returns>HPRT错误码</returns>
        public static int GetUsbDescList(byte[] buffer, int bufferLength)
        {
            // A null buffer or zero length returns -1. bufferLength must be non-negative and no
            // larger than buffer.Length, or Array.Clear below throws.
            if (buffer == null || bufferLength == 0)
            {
                return DALNERIX_E_INVALID_PARAMETER;
            }

            // 清空缓冲区
            Array.Clear(buffer, 0, bufferLength);
            // offset counts the bytes written so far into buffer.
            int offset = 0;
            bool bFound = false;
            // 获取所有设备的设备信息集合
            IntPtr hDeviceInfo = SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, DIGCF_ALLCLASSES | DIGCF_PRESENT);

            if (hDeviceInfo.ToInt64() == INVALID_HANDLE_VALUE)
            {
                // Valid because the import sets SetLastError = true.
                uint lastError = (uint)Marshal.GetLastWin32Error();
                if (lastError != 0)
                {
                    // Returns the positive Win32 error, distinguishable from the negative DALNERIX
                    // codes.
                    return (int)lastError;
                }
                return DALNERIX_E_IO_ERROR;
            }

            try
            {
                // 设备信息结构体
                SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);

                // 枚举设备信息
                uint devIdx = 0;
                // devIdx++ passes the current index and then advances, so inside the body devIdx
                // is one past the device being read. The loop ends when SetupDiEnumDeviceInfo
                // returns false.
                while (SetupDiEnumDeviceInfo(hDeviceInfo, devIdx++, ref deviceInfoData))
                {
                    // 获取设备属性
                    byte[] busRelationsProperty = new byte[512];
                    byte[] productIDProperty = new byte[512];
                    byte[] locationInfoProperty = new byte[512];

                    // 使用 SetupDiGetDevicePropertyW 获取属性
                    DEVPROPTYPE propType;

                    // The instance ID is what is searched for the model string and later split for
                    // the serial.
                    bool result1 = SetupDiGetDevicePropertyW(
                        hDeviceInfo,
                        ref deviceInfoData,
                        ref DEVPKEY_Device_InstanceId,
                        out propType,
                        productIDProperty,
                        (uint)productIDProperty.Length,
                        IntPtr.Zero,
                        0);

                    bool result2 = SetupDiGetDevicePropertyW(
                        hDeviceInfo,
                        ref deviceInfoData,
                        ref DEVPKEY_Device_BusRelations,
                        out propType,
                        busRelationsProperty,
                        (uint)busRelationsProperty.Length,
                        IntPtr.Zero,
                        0);

                    bool result3 = SetupDiGetDevicePropertyW(
                        hDeviceInfo,
                        ref deviceInfoData,
                        ref DEVPKEY_Device_LocationInfo,
                        out propType,
                        locationInfoProperty,
                        (uint)locationInfoProperty.Length,
                        IntPtr.Zero,
                        0);

                    // 转换属性值为字符串
                    string productIDString = result1 ? Encoding.Unicode.GetString(productIDProperty).TrimEnd('\0') : "";
                    // Decoding takes all 512 bytes and trims only trailing NULs, so if a property
                    // holds several NUL-separated strings, the inner NULs remain.
                    string busRelationsString = result2 ? Encoding.Unicode.GetString(busRelationsProperty).TrimEnd('\0') : "";
                    string locationInfoString = result3 ? Encoding.Unicode.GetString(locationInfoProperty).TrimEnd('\0') : "";

                    // 检查是否是TP808打印机
                    if (productIDString.Contains("TP808"))
                    {
                        // 获取更多设备详细信息
                        IntPtr hardwareId = Marshal.AllocHGlobal(512);
                        // AllocHGlobal memory is not zeroed, which is why each block below is read
                        // only when its registry call returned true. All five blocks are freed in
                        // the finally.
                        IntPtr deviceDesc = Marshal.AllocHGlobal(256);
                        IntPtr friendName = Marshal.AllocHGlobal(256);
                        IntPtr manufacturer = Marshal.AllocHGlobal(256);
                        IntPtr locationInformation = Marshal.AllocHGlobal(256);
                        
                        try
                        {
                            // 获取硬件ID
                            bool hardwareIdResult = SetupDiGetDeviceRegistryProperty(
                                hDeviceInfo, ref deviceInfoData, SPDRP_HARDWAREID, IntPtr.Zero, hardwareId, (uint)512, IntPtr.Zero);
                                
                            // 获取设备描述
                            bool deviceDescResult = SetupDiGetDeviceRegistryProperty(
                                hDeviceInfo, ref deviceInfoData, SPDRP_DEVICEDESC, IntPtr.Zero, deviceDesc, (uint)256, IntPtr.Zero);

                            // 获取设备友好名称
                            bool friendNameResult = SetupDiGetDeviceRegistryProperty(
                                hDeviceInfo, ref deviceInfoData, SPDRP_FRIENDLYNAME, IntPtr.Zero, friendName, (uint)256, IntPtr.Zero);

                            // 获取制造商名称
                            bool manufacturerResult = SetupDiGetDeviceRegistryProperty(
                                hDeviceInfo, ref deviceInfoData, SPDRP_MFG, IntPtr.Zero, manufacturer, (uint)256, IntPtr.Zero);

                            // 位置信息
                            bool locationResult = SetupDiGetDeviceRegistryProperty(
                                hDeviceInfo, ref deviceInfoData, SPDRP_LOCATION_INFORMATION, IntPtr.Zero, locationInformation, (uint)256, IntPtr.Zero);

                            // With CharSet.Auto the wide registry call is used, and
                            // PtrToStringAuto reads UTF-16 up to the first NUL, so for a
                            // multi-string value such as the hardware ID only the first string is
                            // seen. Without a hardware ID the device is skipped.
                            if (hardwareIdResult)
                            {
                                // Uppercased so that the USBPRINT, VID_ and PID_ searches below
                                // match regardless of case.
                                string hardwareIdStr = Marshal.PtrToStringAuto(hardwareId)?.ToUpper() ?? "";

                                // 从硬件ID和InstanceID中获取更多信息
                                string deviceDescStr = deviceDescResult ?  Marshal.PtrToStringAuto(deviceDesc) ?? "" : "";                             
                                string friendNameStr = friendNameResult ?  Marshal.PtrToStringAuto(friendName) ?? "" : "";
                                string manufacturerStr = manufacturerResult ? Marshal.PtrToStringAuto(manufacturer) ?? "" : "";
                                string locationStr = locationResult ? Marshal.PtrToStringAuto(locationInformation)?.ToUpper() ?? "" : "";

                                // 只保留USB打印机
                                if (hardwareIdStr.Contains("USBPRINT"))
                                {
                                    // Set before the record is built, so success is returned even
                                    // when no record fits in the buffer.
                                    bFound = true;

                                    // 从实例ID中提取序列号和设备名称
                                    string usbSerialNumber = " ";
                                    string usbDevName = "";

                                    // 先从实例ID的最后一段获取序列号
                                    int lastBackslashIndex = productIDString.LastIndexOf('\\');
                                    // Takes the text after the last backslash; for example,
                                    // USB\VID_1234&PID_5678\ABC123 gives ABC123. An ID ending in a
                                    // backslash falls through to the SN_ search.
                                    if (lastBackslashIndex >= 0 && lastBackslashIndex + 1 < productIDString.Length)
                                    {
                                        usbSerialNumber = productIDString.Substring(lastBackslashIndex + 1);
                                    }
                                    else if (productIDString.Contains("&"))
                                    {
                                        // 尝试从设备ID中提取SN
                                        string[] parts = productIDString.Split('&');
                                        foreach (string part in parts)
                                        {
                                            // The prefix check is case-sensitive, and the first
                                            // matching part wins.
                                            if (part.StartsWith("SN_"))
                                            {
                                                usbSerialNumber = part.Substring(3);
                                                break;
                                            }
                                        }
                                    }

                                    // 获取设备名称 - 优先使用友好名称，其次设备描述，最后制造商名称
                                    if (!string.IsNullOrEmpty(friendNameStr))
                                    {
                                        usbDevName = friendNameStr;
                                    }
                                    else if (!string.IsNullOrEmpty(deviceDescStr))
                                    {
                                        usbDevName = deviceDescStr;
                                    }
                                    else
                                    {
                                        usbDevName = manufacturerStr;
                                    }
                                    // Last named fallback: the text between the first and second
                                    // backslash of the bus relations, so AAA\BBB\CCC gives BBB.
                                    // Nothing is taken when there is no second backslash.
                                    if (string.IsNullOrEmpty(usbDevName))
                                    {
                                        // 尝试从总线关系中提取设备名
                                        int nextSlashIndex = busRelationsString.IndexOf('\\');
                                        if (nextSlashIndex >= 0)
                                        {
                                            nextSlashIndex += 1;
                                            int nextNextSlashIndex = busRelationsString.IndexOf('\\', nextSlashIndex);
                                            if (nextNextSlashIndex > nextSlashIndex)
                                            {
                                                usbDevName = busRelationsString.Substring(nextSlashIndex, nextNextSlashIndex - nextSlashIndex);
                                            }
                                        }
                                    }

                                    // 确保至少有一个设备名称，默认为"UnknownDevice"
                                    if (string.IsNullOrEmpty(usbDevName))
                                    {
                                        // The serial is normally non-empty because it defaults to
                                        // a space. UnknownDevice appears only when an SN_ part
                                        // with nothing after it produced an empty serial.
                                        usbDevName = !string.IsNullOrEmpty(usbSerialNumber) ? usbSerialNumber : "UnknownDevice";
                                    }

                                    // 从硬件ID中提取厂商ID和产品ID
                                    string vid = " ";
                                    string pid = " ";
                                    int vidIndex = hardwareIdStr.IndexOf("VID_");
                                    int pidIndex = hardwareIdStr.IndexOf("PID_");

                                    // The +8 bound ensures four characters follow the prefix. For
                                    // example, USB\VID_1A2B&PID_3C4D yields 1A2B and 3C4D, giving
                                    // VID_1A2B&PID_3C4D. A missing prefix leaves a space, giving
                                    // VID_ &PID_ .
                                    if (vidIndex >= 0 && vidIndex + 8 <= hardwareIdStr.Length)
                                    {
                                        vid = hardwareIdStr.Substring(vidIndex + 4, 4);
                                    }

                                    if (pidIndex >= 0 && pidIndex + 8 <= hardwareIdStr.Length)
                                    {
                                        pid = hardwareIdStr.Substring(pidIndex + 4, 4);
                                    }

                                    string usbDevVidPid = $"VID_{vid}&PID_{pid}";

                                    // 从总线关系中提取USB路径
                                    string usbPath = "";
                                    // The path is the first '&'-separated piece of the bus
                                    // relations that contains USB, uppercased.
                                    string[] busRelationsParts = busRelationsString.Split('&');
                                    if (busRelationsParts.Length > 0)
                                    {
                                        foreach (string part in busRelationsParts)
                                        {
                                            if (part.Contains("USB"))
                                            {
                                                usbPath = part.ToUpper();
                                                break;
                                            }
                                        }
                                    }

                                    // 确保总有一个USB路径
                                    if (string.IsNullOrEmpty(usbPath))
                                    {
                                        // Uses the already advanced devIdx, so a device enumerated
                                        // at index 2 gets USB003.
                                        usbPath = $"USB{devIdx:D3}";
                                    }

                                    // Record layout: USB, then
                                    // serial;serial;name;VID/PID;path;location, ended by '|'.
                                    string portInfo = $"USB,{usbSerialNumber};{usbSerialNumber};{usbDevName};{usbDevVidPid};{usbPath};{locationStr}|";
                                    // The + 1 keeps a byte free for the final NUL. Encoding.ASCII
                                    // writes one byte per character, replacing non-ASCII ones with
                                    // '?', so the character count equals the byte count. A record
                                    // that does not fit is skipped, but a shorter later one may
                                    // still be written.
                                    if (bufferLength >= (offset + portInfo.Length + 1))
                                    {
                                        byte[] portInfoBytes = Encoding.ASCII.GetBytes(portInfo);
                                        Array.Copy(portInfoBytes, 0, buffer, offset, portInfoBytes.Length);
                                        offset += portInfoBytes.Length;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // 确保内存被正确释放
                            Marshal.FreeHGlobal(hardwareId);
                            Marshal.FreeHGlobal(deviceDesc);
                            Marshal.FreeHGlobal(friendName);
                            Marshal.FreeHGlobal(manufacturer);
                            Marshal.FreeHGlobal(locationInformation);

                        }
                    }
                }
            }
            finally
            {
                // 释放设备信息集
                SetupDiDestroyDeviceInfoList(hDeviceInfo);
            }

            // 设置终止符
            if (offset > 0)
            {
                // Overwrites the final '|' with a NUL, so two records read as rec1|rec2 followed
                // by zeros.
                buffer[offset - 1] = 0;
            }

            // 检查是否找到了设备
            if (!bFound)
            {
                // No matching printer gives -3 even though the enumeration itself succeeded.
                return DALNERIX_E_IO_USB_DEVICE_NOT_FOUND;
            }

            // Zero also covers printers that matched but whose records did not fit, which leaves
            // the buffer all zeros.
            return DALNERIX_SUCCESS;
        }
    }
}
