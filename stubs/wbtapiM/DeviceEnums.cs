// Stand-in for the Bluetooth stack's managed API (wbtapiM): the device types, service UUIDs,
// headset settings and callback types of the device window. The window's files name one device
// type in four families (WBT_DEVICE_, BTW_DEVICE_TYPE_, BTM_DEV_, BTW_..._DEVICE); the names for
// one kind of device share one value, and no switch over them gets two labels of one value.
using System;

namespace wbtapiM
{
    /// <summary>
    /// The kind of a remote device, as the stack reports it (devices.ini "type" names one of
    /// these). Aliases: a phone is also the smartphone of the type words; a desktop workstation
    /// is a computer; a mono headset is a headset; headphones are the stereo headset and the
    /// plain "audio" icon; a portable audio player is the EDR audio source; a fob is a tag; a
    /// telephone is the headset audio gateway; an unknown device is the generic and don't-care one.
    /// </summary>
    public enum BTW_DEVICE_TYPE
    {
        BTW_DEVICE_TYPE_UNKNOWN = 0,
        BTW_DEVICE_TYPE_DONT_CARE = BTW_DEVICE_TYPE_UNKNOWN,
        WBT_DEVICE_NOT_KNOWN = BTW_DEVICE_TYPE_UNKNOWN,
        BTW_GENERIC_DEVICE = BTW_DEVICE_TYPE_UNKNOWN,

        BTW_DEVICE_TYPE_PHONE = 1,
        BTW_DEVICE_TYPE_SMARTPHONE = BTW_DEVICE_TYPE_PHONE,
        WBT_DEVICE_PHONE = BTW_DEVICE_TYPE_PHONE,
        BTM_DEV_PHONE = BTW_DEVICE_TYPE_PHONE,

        BTW_DEVICE_TYPE_MODEM = 2,
        WBT_DEVICE_MODEM = BTW_DEVICE_TYPE_MODEM,
        BTW_DIAL_UP_NET_WORKING_DEVICE = BTW_DEVICE_TYPE_MODEM,

        BTW_DEVICE_TYPE_COMPUTER = 3,
        BTW_DEVICE_TYPE_DESKTOPWORKSTATION = BTW_DEVICE_TYPE_COMPUTER,
        WBT_DEVICE_COMPUTER = BTW_DEVICE_TYPE_COMPUTER,

        BTW_DEVICE_TYPE_LAPTOP = 4,
        WBT_DEVICE_LAPTOP = BTW_DEVICE_TYPE_LAPTOP,

        BTW_DEVICE_TYPE_SERVER = 5,
        BTW_DEVICE_TYPE_PDA = 6,

        BTW_DEVICE_TYPE_KEYBOARD = 7,
        WBT_DEVICE_KEYBOARD = BTW_DEVICE_TYPE_KEYBOARD,

        WBT_DEVICE_PERIPHERAL = 8,
        WBT_DEVICE_GAME_CONTROLLER = 9,

        BTW_DEVICE_TYPE_HEADSET = 10,
        BTW_DEVICE_TYPE_MONO_HEADSET = BTW_DEVICE_TYPE_HEADSET,
        WBT_DEVICE_HEADSET = BTW_DEVICE_TYPE_HEADSET,
        BTM_DEV_HEADSET = BTW_DEVICE_TYPE_HEADSET,

        BTW_DEVICE_TYPE_HEADPHONE = 11,
        BTW_DEVICE_TYPE_STEREO_HEADSET = BTW_DEVICE_TYPE_HEADPHONE,
        WBT_DEVICE_AUDIO = BTW_DEVICE_TYPE_HEADPHONE,
        BTM_DEV_HEADPHONES = BTW_DEVICE_TYPE_HEADPHONE,

        BTW_DEVICE_TYPE_HANDSFREE = 12,
        BTW_HANDS_FREE_DEVICE = BTW_DEVICE_TYPE_HANDSFREE,
        BTM_DEV_HANDSFREE = BTW_DEVICE_TYPE_HANDSFREE,

        BTW_DEVICE_TYPE_HELMET = 13,

        BTW_DEVICE_TYPE_TELEPHONE = 14,
        BTM_DEV_HEADSETAUDIOGATEWAY = BTW_DEVICE_TYPE_TELEPHONE,

        BTW_DEVICE_TYPE_AUDIO = 15,
        WBT_DEVICE_ENHANCED_DATA_RATE_AUDIO_SOURCE = BTW_DEVICE_TYPE_AUDIO,

        BTW_DEVICE_TYPE_CAMERA = 16,
        WBT_DEVICE_CAMERA = BTW_DEVICE_TYPE_CAMERA,

        WBT_DEVICE_VIDEO = 17,

        BTW_DEVICE_TYPE_TAG = 18,
        BTW_DEVICE_TYPE_FOB = BTW_DEVICE_TYPE_TAG,

        BTW_DEVICE_TYPE_UNCLASSIFIED = 19,
        BTW_DEVICE_TYPE_OTHER = 20,
        BTW_DEVICE_TYPE_BTWConnect = 21
    }

    /// <summary>Service classes by their 16-bit Bluetooth UUIDs.</summary>
    public enum BTW_SRVICE_UUID
    {
        UUID_SERVCLASS_SERIAL_PORT = 0x1101,
        UUID_SERVCLASS_DIALUP_NETWORKING = 0x1103,
        UUID_SERVCLASS_IRMC_SYNC = 0x1104,
        UUID_SERVCLASS_OBEX_FILE_TRANSFER = 0x1106,
        UUID_SERVCLASS_AUDIO_SOURCE = 0x110A,
        UUID_SERVCLASS_AUDIO_SINK = 0x110B,
        UUID_SERVCLASS_PANU = 0x1115,
        UUID_SERVCLASS_HANDSFREE = 0x111E,
        UUID_SERVCLASS_VIDEO_SOURCE = 0x1303
    }

    /// <summary>Which of the computer's contacts and call lists a headset may read.</summary>
    public enum BTW_HEADSET_CONTACT_ACCESS
    {
        BTW_CONTACT_ACCESS_ALL = 0,
        BTW_CONTACT_ACCESS_MISSED = 1,
        BTW_CONTACT_ACCESS_DIALED = 2
    }

    /// <summary>
    /// The audio services the computer offers a device: stereo audio (AV) and hands-free (HF).
    /// 1 and 2 are also the device's "ConnectHeadset" values that the window reads.
    /// </summary>
    [Flags]
    public enum BTM_BR_SUPPORTED_SERVICES
    {
        BTM_AUDIO_AV = 1,
        BTM_AUDIO_HF = 2
    }

    /// <summary>Told when a voice recognition setting change has been applied.</summary>
    public delegate void _onVRResetConfigCallback(object userData);

    /// <summary>Asked, during ConnectToInternet, whether the device's automatic connection may be turned off.</summary>
    public delegate bool _onDialupConfirmCallback(object userData);

    /// <summary>Told of a proximity state change (BTWConfig.BTW_PROXIMITY_CONNECTION_STATE_*) of the device at addr.</summary>
    public delegate void _onProximityChangeCallback(int status, long addr);
}
