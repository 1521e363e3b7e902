/*
 * Watches WMI for Win32_USBHub instances being created or deleted and turns each into a
 * UsbDeviceInserted or UsbDeviceRemoved event carrying UsbDeviceEventArgs. The constructor builds
 * and starts both watchers, so events can arrive as soon as construction returns and stop after
 * Dispose. On insertion, the serial taken from the hub's DeviceID is matched against the list
 * GetAllUsbDevices parses from DALNERIXPrinter.GetUsbDescList to find a name. Removal passes the
 * raw DeviceID and Description without any lookup.
 */
using DorbeTix.ViewModels.Pages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// USB设备监控类，用于检测USB设备的插拔事件
    /// </summary>
    public class UsbDeviceWatcher : IDisposable
    {
        /// <summary>
        /// Handlers return a Task, but the On methods discard it. A handler therefore runs
        /// synchronously only until its first await, and its later exceptions are not seen here.
        /// With several handlers, Invoke returns only the last handler's Task.
        /// </summary>
        public delegate Task UsbDeviceEventHandler(object sender, UsbDeviceEventArgs e);

        // 设备插入事件监听器
        private ManagementEventWatcher _insertWatcher;
        // 设备移除事件监听器
        private ManagementEventWatcher _removeWatcher;
        // USB设备插入事件
        public event UsbDeviceEventHandler UsbDeviceInserted;
        // USB设备移除事件
        public event UsbDeviceEventHandler UsbDeviceRemoved;

        /// <summary>
        /// 构造函数
        /// </summary>
        public UsbDeviceWatcher()
        {
            InitializeWatchers();
        }

        /// <summary>
        /// 初始化USB设备监控器
        /// </summary>
        private void InitializeWatchers()
        {
            // Failures are only written to the console. If the insert watcher fails, the remove
            // watcher is never created. Dispose tolerates the resulting null fields.
            try
            {
                // 监听USB设备插入事件
                WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                // WITHIN 2 has WMI check for new instances every two seconds, so an event can
                // trail the physical insertion by up to that long.
                _insertWatcher = new ManagementEventWatcher(insertQuery);
                _insertWatcher.EventArrived += new EventArrivedEventHandler(DeviceInsertedEvent);
                _insertWatcher.Start();

                // 监听USB设备移除事件
                WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                _removeWatcher = new ManagementEventWatcher(removeQuery);
                _removeWatcher.EventArrived += new EventArrivedEventHandler(DeviceRemovedEvent);
                _removeWatcher.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine("初始化USB监控器时发生错误: " + ex.Message);
            }
        }

        /// <summary>
        /// USB设备插入事件处理
        /// </summary>
        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            // Any exception in this handler is swallowed, and then no insert event is raised. A
            // serial missing from the printer list is named Unknown.
            try
            {
                // 获取设备信息
                ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                // The hub's DeviceID is split on backslashes and its third segment becomes the
                // serial; for example, USB\VID_1234&PID_5678\ABC123 gives ABC123. The args then
                // carry that serial as Sn and the matched name as DeviceId.
                var properties = instance.Properties;

                //获取所有USB信息
                var usbInfos = GetAllUsbDevices();
                // 获取设备ID
                string deviceSn = instance["DeviceID"]?.ToString().Split("\\")[2] ?? "Unknown";
                //根据SN获取device名字
                string deviceName = usbInfos.FirstOrDefault(r=>r.SN == deviceSn)?.Name ?? "Unknown";
                // 获取设备描述
                string deviceDescription = instance["Description"]?.ToString();
                // 创建事件参数
                UsbDeviceEventArgs args = new UsbDeviceEventArgs(deviceSn, deviceName);
                // 触发USB设备插入事件
                OnUsbDeviceInserted(args);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Decodes the whole 2000-byte buffer as UTF-8, splits it on '|', and reads every piece
        /// except the last as name,serial,usb fields, uppercasing usb. For example,
        /// A,111,usb01|B,222,usb02| followed by zero bytes gives two entries. With no '|' the list
        /// is empty. A piece with fewer than three fields throws, which is logged and leaves the
        /// entries added so far.
        /// </summary>
        public List<UsbDeviceInfo> GetAllUsbDevices()
        {
            var list=new List<UsbDeviceInfo>();
            try
            {
                // 使用HPRT API获取USB设备列表
                byte[] buffer = new byte[2000];
                // The return code is not examined; the result depends only on what lands in the
                // buffer.
                DALNERIXPrinter.GetUsbDescList(buffer, buffer.Length);  //获取实际USB通道，包含序列号
                string[] printerPorts = System.Text.Encoding.UTF8.GetString(buffer).Split('|').ToArray();

                if (printerPorts.Length > 1)
                {
                    for (int i = 0; i < printerPorts.Length - 1; i++)
                    {
                        string name = printerPorts[i].Split(',').ToArray()[0];
                        string sn = printerPorts[i].Split(',').ToArray()[1];
                        string usb = printerPorts[i].Split(',').ToArray()[2];

                        list.Add(new UsbDeviceInfo
                        {
                            Name = name,
                            SN = sn,
                            USB = usb.ToUpper()

                        });
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("获取系统中所有USB设备时发生错误: " + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// USB设备移除事件处理
        /// </summary>
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            // Unlike the insert handler, nothing here is caught. The args carry the description
            // with a removal suffix as Sn and the full DeviceID as DeviceId.
            ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];

            // 获取设备ID
            string deviceId = instance["DeviceID"]?.ToString() ?? "Unknown";
            // 获取设备描述
            string deviceDescription = instance["Description"]?.ToString() ?? "USB设备";

            // 创建事件参数
            UsbDeviceEventArgs args = new UsbDeviceEventArgs(deviceDescription + " 已移除", deviceId);

            // 触发USB设备移除事件
            OnUsbDeviceRemoved(args);
        }

        /// <summary>
        /// 触发USB设备插入事件
        /// </summary>
        protected virtual void OnUsbDeviceInserted(UsbDeviceEventArgs e)
        {
            UsbDeviceInserted?.Invoke(this, e);
        }

        /// <summary>
        /// 触发USB设备移除事件
        /// </summary>
        protected virtual void OnUsbDeviceRemoved(UsbDeviceEventArgs e)
        {
            UsbDeviceRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Each watcher is stopped before it is disposed.
            _insertWatcher?.Stop();
            _insertWatcher?.Dispose();

            _removeWatcher?.Stop();
            _removeWatcher?.Dispose();
        }
    }

    /// <summary>
    /// USB设备事件参数
    /// </summary>
    public class UsbDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public string Sn { get; private set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceId { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">事件消息</param>
        /// <param name="deviceId">设备ID</param>
        public UsbDeviceEventArgs(string message, string deviceId = null)
        {
            Sn = message;
            DeviceId = deviceId;
        }
    }
}
