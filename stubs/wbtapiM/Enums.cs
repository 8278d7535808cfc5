// Stand-in for the Bluetooth stack's managed API (wbtapiM): the return codes, states and callback
// types that its callers use. Names that different callers use for one thing share one value.
namespace wbtapiM
{
    public enum BTW_CONFIG_RETCODE
    {
        BTW_CONFIG_SUCCESS = 0,
        CONFIG_SUCCESS = BTW_CONFIG_SUCCESS,
        BTW_CONFIG_FAILED,
        BTW_CONFIG_DEVICE_NOT_FOUND,
        BTW_CONFIG_SERVICE_NOT_SUPPORTED,
        SMS_AUTHENTICATION_PENDING,
        BTW_CONFIG_VDP_STACK_NOAVCTPCONNECTION,
        BTW_CONFIG_DUN_STACK_NOINTCONNECTION,
        BTW_CONFIG_DUN_STACK_NOCALLMANAGER
    }

    public enum BTW_ITEM_STATE
    {
        BTW_ITEM_STATE_UNCONNECTED = 0,
        STATE_NOSESSION = BTW_ITEM_STATE_UNCONNECTED,
        BTW_STATE_DISCONNECTED = BTW_ITEM_STATE_UNCONNECTED,
        BTW_ITEM_STATE_CONNECTED = 1,
        BTW_STATE_CONNECTED = BTW_ITEM_STATE_CONNECTED,
        BTW_ITEM_STATE_Connected = BTW_ITEM_STATE_CONNECTED,
        ITEM_STATE_ENALBED = BTW_ITEM_STATE_CONNECTED,
        BTW_ITEM_STATE_PENDING = 2,
        BTW_ITEM_STATE_IN_PROGRESS = BTW_ITEM_STATE_PENDING,
        BTW_STATE_CONNECTING = BTW_ITEM_STATE_PENDING,
        BTW_ITEM_STATE_Connecting = BTW_ITEM_STATE_PENDING,
        ITEM_STATE_ENABLING = BTW_ITEM_STATE_PENDING,
        BTW_STATE_DISCONNECTING = 3,
        ITEM_STATE_DISABLING = BTW_STATE_DISCONNECTING
    }

    /// <summary>The read state that a phone gives each message in a MAP listing.</summary>
    public enum iSmsStatusType
    {
        SMS_STATUS_UNREAD = 0,
        SMS_STATUS_READ = 1
    }

    public delegate void _onServiceStatusChangeCallback(long bda, object userData, int lStatus);
    public delegate void _onDeviceStatusChangeCallback(object userData);
    public delegate void _onMAPStateChangeCallback(long bda, uint cod, string strBdName, int Handle, int Status, object userData);
    public delegate void _onMAPMsgNotifyCallback(int lHandle, int lStatus, int lValue1, int lValue2, string lpMsg, object userData);
    public delegate void _onMAPReadMsgCompleteCallback(int lHandle, int lIndex, string lpSender, string lpMsg, string TimeStamp, string name, int iStatus, object userData);
}
