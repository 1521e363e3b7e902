namespace DorbeTix.Helpers
{
    using System;
    using System.Collections.Generic;
    using DorbeTix.Models.Enums;

    /// <summary>
    ///  通用的指令.
    /// </summary>
    public class CommonCommand
    {
        /// <summary>
        ///  开始指令.
        /// </summary>
        public const string Begin_CMD = "\x1B\x1C& V1 ";

        /// <summary>
        ///  前面包括一个空格.
        /// </summary>
        public const string Do_stamp = "stamp{0}";

        /// <summary>
        /// DO操作(upgrade)  ""
        /// </summary>
        public const string DO_dfu = "\"dfu\"";

        /// <summary>
        /// DO操作(blackblock) black_block
        /// </summary>
        public const string Do_black_block = "black_block";

        /// <summary>
        /// DO操作(学习标记位置信息) blackmark_learn
        /// </summary>
        public const string Do_blackmark_learn = "blackmark_learn";

        /// <summary>
        /// DO操作(彩屏蓝牙复位都建外) bt_enter_dfu
        /// </summary>
        public const string Do_bt_enter_dfu = "bt_enter_dfu";

        /// <summary>
        /// DO操作(主控屏蓝牙tel升级) bt_enter_ota
        /// </summary>
        public const string Do_bt_enter_ota = "bt_enter_ota";

        /// <summary>
        /// DO操作(主板蓝牙参数初始化)  bt_para_reset
        /// </summary>
        public const string Do_bt_para_reset = "bt_para_reset";

        /// <summary>
        /// DO操作(切刀次数清零) clear_counter cut
        /// </summary>
        public const string Do_clear_counter_cut = "clear_counter cut";

        /// <summary>
        /// DO操作(送足清零次数计数) clear_counter feed
        /// </summary>
        public const string Do_clear_counter_feed = "clear_counter feed";

        /// <summary>
        /// DO操作(加热次数计数清零)  clear_counter heat
        /// </summary>
        public const string Do_clear_counter_heat = "clear_counter heat";

        /// <summary>
        /// DO操作(使用时间清零)  clear_counter hour
        /// </summary>
        public const string Do_clear_counter_hour = "clear_counter hour";

        /// <summary>
        /// DO操作(清除机型zp_id标记)  clr_param_zone
        /// </summary>
        public const string Do_clr_param_zone = "clr_param_zone";

        /// <summary>
        /// DO操作(恢复出厂参数) cls_param
        /// </summary>
        public const string Do_cls_param = "cls_param";

        /// <summary>
        /// DO操作(进入配置页面)  configguration_page
        /// </summary>
        public const string Do_configguration_page = "configguration_page";

        /// <summary>
        /// DO操作(切换模式|发触发打印指令)  continue
        /// </summary>
        public const string Do_continue = "continue";

        /// <summary>
        /// DO操作(显示界面)  display_interface
        /// </summary>
        public const string Do_display_interface = "display_interface";

        /// <summary>
        /// DO操作(固件升级模式)  enter_ota
        /// </summary>
        public const string Do_enter_ota = "enter_ota";

        /// <summary>
        /// DO操作(添加错误信息打印任务)  error_message
        /// </summary>
        public const string Do_error_message = "error_message";

        /// <summary>
        /// DO操作(恢复出厂设置)  factory_default
        /// </summary>
        public const string Do_factory_default = "factory_default";

        /// <summary>
        /// DO操作(获取标记位置学习第一与第二个标签的偏移差值)  fetch_learn
        /// </summary>
        public const string Do_fetch_learn = "fetch_learn";

        /// <summary>
        /// DO操作(获取切刀次数)  get_counter cut
        /// </summary>
        public const string Do_get_counter_cut = "get_counter cut";

        /// <summary>
        /// DO操作(获取送足计数)  get_counter feed
        /// </summary>
        public const string Do_get_counter_feed = "get_counter feed";

        /// <summary>
        /// DO操作(加热次数)  get_counter heat
        /// </summary>
        public const string Do_get_counter_heat = "get_counter heat";

        /// <summary>
        /// DO操作(获取使用时间)  get_counter hour
        /// </summary>
        public const string Do_get_counter_hour = "get_counter hour";

        /// <summary>
        /// DO操作(lx校验)  key_check
        /// </summary>
        public const string Do_key_check = "key_check";

        /// <summary>
        /// DO操作(标记位置学习)  label_learn
        /// </summary>
        public const string Do_label_learn = "label_learn";

        /// <summary>
        /// DO操作(蓝牙局域网初始化配对流程) lan_initialize
        /// </summary>
        public const string Do_lan_initialize = "lan_initialize";

        /// <summary>
        /// DO操作(获取底层版本信息)  libs_version_info
        /// </summary>
        public const string Do_libs_version_info = "libs_version_info";

        /// <summary>
        /// DO操作(定位传感器学习操作)
        /// </summary>
        public const string Do_locat_learn = "locat_learn";

        /// <summary>
        /// DO操作(色带传感器学习) platen_sns_learn
        /// </summary>
        public const string Do_platen_sns_learn = "platen_sns_learn";

        /// <summary>
        /// DO操作(重启打印机) reset_printer
        /// </summary>
        public const string Do_reset_printer = "reset_printer";

        /// <summary>
        /// DO操作(重启WIFI) restart_wifi
        /// </summary>
        public const string Do_restart_wifi = "restart_wifi";

        /// <summary>
        /// DO操作(标定RFID功率) rfid_calibrate
        /// </summary>
        public const string Do_rfid_calibrate = "rfid_calibrate";

        /// <summary>
        /// DO操作(打印RFID功能验证数据) rfid_print
        /// </summary>
        public const string Do_rfid_print = "rfid_print";

        /// <summary>
        /// DO操作(保存新机型参数) save_param_zone
        /// </summary>
        public const string Do_save_param_zone = "save_param_zone";

        /// <summary>
        /// DO操作(撕纸传感器学习) stripper_ad_learn
        /// </summary>
        public const string Do_stripper_ad_learn = "stripper_ad_learn";

        /// <summary>
        /// DO操作(获取TPH电阻值) tph_r_detect
        /// </summary>
        public const string Do_tph_r_detect = "tph_r_detect";

        /// <summary>
        /// DO操作(lx参数解锁) unlock_para
        /// </summary>
        public const string Do_unlock_para = "unlock_para";

        /// <summary>
        /// 电池电压比例参系
        /// </summary>
        public const string Param_bat_ratio = "bat_ratio";

        /// <summary>
        /// BOOT固件信息
        /// </summary>
        public const string Param_boot_version = "boot_version";

        /// <summary>
        /// 获取从机的BT__支持的服务.
        /// </summary>
        public const string Param_bt_get_version = "bt_get_version";

        /// <summary>
        /// 蓝牙服务位掩码
        /// </summary>
        public const string Param_bt_svcmask = "bt_svcmask";

        /// <summary>
        /// 打印 BUFF 剩余数据空间大小
        /// </summary>
        public const string Param_buffree_size = "buffree_size";

        /// <summary>
        /// 蜂鸣器音量
        /// </summary>
        public const string Param_buzzer_volume = "buzzer_volume";

        /// <summary>
        /// 固件版本信息
        /// </summary>
        public const string Param_cgversion = "cgversion";

        /// <summary>
        /// 打印机厂家显示值
        /// </summary>
        public const string Param_company = "company";

        /// <summary>
        /// 印字和切刀位置距离
        /// </summary>
        public const string Param_cutter_line = "cutter_line";

        /// <summary>
        /// 色带定位传感器学习状态
        /// </summary>
        public const string Param_fetch_study_state = "fetch_study_state";

        /// <summary>
        /// 色带定位传感器当前的ad值
        /// </summary>
        public const string Param_fetch_voltage = "fetch_voltage";

        /// <summary>
        /// 固件系统CRC校验码
        /// </summary>
        public const string Param_firmware_crc = "firmware_crc";

        /// <summary>
        /// 文字库CRC校验码
        /// </summary>
        public const string Param_font_crc = "font_crc";

        /// <summary>
        /// 标记位置传感器学习数据
        /// </summary>
        public const string Param_label_locat_param = "label_locat_param";

        /// <summary>
        /// 标记位置传感器学习状态
        /// </summary>
        public const string Param_label_study_state = "label_study_state";

        /// <summary>
        /// 接收位置传感器学习数据
        /// </summary>
        public const string Param_locat_learn_param = "locat_learn_param";

        /// <summary>
        /// 定位传感器门限值
        /// </summary>
        public const string Param_locate_voltage = "locate_voltage";

        /// <summary>
        /// 最大运行速度
        /// </summary>
        public const string Param_max_speed = "max_speed";

        /// <summary>
        /// 最小运行速度
        /// </summary>
        public const string Param_min_speed = "min_speed";

        /// <summary>
        /// 接近结束的电压门限
        /// </summary>
        public const string Param_near_end_voltage = "near_end_voltage";

        /// <summary>
        /// 标签长度
        /// </summary>
        public const string Param_pack_length = "pack_length";

        /// <summary>
        /// 检测是否有纸以及是否全部打印完成
        /// </summary>
        public const string Param_paper_ad = "paper_ad";

        /// <summary>
        /// 检测是否有纸的阈值电压，此值由设备初始化。
        /// </summary>
        public const string Param_paper_ad_threshold = "paper_ad_threshold";

        /// <summary>
        /// 纸张寄存器的电压阈值
        /// </summary>
        public const string Param_paper_voltage = "paper_voltage";

        /// <summary>
        /// 存放参数的CRC
        /// </summary>
        public const string Param_param_crc = "param_crc";

        /// <summary>
        /// 衬纸传感器 AD 值（用于检测衬纸是否用完）
        /// </summary>
        public const string Param_platen_sns_vol = "platen_sns_vol";

        /// <summary>
        /// 电池电量值
        /// </summary>
        public const string Param_power_voltage = "power_voltage";

        /// <summary>
        /// 打印剩余长度
        /// </summary>
        public const string Param_ppl = "ppl";

        /// <summary>
        /// 打印单元上一张标签的理论打印长度
        /// </summary>
        public const string Param_print_width = "print_width";
        
        /// <summary>
        /// 打印机型号
        /// </summary>
        public const string Param_printer_name = "printer_name";

        /// <summary>
        /// 设备版本
        /// </summary>
        public const string Param_printer_version = "printer_version";

        /// <summary>
        /// 学习传感器学习到的定位数据
        /// </summary>
        public const string Param_receipt_locat_param = "receipt_locat_param";
        
        /// <summary>
        /// RFID 电波信号接受强度
        /// </summary>
        public const string Param_rfid_rssi = "rfid_rssi";

        /// <summary>
        /// RFID版本号
        /// </summary>
        public const string Param_rfid_version = "rfid_version";
        
        /// <summary>
        /// 色带传感器脱开时的电压值
        /// </summary>
        public const string Param_ribbon_voltage = "ribbon_voltage";
        
        /// <summary>
        /// 当前打印端温度
        /// </summary>
        public const string Param_temp = "temp";

        /// <summary>
        /// 环境温度值
        /// </summary>
        public const string Param_temp_reg_vol = "temp_reg_vol";

        /// <summary>
        /// 当前打印端温度
        /// </summary>
        public const string Param_temperature = "temperature";

        /// <summary>
        /// 现有固件的升级方式
        /// </summary>
        public const string Param_update_method = "update_method";
        
        /// <summary>
        /// 启用主动上传打印状态信息： 1启用，0不启用
        /// </summary>
        public const string Param_ack_printing_info = "ack_printing_info";

        /// <summary>
        /// 报警温度
        /// </summary>
        public const string Param_alarmtemp = "alarmtemp";

        /// <summary>
        /// 阿拉伯文模式
        /// </summary>
        public const string Param_arabic_mode = "arabic_mode";

        /// <summary>
        /// 启动自动WIFI连接（上电后自动开启WIFIAP）1开启0关闭
        /// </summary>
        public const string Param_auto_wifi = "auto_wifi";

        /// <summary>
        /// 印刷间隙 0 -255(mm)
        /// </summary>
        public const string Param_bm_param_WIE = "bm_param_WIE";

        /// <summary>
        /// 开启蓝牙多设备：1，开启0，关闭
        /// </summary>
        public const string Param_bt_multiconn = "bt_multiconn";

        /// <summary>
        /// 蓝牙端口
        /// </summary>
        public const string Param_bt_port = "bt_port";

        /// <summary>
        /// Bluetooth Random Addr:0 or 255
        /// </summary>
        public const string Param_bt_randomaddr = "bt_randomaddr";

        /// <summary>
        /// 蓝牙port号
        /// </summary>
        public const string Param_bt435_port = "bt435_port";

        /// <summary>
        /// 蜂鸣器控制
        /// </summary>
        public const string Param_buzzer_control = "buzzer_control";
        
        /// <summary>
        /// 蜂鸣器类型
        /// </summary>
        public const string Param_buzzer_type = "buzzer_type";

        /// <summary>
        /// 汉字编码页 
        /// </summary>
        public const string Param_code_page = "code_page";

        /// <summary>
        /// 定制后台口令
        /// </summary>
        public const string Param_custom_close = "custom_close";
        
        /// <summary>
        /// 定制类型
        /// </summary>
        public const string Param_custom_function = "custom_function";

        /// <summary>
        /// 印字和切刀位置距离
        /// </summary>
        public const string Param_cut_version = "cut_version";
        
        /// <summary>
        /// 剪离送纸0，2打印长度
        /// </summary>
        public const string Param_cutter_feed = "cutter_feed";

        /// <summary>
        /// 菜单语言
        /// </summary>
        public const string Param_display_language = "display_language";

        /// <summary>
        /// POS / Opos标志
        /// </summary>
        public const string Param_epson_opos = "epson_opos";

        /// <summary>
        /// Ex蜂鸣器错误GPIO设置
        /// </summary>
        public const string Param_ex_buzzer_error = "ex_buzzer_error";

        /// <summary>
        /// 获取成品唯一编码
        /// </summary>
        public const string Param_fetch_sns = "fetch sns";

        /// <summary>
        /// 字体集
        /// </summary>
        public const string Param_font_set = "font_set";

        /// <summary>
        /// 标签纸切刀进纸步数
        /// </summary>
        public const string Param_full_cut_step = "full_cut_step";

        /// <summary>
        /// 闪烁延时次数
        /// </summary>
        public const string Param_glint_delay_times = "glint_delay_times";
        
        /// <summary>
        /// 硬件版本信息串
        /// </summary>
        public const string Param_hw_str = "hw_str";

        /// <summary>
        /// 高棉文模式
        /// </summary>
        public const string Param_khmer_mode = "khmer_mode";

        /// <summary>
        /// 老挝文模式
        /// </summary>
        public const string Param_lao_mode = "lao_mode";

        /// <summary>
        /// LED控制 1启用 0禁用
        /// </summary>
        public const string Param_led_control = "led_control";

        /// <summary>
        /// 打印剩余线条数
        /// </summary>
        public const string Param_line_dot = "line_dot";

        /// <summary>
        /// 制造商序列号
        /// </summary>
        public const string Param_manu_id = "manu_id";

        /// <summary>
        /// 生产日期
        /// </summary>
        public const string Param_manufacture_date = "manufacture_date";

        /// <summary>
        /// LOGO路径
        /// </summary>
        public const string Param_menu_logo = "menu_logo";
        
        /// <summary>
        /// 色带需要换标志 0 - 需要换标志，色带空 1 - 未检测到色带用完标志
        /// </summary>
        public const string Param_near_end_state = "near_end_state";

        /// <summary>
        /// 标签长度补值(可正可负)打印数据长度偏差
        /// </summary>
        public const string Param_offset = "offset";

        /// <summary>
        /// 打印机操作提示 1启用 0禁用
        /// </summary>
        public const string Param_operating_display = "operating_display";

        /// <summary>
        /// 标签纸长
        /// </summary>
        public const string Param_paper_len = "paper_len";

        /// <summary>
        /// 纸张传感器AD转化为电压值后门限的比值
        /// </summary>
        public const string Param_paper_sns_valid_level = "paper_sns_valid_level";

        /// <summary>
        /// 打印纸属性 0: 非透明纸, 1: 透明纸
        /// </summary>
        public const string Param_paper_type = "paper_type";

        /// <summary>
        /// 图片起始位置
        /// </summary>
        public const string Param_pic_start_pos = "pic_start_pos";

        /// <summary>
        /// 执行验证操作时的指示灯闪烁时长, 单位: (s)
        /// </summary>
        public const string Param_print_flash_3s = "print_flash_3s";
        
        /// <summary>
        /// QR码版本
        /// </summary>
        public const string Param_qr_version = "qr_version";

        /// <summary>
        /// 队列打印
        /// </summary>
        public const string Param_queue_print = "queue_print";

        /// <summary>
        /// RFID标签 - 配置的工作功率
        /// </summary>
        public const string Param_rfid_power_level = "rfid_power_level";

        /// <summary>
        /// RFID标签 - 补打的序列号
        /// </summary>
        public const string Param_rfid_reprint_id = "rfid_reprint_id";

        /// <summary>
        /// RFID标签 - 报告已设定功率激活的RFID标签的最低接收功率
        /// </summary>
        public const string Param_rfid_rssi_level = "rfid_rssi_level";

        /// <summary>
        /// Rfid任务序列号
        /// </summary>
        public const string Param_rfid_task_id = "rfid_task_id";

        /// <summary>
        /// RFID 读写指令
        /// </summary>
        public const string Param_rfid_wr = "rfid_wr";

        /// <summary>
        /// 序列号 1 OR 娅
        /// </summary>
        public const string Param_serial_no = "serial_no";

        /// <summary>
        /// 打印内容偏移 预留
        /// </summary>
        public const string Param_shift = "shift";

        /// <summary>
        /// 移位偏移补偿 预留
        /// </summary>
        public const string Param_sns1_to_bm = "sns1_to_bm";

        /// <summary>
        /// 执行验证操作时的指示灯闪烁时长, 单位: (s)
        /// </summary>
        public const string Param_stickers_times = "stickers_times";

        /// <summary>
        /// Unicode点阵数据接收结束标志
        /// </summary>
        public const string Param_unicode_in = "unicode_in";

        /// <summary>
        /// 实用热敏指令转译
        /// </summary>
        public const string Param_utility = "utility";

        /// <summary>
        /// 越南文文模式
        /// </summary>
        public const string Param_viet_mode = "viet_mode";

        /// <summary>
        /// 低电压报警值
        /// </summary>
        public const string Param_voltage_waring = "voltage_waring";

        /// <summary>
        /// wifi port号
        /// </summary>
        public const string Param_wifi_port = "wifi_port";

        /// <summary>
        /// 获取打印机型号.
        /// </summary>
        public const string ZZZGETMACH = "ZZZGETMACH";

        /// <summary>
        /// 设置打印机型号.
        /// </summary>
        public const string ZZZSETMACH = "ZZZSETMACH";

        #region Key

        /// <summary>
        /// 印子机的序列号
        /// </summary>
        public const ushort ParaKey_sn_number = 0x0001;

        /// <summary>
        /// 主板ID
        /// </summary>
        public const ushort ParaKey_board_id = 0x0002;

        /// <summary>
        /// 制造商id
        /// </summary>
        public const ushort ParaKey_manu_name = 0x0003;

        /// <summary>
        /// 打印机名称
        /// </summary>
        public const ushort ParaKey_printer_name = 0x0004;

        /// <summary>
        /// 主板版本ID
        /// </summary>
        public const ushort ParaKey_board_version = 0x0005;

        /// <summary>
        /// 产权编码
        /// </summary>
        public const ushort ParaKey_assets_id = 0x0006;

        /// <summary>
        /// DHCP开关
        /// </summary>
        public const ushort ParaKey_dhcpenable = 0x0064;

        /// <summary>
        /// ip地址
        /// </summary>
        public const ushort ParaKey_ipaddr = 0x0065;

        /// <summary>
        /// 子网掩码
        /// </summary>
        public const ushort ParaKey_subnetmask = 0x0066;

        /// <summary>
        /// 网关
        /// </summary>
        public const ushort ParaKey_gateway = 0x0067;

        /// <summary>
        /// 蓝牙设备名
        /// </summary>
        public const ushort ParaKey_bt_name = 0x0068;

        /// <summary>
        /// BT_PIN码
        /// </summary>
        public const ushort ParaKey_bt_pwd = 0x0069;

        /// <summary>
        /// BT_pin码连接验证开关
        /// </summary>
        public const ushort ParaKey_bt_pwd_require = 0x006a;

        /// <summary>
        /// 蓝牙mac地址
        /// </summary>
        public const ushort ParaKey_bt_mac = 0x006b;

        /// <summary>
        /// 串口波特率
        /// </summary>
        public const ushort ParaKey_uart_baudrate = 0x006c;

        /// <summary>
        /// 串口检验模式
        /// </summary>
        public const ushort ParaKey_uart_parity = 0x006d;

        /// <summary>
        /// 串口停止位
        /// </summary>
        public const ushort ParaKey_uart_stopbits = 0x006e;

        /// <summary>
        /// 串口数据位
        /// </summary>
        public const ushort ParaKey_uart_databits = 0x006f;

        /// <summary>
        /// 串口流控模式
        /// </summary>
        public const ushort ParaKey_uart_flow_mode = 0x0070;

        /// <summary>
        /// 以太网MAC地址
        /// </summary>
        public const ushort ParaKey_eth_mac = 0x0071;

        /// <summary>
        /// USB端口
        /// </summary>
        public const ushort ParaKey_usb_interface_select = 0x0072;

        /// <summary>
        /// 蓝牙支持微信
        /// </summary>
        public const ushort ParaKey_bt_support_weixin = 0x0073;

        /// <summary>
        /// 蓝牙设备名备份
        /// </summary>
        public const ushort ParaKey_bt_name_backup = 0x0074;

        /// <summary>
        /// ONLY miniPos
        /// </summary>
        public const ushort ParaKey_bt_name_changeable = 0x0075;

        /// <summary>
        /// 蓝牙功能开关
        /// </summary>
        public const ushort ParaKey_bt_multiconn = 0x0076;

        /// <summary>
        /// 蓝牙端口
        /// </summary>
        public const ushort ParaKey_bt_svcmask = 0x0077;

        /// <summary>
        /// wifi工作模式
        /// </summary>
        public const ushort ParaKey_wifi_mode = 0x0078;

        /// <summary>
        /// AP密码
        /// </summary>
        public const ushort ParaKey_wifi_pwd_require = 0x0079;

        /// <summary>
        /// wifi名
        /// </summary>
        public const ushort ParaKey_wifi_ap_ssid = 0x007a;

        /// <summary>
        /// wifi密码
        /// </summary>
        public const ushort ParaKey_wifi_ap_pwd = 0x007b;

        /// <summary>
        /// 客户端wifi名
        /// </summary>
        public const ushort ParaKey_wifi_sta_ssid = 0x007c;

        /// <summary>
        /// 客户端wifi密码
        /// </summary>
        public const ushort ParaKey_wifi_sta_pwd = 0x007d;

        /// <summary>
        /// wifi信道
        /// </summary>
        public const ushort ParaKey_wifi_channel = 0x007e;

        /// <summary>
        /// 主板固件编译版本.
        /// </summary>
        public const ushort ParaKey_bt_version = 0x007f;

        /// <summary>
        /// ap ipaddress.
        /// </summary>
        public const ushort ParaKey_wifi_ap_ip = 0x0080;

        /// <summary>
        /// sta ipaddress.
        /// </summary>
        public const ushort ParaKey_wifi_sta_ip = 0x0081;

        /// <summary>
        /// wifi sta dhcp.
        /// </summary>
        public const ushort ParaKey_wifi_dhcp_enable = 0x0082;

        /// <summary>
        /// 切换以太网.
        /// </summary>
        public const ushort ParaKey_eth_switch = 0x0083;

        /// <summary>
        /// 切换wifi.
        /// </summary>
        public const ushort ParaKey_wifi_switch = 0x0084;

        /// <summary>
        /// wifi网关.
        /// </summary>
        public const ushort ParaKey_wifi_gatew = 0x0085;

        /// <summary>
        /// wifi子网掩码.
        /// </summary>
        public const ushort ParaKey_wifi_netmask = 0x0086;

        /// <summary>
        /// 服务器ip.
        /// </summary>
        public const ushort ParaKey_tcpserver_ipaddr = 0x0087;

        /// <summary>
        /// 服务器端口.
        /// </summary>
        public const ushort ParaKey_tcpserver_port = 0x0088;

        /// <summary>
        /// com口选择.
        /// </summary>
        public const ushort ParaKey_com_port_select = 0x0089;

        /// <summary>
        /// 蓝牙开关.
        /// </summary>
        public const ushort ParaKey_bt_switch = 0x008a;

        /// <summary>
        /// 蓝牙配对码校验状态.
        /// </summary>
        public const ushort ParaKey_bt_class_of_devic = 0x008b;

        /// <summary>
        /// 蓝牙BLE配对码校验模式.
        /// </summary>
        public const ushort ParaKey_bt_ble_pwd_require = 0x008c;

        /// <summary>
        /// 纸张传感器AD转化为电压值.
        /// </summary>
        public const ushort ParaKey_ad_paper_in = 0x00c8;

        /// <summary>
        /// 标签宽度.
        /// </summary>
        public const ushort ParaKey_mark_width = 0x00c9;

        /// <summary>
        /// 印字速度.
        /// </summary>
        public const ushort ParaKey_print_speed = 0x00ca;

        /// <summary>
        /// 印字浓度.
        /// </summary>
        public const ushort ParaKey_print_density = 0x00cb;

        /// <summary>
        /// 印字宽度.
        /// </summary>
        public const ushort ParaKey_print_width = 0x00cc;

        /// <summary>
        /// 切刀切纸模式.
        /// </summary>
        public const ushort ParaKey_cut_mode = 0x00cd;

        /// <summary>
        /// 切纸纸张模式.
        /// </summary>
        public const ushort ParaKey_paper_mode = 0x00ce;

        /// <summary>
        /// 印字延时.
        /// </summary>
        public const ushort ParaKey_position_to_print = 0x00cf;

        /// <summary>
        /// 切刀延时.
        /// </summary>
        public const ushort ParaKey_position_to_cut = 0x00d0;

        /// <summary>
        /// 上电动作.
        /// </summary>
        public const ushort ParaKey_power_on_action = 0x00d1;

        /// <summary>
        /// 传感器到切刀的最大距离.
        /// </summary>
        public const ushort ParaKey_max_feed_length = 0x00d2;

        /// <summary>
        /// 定位传感器增益值.
        /// </summary>
        public const ushort ParaKey_locat_res_index = 0x00d3;

        /// <summary>
        /// 定位传感器 PWM 比例值.
        /// </summary>
        public const ushort ParaKey_locat_pwm_ratio = 0x00d4;

        /// <summary>
        /// 允许切刀工作.
        /// </summary>
        public const ushort ParaKey_cut_enable = 0x00d5;

        /// <summary>
        /// 自动换行功能开关.
        /// </summary>
        public const ushort ParaKey_auto_line_feed = 0x00d6;

        /// <summary>
        /// 关盖走纸标志.
        /// </summary>
        public const ushort ParaKey_feed_after_cover_in = 0x00d7;

        /// <summary>
        /// 打印分辨率.
        /// </summary>
        public const ushort ParaKey_print_resolution = 0x00d8;

        /// <summary>
        /// 关盖触发自动切刀.
        /// </summary>
        public const ushort ParaKey_autocutting_closing_cover = 0x00d9;

        /// <summary>
        /// 上电自动切纸.
        /// </summary>
        public const ushort ParaKey_autocutting_power_on = 0x00da;

        /// <summary>
        /// 切刀开关.
        /// </summary>
        public const ushort ParaKey_cut_buzzer_enable = 0x00db;

        /// <summary>
        /// 接近结束传感器 PWM 比例值.
        /// </summary>
        public const ushort ParaKey_receipt_pwm_ratio = 0x00dc;

        /// <summary>
        /// 模切标签纸长度.
        /// </summary>
        public const ushort ParaKey_paper_length = 0x00dd;

        /// <summary>
        /// 标签发射管阀值电压.
        /// </summary>
        public const ushort ParaKey_front_sns_ad = 0x00de;

        /// <summary>
        /// heat_table 索引值.
        /// </summary>
        public const ushort ParaKey_heat_table_index = 0x00df;

        /// <summary>
        /// 黑标传感器到印字头的距离.
        /// </summary>
        public const ushort ParaKey_pre_feed_line = 0x00e0;

        /// <summary>
        /// 定位传感器 PWM 比例值.
        /// </summary>
        public const ushort ParaKey_locat_pwm_ratio_1 = 0x00e1;

        /// <summary>
        /// 检测是否有纸的阈值电压值.
        /// </summary>
        public const ushort ParaKey_paper_ad = 0x00e2;

        /// <summary>
        /// 标签收集槽中标签长度超过该值后清空收集槽.
        /// </summary>
        public const ushort ParaKey_mark_length = 0x00e3;

        /// <summary>
        /// 判定黑体电压阈值.
        /// </summary>
        public const ushort ParaKey_paper_black_ad = 0x00e4;

        /// <summary>
        /// 判定连续无小票电压阈值.
        /// </summary>
        public const ushort ParaKey_paper_receipt_ad = 0x00e5;

        /// <summary>
        /// 打印包结束锯刀切割位置.
        /// </summary>
        public const ushort ParaKey_black_position = 0x00e6;

        /// <summary>
        /// 凭条纸长度.
        /// </summary>
        public const ushort ParaKey_paper_length_receipt = 0x00e7;

        /// <summary>
        /// 开盖走纸步数.
        /// </summary>
        public const ushort ParaKey_cut_after_cover_in = 0x00e8;

        /// <summary>
        /// 自动切纸模式.
        /// </summary>
        public const ushort ParaKey_paper_reduce_mode = 0x00e9;

        /// <summary>
        /// 关盖自动走纸.
        /// </summary>
        public const ushort ParaKey_feed_after_power_on = 0x00ea;

        /// <summary>
        /// 电机运行最高速度.
        /// </summary>
        public const ushort ParaKey_maxspeed = 0x00eb;

        /// <summary>
        /// rfid标签重打印使能.
        /// </summary>
        public const ushort ParaKey_reprint_enable = 0x00ec;

        /// <summary>
        /// 支持发色带脱开 PWM 值设置模式.
        /// </summary>
        public const ushort ParaKey_fetch_pwm_ratio = 237;

        /// <summary>
        /// 标签纸宽度.
        /// </summary>
        public const ushort ParaKey_paper_width = 238;

        /// <summary>
        /// 控制纸张夹紧力深度.
        /// </summary>
        public const ushort ParaKey_paper_holder_width = 239;

        /// <summary>
        /// 控制加热打印时间比.
        /// </summary>
        public const ushort ParaKey_heat_time_ratio = 240;

        /// <summary>
        /// 关盖走纸.
        /// </summary>
        public const ushort ParaKey_act_after_cover_in = 241;

        /// <summary>
        /// 传感器切换.
        /// </summary>
        public const ushort ParaKey_sns_switch = 242;

        /// <summary>
        /// 接纸传感器到刀中心线的偏移值.
        /// </summary>
        public const ushort ParaKey_cutter_dis_offset = 243;

        /// <summary>
        /// 换行走纸.
        /// </summary>
        public const ushort ParaKey_feed_after_print = 244;

        /// <summary>
        /// 汉字顺逆时针切换设置
        /// </summary>
        public const ushort ParaKey_chinese_mode = 300;

        /// <summary>
        /// 直接生效
        /// </summary>
        public const ushort ParaKey_character_code_page = 301;

        /// <summary>
        /// 外语字符打印控制
        /// </summary>
        public const ushort ParaKey_international_character = 302;

        /// <summary>
        /// 语言编码
        /// </summary>
        public const ushort ParaKey_select_encode = 303;

        /// <summary>
        /// 印尼/阿拉伯模式
        /// </summary>
        public const ushort ParaKey_arabic_print_mode = 304;

        /// <summary>
        /// 设置打印头顶部的打印余量
        /// </summary>
        public const ushort ParaKey_excessive_top_margin = 305;

        /// <summary>
        /// 设置打印头底部的打印余量
        /// </summary>
        public const ushort ParaKey_excessive_bottom_margin = 306;

        /// <summary>
        /// 行间距比例因数
        /// </summary>
        public const ushort ParaKey_ratio_of_line_spacing = 307;

        /// <summary>
        /// 进纸比例因数
        /// </summary>
        public const ushort ParaKey_ratio_of_line_feeds = 308;

        /// <summary>
        /// 条码高度比例因数
        /// </summary>
        public const ushort ParaKey_ratio_of_barcode_height = 309;

        /// <summary>
        /// 越南文模式
        /// </summary>
        public const ushort ParaKey_viet_print_mode = 310;

        /// <summary>
        /// 波斯文模式
        /// </summary>
        public const ushort ParaKey_farsi_mode = 311;

        /// <summary>
        /// 兼容指令
        /// </summary>
        public const ushort ParaKey_prn_protocol = 312;

        /// <summary>
        /// 打印模式
        /// </summary>
        public const ushort ParaKey_print_mode = 313;

        /// <summary>
        /// 页模式旋转角度
        /// </summary>
        public const ushort ParaKey_page_rotation = 314;

        /// <summary>
        /// 打印原点Y方向偏移
        /// </summary>
        public const ushort ParaKey_prn_y_offset = 315;

        /// <summary>
        /// 打印原点X方向偏移
        /// </summary>
        public const ushort ParaKey_prn_x_offset = 316;

        /// <summary>
        /// zpl格式控制字符，波浪线
        /// </summary>
        public const ushort ParaKey_zpl_tilde_char = 317;

        /// <summary>
        /// zpl格式控制字符，上尖号
        /// </summary>
        public const ushort ParaKey_zpl_caret_char = 318;

        /// <summary>
        /// zpl格式控制字符，抄号
        /// </summary>
        public const ushort ParaKey_zpl_limit_char = 319;

        /// <summary>
        /// 老挝文打印模式.
        /// </summary>
        public const ushort ParaKey_lao_mode = 320;

        /// <summary>
        /// 柬文打印模式.
        /// </summary>
        public const ushort ParaKey_khmer_mode = 321;

        /// <summary>
        /// 高字节编码页.
        /// </summary>
        public const ushort ParaKey_character_code_page_big = 322;

        /// <summary>
        /// 页模式镜像.
        /// </summary>
        public const ushort ParaKey_page_mirror = 323;

        /// <summary>
        /// 休眠时间.
        /// </summary>
        public const ushort ParaKey_suspend_time = 400;

        /// <summary>
        /// 自动关机.
        /// </summary>
        public const ushort ParaKey_power_off_time = 401;

        /// <summary>
        /// 菜单语言.
        /// </summary>
        public const ushort ParaKey_menu_language = 402;

        /// <summary>
        /// 蜂鸣器开关.
        /// </summary>
        public const ushort ParaKey_buzzer_enable = 403;

        /// <summary>
        /// 蜂鸣器音量大小.
        /// </summary>
        public const ushort ParaKey_buzzer_volum = 404;

        /// <summary>
        /// 客户ID.
        /// </summary>
        public const ushort ParaKey_customer_id = 405;

        /// <summary>
        /// 强制绑定.
        /// </summary>
        public const ushort ParaKey_force_customer_id = 406;

        /// <summary>
        /// 经销ID.
        /// </summary>
        public const ushort ParaKey_agency_id = 407;

        /// <summary>
        /// 绑定状态.
        /// </summary>
        public const ushort ParaKey_is_binded = 408;

        /// <summary>
        /// 国家码表 .
        /// </summary>
        public const ushort ParaKey_customer_country = 409;

        /// <summary>
        /// 使能纸张检测.
        /// </summary>
        public const ushort ParaKey_take_paper_detect_enable = 410;

        /// <summary>
        /// 碳带检测AD值.
        /// </summary>
        public const ushort ParaKey_rabbon_ad = 411;

        /// <summary>
        /// opos标志.
        /// </summary>
        public const ushort ParaKey_epson_opos_flag = 412;

        /// <summary>
        /// 面板密码.
        /// </summary>
        public const ushort ParaKey_sys_password = 413;

        /// <summary>
        /// 执行验证操作时的指示灯闪烁时长 单位:(s).
        /// </summary>
        public const ushort ParaKey_backlight = 414;

        /// <summary>
        /// 持续模式禁用.
        /// </summary>
        public const ushort ParaKey_continue_mode_disable = 415;

        /// <summary>
        /// 解压电机模式使能.
        /// </summary>
        public const ushort ParaKey_rm_motor_enable = 416;

        /// <summary>
        /// 纸张检测AD值.
        /// </summary>
        public const ushort ParaKey_take_paper_detect_ad = 417;

        /// <summary>
        /// utf8使能.
        /// </summary>
        public const ushort ParaKey_utf8_decode_enable = 418;

        /// <summary>
        /// 自动识别规格使能.
        /// </summary>
        public const ushort ParaKey_auto_rec_paper_enable = 419;

        /// <summary>
        /// 系统屏闪.
        /// </summary>
        public const ushort ParaKey_screen_flash = 420;

        /// <summary>
        /// 启用时间同步功能.
        /// </summary>
        public const ushort ParaKey_time_sync = 421;

        /// <summary>
        /// 操作模式（0普通模式，1操作按键设计为确认和取消）.
        /// </summary>
        public const ushort ParaKey_operation_mode = 422;

        /// <summary>
        /// 按键音.
        /// </summary>
        public const ushort ParaKey_key_sound = 423;

        /// <summary>
        /// 时间模式.
        /// </summary>
        public const ushort ParaKey_time_mode = 424;

        /// <summary>
        /// 通知提醒.
        /// </summary>
        public const ushort ParaKey_notice_note = 425;

        /// <summary>
        /// 番茄钟工作时间（单位:分钟）默认( (40).).
        /// </summary>
        public const ushort ParaKey_tomato_work = 426;

        /// <summary>
        /// 番茄种定时结束后休息时间.
        /// </summary>
        public const ushort ParaKey_tomato_break = 427;

        /// <summary>
        /// 番茄页震动式提示开启的情况下，定时结束后警报的延时时间.
        /// </summary>
        public const ushort ParaKey_alarm_delay = 428;

        /// <summary>
        /// 启用警报延时功能.
        /// </summary>
        public const ushort ParaKey_alarm_delay_enable = 429;

        /// <summary>
        /// 番茄种定时循环次数.
        /// </summary>
        public const ushort ParaKey_tomato_count = 430;

        /// <summary>
        /// 警报音频类型.
        /// </summary>
        public const ushort ParaKey_bells_type = 431;

        /// <summary>
        /// 报警音频类型.
        /// </summary>
        public const ushort ParaKey_alarm_bells_type = 432;

        /// <summary>
        /// 设置锁状态.
        /// </summary>
        public const ushort ParaKey_setting_lock = 433;

        /// <summary>
        /// 开盖检测信号来源(标记探头或者小票探头).
        /// </summary>
        public const ushort ParaKey_media_sensor = 434;

        /// <summary>
        /// 关机警报开关.
        /// </summary>
        public const ushort ParaKey_power_off_alarm = 435;

        /// <summary>
        /// 小票/标签规格自动切换开关.
        /// </summary>
        public const ushort ParaKey_auto_form_switch = 436;

        /// <summary>
        /// 自定义编码.
        /// </summary>
        public const ushort ParaKey_customer_encode = 437;

        /// <summary>
        /// 纸张顶部到RFID距离（单位：0.1mm).
        /// </summary>
        public const ushort ParaKey_top_to_rfid = 438;

        /// <summary>
        /// 参考电压值（内部检测）.
        /// </summary>
        public const ushort ParaKey_reference_voltage = 439;

        /// <summary>
        /// 选中配方文件ID.
        /// </summary>
        public const ushort ParaKey_seclected_filename = 440;

        /// <summary>
        /// 按键和主机上传状态指示灯.
        /// </summary>
        public const ushort ParaKey_status_upload_byBT_switch = 441;

        /// <summary>
        /// 标签最小QR码版本控制.
        /// </summary>
        public const ushort ParaKey_min_QRversion_ch = 442;

        /// <summary>
        /// 私密 KEY 管理.
        /// </summary>
        public const ushort ParaKey_private_key = 443;

        /// <summary>
        /// 缺纸判定开关.
        /// </summary>
        public const ushort ParaKey_paper_near_end_enable = 444;

        /// <summary>
        /// 机型类型切换.
        /// </summary>
        public const ushort ParaKey_tph_type_switch = 445;

        /// <summary>
        /// 碳带编号.
        /// </summary>
        public const ushort ParaKey_ribbon_manu_id = 446;

        /// <summary>
        /// 碳带编号.
        /// </summary>
        public const ushort ParaKey_scan_type = 447;

        /// <summary>
        /// 锯刀切割开启时延时.
        /// </summary>
        public const ushort ParaKey_dc_cutter_delay_ms = 448;
        #endregion

        #region 指令集

        #region do指令 开头本机版本号、pc端版本号，设备批次，序列号

        /// <summary>
        /// These two bytes followed by Command_Begin_2 produce the same prefix as the Begin_CMD
        /// string. Every builder below writes these two pieces first and in this order.
        /// </summary>
        private static byte[] Command_Begin_1 = new byte[2]
        {
            0x1b, 0x1c
        };

        /// <summary>
        /// Every frame continues with this five-byte ASCII text after the two control bytes, so
        /// each command carries seven bytes of prefix.
        /// </summary>
        private static byte[] Command_Begin_2 = System.Text.Encoding.UTF8.GetBytes("& V1 ");

        /// <summary>
        /// This CR LF closes the text part of every frame. In the getkey, setkey and parameterised
        /// do frames, binary fields follow after it, so it is not always the last thing in the
        /// frame.
        /// </summary>
        private static byte[] Command_End = new byte[2]
        {
            0x0d, 0x0a
        };
        #endregion

        #region DO指令 Do_stamp
        /// <summary>
        /// This verb follows the prefix with no separator. The quoted action name then supplies its
        /// own leading space.
        /// </summary>
        private static byte[] Command_Do = System.Text.Encoding.UTF8.GetBytes("do"); // -->2
        #endregion
        /// <summary>
        /// The getkey and setkey verbs are six bytes each. They are followed directly by CR LF and
        /// then by binary level, key and length fields, not by quoted text.
        /// </summary>
        private static byte[] Command_GetKey = System.Text.Encoding.UTF8.GetBytes("getkey"); // -->6
        private static byte[] Command_SetKey = System.Text.Encoding.UTF8.GetBytes("setkey"); // -->6

        /// <summary>
        /// The getval and setval verbs are also six bytes each. They are followed by quoted text
        /// arguments and then by CR LF.
        /// </summary>
        private static byte[] Command_GetVal = System.Text.Encoding.UTF8.GetBytes("getval"); // -->6
        private static byte[] Command_SetVal = System.Text.Encoding.UTF8.GetBytes("setval"); // -->6
        #endregion

        #region 指令

        /// <summary>
        /// 下面的指令老机器的指令，目前ECsecond 这个指令.
        /// </summary>
        public static byte[] Getmodelinstruct1 = { 0x1d, 0x49, 0x43 }; // -->3

        /// <summary>
        /// 老机器的指令.
        /// </summary>
        public static byte[] Getmodelinstruct2 = { 0x5A, 0x5A, 0x5A, 0x47, 0x45, 0x54, 0x50, 0x52, 0x54, 0x4E, 0x41, 0x4D, 0x45, 0x0D, 0x0A }; // -->15

        /// <summary>
        /// 老机器的指令.
        /// </summary>
        public static byte[] Getmodelinstruct3 = { 0x1b, 0x1c, 0x26, 0x20, 0x56, 0x31, 0x20, 0x67, 0x65, 0x74, 0x76, 0x61, 0x6c, 0x20, 0x22, 0x70, 0x72, 0x69, 0x6e, 0x74, 0x65, 0x72, 0x5f, 0x6e, 0x61, 0x6d, 0x65, 0x22, 0x0D, 0x0A }; // -->30

        /// <summary>
        /// 老机器的指令.
        /// </summary>
        public static byte[] Getmodelinstruct4 =
        {
            0x1b, 0x1c, 0x26, 0x20, 0x56, 0x31, 0x20, 0x67, 0x65, 0x74, 0x6b, 0x65, 0x79, 0x0d, 0x0a,
            0x00, 0x04, 0x00, 0x20
        };

        /// <summary>
        /// This array has the same length and bytes as Getmodelinstruct3. It is a separate array,
        /// so changing one does not change the other.
        /// </summary>
        public static byte[] ECGetmodelinstruct1 = { 0x1b, 0x1c, 0x26, 0x20, 0x56, 0x31, 0x20, 0x67, 0x65, 0x74, 0x76, 0x61, 0x6c, 0x20, 0x22, 0x70, 0x72, 0x69, 0x6e, 0x74, 0x65, 0x72, 0x5f, 0x6e, 0x61, 0x6d, 0x65, 0x22, 0x0D, 0x0A }; // -->30

        /// <summary>
        /// The list holds references to the public static arrays above, in the order given here. A
        /// caller that writes into any of these arrays changes it for every later user of the list.
        /// </summary>
        public static List<byte[]> getPrintModelCommand = new List<byte[]>
        {
            CommonCommand.Getmodelinstruct4, CommonCommand.ECGetmodelinstruct1, CommonCommand.Getmodelinstruct1, CommonCommand.Getmodelinstruct2, CommonCommand.Getmodelinstruct3
        };

        /// <summary>
        /// 转换字符串格式为字节.
        /// </summary>
        /// <param name="strHex"> 16进制字符串.</param>
        /// <returns>byte array</returns>
        public static byte[] Hex2Byte(string strHex)
        {
            // All spaces are removed first, so input like "1B 1C 26" and "1B1C26" give the same
            // result. Other whitespace, such as tabs or newlines, is not removed.
            strHex = strHex.Replace(" ", string.Empty);

            // Integer division means an odd number of characters leaves the last one unread. For
            // example, "ABC" gives a single byte, 0xAB.
            byte[] bytes = new byte[strHex.Length / 2];

            for (int i = 0; i < bytes.Length; i++)
            {
                // Each pair of characters is parsed as hex, with upper or lower case accepted. Any
                // non-hex character makes byte.Parse throw a FormatException, and a null input
                // already fails at Replace.
                bytes[i] = byte.Parse(strHex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }

            return bytes;
        }

        /// <summary>
        /// 创建do操作指令.
        /// </summary>
        /// <param name="strDoCommand"> xxx .</param>
        /// <returns>Byte Array.</returns>
        public static byte[] GetCommand_Do(string strDoCommand)
        {
            // The action name is placed in double quotes with one leading space. Quote characters
            // inside the name are not escaped, so the name should not contain any.
            byte[] byteDoCommand = System.Text.Encoding.UTF8.GetBytes(string.Format(" \"{0}\"", strDoCommand)); // 考虑字符串有双撇号

            // The frame is prefix (7) + "do" (2) + quoted name + CR LF (2). For example,
            // "reset_printer" becomes 16 quoted bytes, giving a 27-byte frame.
            int intLength = CommonCommand.Command_Begin_1.Length + CommonCommand.Command_Begin_2.Length + CommonCommand.Command_Do.Length + byteDoCommand.Length + CommonCommand.Command_End.Length;

            int inti = 0;
            byte[] result = new byte[intLength];

            // The copy order must match the order of the length sum. Each step advances inti by
            // exactly the number of bytes it copied.
            Array.Copy(CommonCommand.Command_Begin_1, 0, result, inti, CommonCommand.Command_Begin_1.Length);
            inti += CommonCommand.Command_Begin_1.Length;

            Array.Copy(CommonCommand.Command_Begin_2, 0, result, inti, CommonCommand.Command_Begin_2.Length);
            inti += CommonCommand.Command_Begin_2.Length;

            Array.Copy(CommonCommand.Command_Do, 0, result, inti, CommonCommand.Command_Do.Length);
            inti += CommonCommand.Command_Do.Length;

            Array.Copy(byteDoCommand, 0, result, inti, byteDoCommand.Length);
            inti += byteDoCommand.Length;

            Array.Copy(CommonCommand.Command_End, 0, result, inti, CommonCommand.Command_End.Length);
            // After the last copy, inti equals result.Length, so the buffer is completely filled.
            inti += CommonCommand.Command_End.Length;

            return result;
        }

        /// <summary>
        /// 创建do操作指令.
        /// </summary>
        /// <param name="strDoCommand"> xxx .</param>
        /// <param name="byteDoParam"> "str param" .</param>
        /// <returns>Byte Array.</returns>
        public static byte[] GetCommand_Do(string strDoCommand, byte[] byteDoParam)
        {
            // The quoting rules are the same as in the parameterless overload: one leading space,
            // and no escaping of quotes inside the name.
            byte[] byteDoCommand = System.Text.Encoding.UTF8.GetBytes(string.Format(" \"{0}\"", strDoCommand)); // 考虑字符串有双撇号

            // The total length is the same as the plain do frame plus the raw parameter bytes. A
            // null byteDoParam throws here, while an empty one gives the plain do frame.
            int intLength = CommonCommand.Command_Begin_1.Length + CommonCommand.Command_Begin_2.Length + CommonCommand.Command_Do.Length + byteDoCommand.Length + CommonCommand.Command_End.Length + byteDoParam.Length;

            int inti = 0;
            byte[] result = new byte[intLength];

            Array.Copy(CommonCommand.Command_Begin_1, 0, result, inti, CommonCommand.Command_Begin_1.Length);
            inti += CommonCommand.Command_Begin_1.Length;

            Array.Copy(CommonCommand.Command_Begin_2, 0, result, inti, CommonCommand.Command_Begin_2.Length);
            inti += CommonCommand.Command_Begin_2.Length;

            Array.Copy(CommonCommand.Command_Do, 0, result, inti, CommonCommand.Command_Do.Length);
            inti += CommonCommand.Command_Do.Length;

            Array.Copy(byteDoCommand, 0, result, inti, byteDoCommand.Length);
            inti += byteDoCommand.Length;

            // CR LF ends the text part before the parameter. The parameter bytes go after the line
            // end, not inside the quotes.
            Array.Copy(CommonCommand.Command_End, 0, result, inti, CommonCommand.Command_End.Length);
            inti += CommonCommand.Command_End.Length;

            // The parameter is appended as-is, with no length prefix or terminator. The receiver
            // has to know its size from the action itself.
            Array.Copy(byteDoParam, 0, result, inti, byteDoParam.Length);
            inti += byteDoParam.Length;

            return result;
        }

        /// <summary>
        /// GetCommand_GetKey.
        /// </summary>
        /// <param name="byteParaLevel"> byteParaLevel.</param>
        /// <param name="intParaKey"> intParaKey.</param>
        /// <param name="byteParaLength"> byteParaLength.</param>
        /// <returns>Byte Array.</returns>
        public static byte[] GetCommand_GetKey(byte byteParaLevel, ushort intParaKey, byte byteParaLength)
        {
            // BitConverter writes the key in the machine's native byte order, which is
            // little-endian on the usual .NET platforms. For example, key 0x00c9 becomes C9 00.
            byte[] byteParaKey = BitConverter.GetBytes(intParaKey);

            // The length is prefix (7) + "getkey" (6) + CR LF (2) + level (1) + key (2) +
            // requested length (1) = 19 bytes, for any key.
            int intLength = CommonCommand.Command_Begin_1.Length + CommonCommand.Command_Begin_2.Length + CommonCommand.Command_GetKey.Length + CommonCommand.Command_End.Length + 1 + byteParaKey.Length + 1;

            int inti = 0;
            byte[] result = new byte[intLength];

            Array.Copy(CommonCommand.Command_Begin_1, 0, result, inti, CommonCommand.Command_Begin_1.Length);
            inti += CommonCommand.Command_Begin_1.Length;

            Array.Copy(CommonCommand.Command_Begin_2, 0, result, inti, CommonCommand.Command_Begin_2.Length);
            inti += CommonCommand.Command_Begin_2.Length;

            Array.Copy(CommonCommand.Command_GetKey, 0, result, inti, CommonCommand.Command_GetKey.Length);
            inti += CommonCommand.Command_GetKey.Length;

            // Unlike getval, the line ends right after the verb. The level, key and length then
            // follow as raw bytes.
            Array.Copy(CommonCommand.Command_End, 0, result, inti, CommonCommand.Command_End.Length);
            inti += CommonCommand.Command_End.Length;

            // The level byte goes first, before the key.
            result[inti] = byteParaLevel;
            inti++;

            Array.Copy(byteParaKey, 0, result, inti, byteParaKey.Length);
            inti += byteParaKey.Length;

            // The caller states how many value bytes it expects back. This method does not check
            // that number.
            result[inti] = byteParaLength;
            inti++;

            return result;
        }

        /// <summary>
        /// GetCommand_SetKey.
        /// </summary>
        /// <param name="byteParaLevel"> byteParaLevel.</param>
        /// <param name="intParaKey"> intParaKey.</param>
        /// <param name="byteParaValue"> byteParaValue.</param>
        /// <returns>Byte Array.</returns>
        public static byte[] GetCommand_SetKey(byte byteParaLevel, ushort intParaKey, byte[] byteParaValue)
        {
            // The key uses the same native byte order as in GetCommand_GetKey. CheckSetKeyStatus
            // compares the echoed key using this same order.
            byte[] byteParaKey = BitConverter.GetBytes(intParaKey);

            // The length is 19 fixed bytes plus the value length. For example, a 4-byte value
            // gives a 23-byte frame.
            int intLength = CommonCommand.Command_Begin_1.Length + CommonCommand.Command_Begin_2.Length + CommonCommand.Command_SetKey.Length + CommonCommand.Command_End.Length + 1 + byteParaKey.Length + 1 + byteParaValue.Length;

            int inti = 0;
            byte[] result = new byte[intLength];

            Array.Copy(CommonCommand.Command_Begin_1, 0, result, inti, CommonCommand.Command_Begin_1.Length);
            inti += CommonCommand.Command_Begin_1.Length;

            Array.Copy(CommonCommand.Command_Begin_2, 0, result, inti, CommonCommand.Command_Begin_2.Length);
            inti += CommonCommand.Command_Begin_2.Length;

            Array.Copy(CommonCommand.Command_SetKey, 0, result, inti, CommonCommand.Command_SetKey.Length);
            inti += CommonCommand.Command_SetKey.Length;

            Array.Copy(CommonCommand.Command_End, 0, result, inti, CommonCommand.Command_End.Length);
            inti += CommonCommand.Command_End.Length;

            result[inti] = byteParaLevel;
            inti++;

            Array.Copy(byteParaKey, 0, result, inti, byteParaKey.Length);
            inti += byteParaKey.Length;

            // The value length is written as a single byte, so the value is expected to be at most
            // 255 bytes long.
            result[inti] = (byte)byteParaValue.Length;
            inti++;

            // The value bytes are copied unchanged, so any encoding or byte order of the value is
            // up to the caller.
            Array.Copy(byteParaValue, 0, result, inti, byteParaValue.Length);
            inti += byteParaValue.Length;

            return result;
        }

        /// <summary>
        /// CheckSetKeyStatus.
        /// </summary>
        /// <param name="intParaKey"> intParaKey.</param>
        /// <param name="byteResultData"> byteResultData.</param>
        /// <returns>Set Key Status Enum.</returns>
        public static SetKeyStatusEnum CheckSetKeyStatus(ushort intParaKey, byte[] byteResultData)
        {
            // The reply must be exactly three bytes: two key bytes, then one status byte. A null
            // reply or any other length gives LengthError before the key is examined.
            if (byteResultData == null || byteResultData.Length != 3)
            {
                return SetKeyStatusEnum.LengthError;
            }

            // The key is read back with BitConverter, which uses the same byte order as
            // GetCommand_GetKey and GetCommand_SetKey. An echo therefore matches only when the
            // printer returns the key bytes in the order they were sent.
            if (BitConverter.ToUInt16(byteResultData, 0) != intParaKey)
            {
                return SetKeyStatusEnum.KeyError;
            }
            else
            {
                // The status byte is matched against every defined SetKeyStatusEnum value. The
                // first member whose numeric value equals the byte is returned.
                foreach (SetKeyStatusEnum currentStatus in Enum.GetValues(typeof(SetKeyStatusEnum)))
                {
                    if (byteResultData[2] == (int)currentStatus)
                    {
                        return currentStatus;
                    }
                }

                // A status byte that matches no enum member is reported as ValueError, so unknown
                // codes never throw.
                return SetKeyStatusEnum.ValueError;
            }
        }

        /// <summary>
        /// CheckSetKeyStatus.
        /// </summary>
        /// <param name="byteResultData"> byteResultData.</param>
        /// <returns>Set Key Status Enum.</returns>
        public static SetKeyStatusEnum CheckSetKeyStatus(byte[] byteResultData)
        {
            // This overload is for replies that hold only the status byte, with no key echo. Null
            // or any length other than one gives LengthError.
            if (byteResultData == null || byteResultData.Length != 1)
            {
                return SetKeyStatusEnum.LengthError;
            }
            else
            {
                // This uses the same status matching as the three-byte overload, but reads the
                // status from byte 0.
                foreach (SetKeyStatusEnum currentStatus in Enum.GetValues(typeof(SetKeyStatusEnum)))
                {
                    if (byteResultData[0] == (int)currentStatus)
                    {
                        return currentStatus;
                    }
                }

                // A byte with no matching enum member falls back to ValueError.
                return SetKeyStatusEnum.ValueError;
            }
        }

        /// <summary>
        /// GetCommand_GetVal.
        /// </summary>
        /// <param name="strParamKey"> strParamKey.</param>
        /// <returns>Byte Array.</returns>
        public static byte[] GetCommand_GetVal(string strParamKey)
        {
            // The parameter name is quoted with one leading space, and embedded quotes are not
            // escaped. For example, "temp" becomes 7 bytes, making a 22-byte frame.
            byte[] byteParamKey = System.Text.Encoding.UTF8.GetBytes(string.Format(" \"{0}\"", strParamKey));

            // The length is prefix (7) + "getval" (6) + quoted name + CR LF (2). There are no
            // binary fields after the line end.
            int intLength = CommonCommand.Command_Begin_1.Length + CommonCommand.Command_Begin_2.Length + CommonCommand.Command_GetVal.Length + byteParamKey.Length + CommonCommand.Command_End.Length;

            int inti = 0;
            byte[] result = new byte[intLength];

            Array.Copy(CommonCommand.Command_Begin_1, 0, result, inti, CommonCommand.Command_Begin_1.Length);
            inti += CommonCommand.Command_Begin_1.Length;

            Array.Copy(CommonCommand.Command_Begin_2, 0, result, inti, CommonCommand.Command_Begin_2.Length);
            inti += CommonCommand.Command_Begin_2.Length;

            Array.Copy(CommonCommand.Command_GetVal, 0, result, inti, CommonCommand.Command_GetVal.Length);
            inti += CommonCommand.Command_GetVal.Length;

            Array.Copy(byteParamKey, 0, result, inti, byteParamKey.Length);
            inti += byteParamKey.Length;

            Array.Copy(CommonCommand.Command_End, 0, result, inti, CommonCommand.Command_End.Length);
            inti += CommonCommand.Command_End.Length;

            return result;
        }

        /// <summary>
        /// GetCommand_SetVal.
        /// </summary>
        /// <param name="encoding"> encoding.</param>
        /// <param name="strParamKey"> strParamKey.</param>
        /// <param name="strParamValue"> strParamValue.</param>
        /// <returns>Byte Array.</returns>
        public static byte[] GetCommand_SetVal(System.Text.Encoding encoding, string strParamKey, string strParamValue)
        {
            // Both the name and the value are quoted, each preceded by one space. The caller's
            // encoding applies only to this part. The prefix, verb and CR LF are always the fixed
            // bytes above, whatever encoding is chosen.
            byte[] byteParamValue = encoding.GetBytes(string.Format(" \"{0}\" \"{1}\"", strParamKey, strParamValue));

            // The length comes from the already-encoded bytes rather than from the string lengths.
            // This keeps the size correct for multi-byte characters in the value.
            int intLength = CommonCommand.Command_Begin_1.Length + CommonCommand.Command_Begin_2.Length + CommonCommand.Command_SetVal.Length + byteParamValue.Length + CommonCommand.Command_End.Length;

            int inti = 0;
            byte[] result = new byte[intLength];

            Array.Copy(CommonCommand.Command_Begin_1, 0, result, inti, CommonCommand.Command_Begin_1.Length);
            inti += CommonCommand.Command_Begin_1.Length;

            Array.Copy(CommonCommand.Command_Begin_2, 0, result, inti, CommonCommand.Command_Begin_2.Length);
            inti += CommonCommand.Command_Begin_2.Length;

            Array.Copy(CommonCommand.Command_SetVal, 0, result, inti, CommonCommand.Command_SetVal.Length);
            inti += CommonCommand.Command_SetVal.Length;

            Array.Copy(byteParamValue, 0, result, inti, byteParamValue.Length);
            inti += byteParamValue.Length;

            Array.Copy(CommonCommand.Command_End, 0, result, inti, CommonCommand.Command_End.Length);
            inti += CommonCommand.Command_End.Length;

            return result;
        }
        #endregion
    }
}
