// Stand-in for the Bluetooth stack's managed API (wbtapiM): BTWConfig's connections to the
// remote device's services. A connect call moves the service from unconnected to enabling, a
// disconnect from connected to disabling; a worker thread then settles it (connected, or
// unconnected again when the device is out of range) and reports through the service-status
// callback registered with SetCallbacks: status 0 on success. A service the device does not
// offer gives a failure code and no report.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace wbtapiM
{
    public partial class BTWConfig
    {
        /// <summary>How long the remote device takes to set up or release a link.</summary>
        private const int LinkSetupMs = 1000;

        // Service statuses: a timeout (the device did not answer) and "device is not connected".
        private const int STATUS_TIMEOUT = 1460;
        private const int STATUS_DEVICE_NOT_CONNECTED = unchecked((int)2164261281);

        /// <summary>The services whose links the window follows.</summary>
        private enum Svc { StereoHeadset, Headset, AG, Dialup, AudioSource, VDPSource, LAP, ActiveSync, Hid, FindMe, Sync }

        /// <summary>The services that GetConnectionStats knows by their 16-bit UUID: the window asks only for IrMC sync.</summary>
        private static readonly Dictionary<ushort, Svc> s_svcByUuid = new Dictionary<ushort, Svc>
        {
            { (ushort)BTW_SRVICE_UUID.UUID_SERVCLASS_IRMC_SYNC, Svc.Sync }
        };

        private readonly Dictionary<Svc, BTW_ITEM_STATE> m_states = new Dictionary<Svc, BTW_ITEM_STATE>();
        private string m_call = null;

        private BTW_ITEM_STATE State(Svc svc)
        {
            BTW_ITEM_STATE state;
            lock (m_states)
            {
                return m_states.TryGetValue(svc, out state) ? state : BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED;
            }
        }

        /// <summary>
        /// Starts connecting or disconnecting a service the device offers (else returns
        /// notOffered). Only an unconnected service connects and only a connected one
        /// disconnects. With endState false the link is released again once set up (an alert).
        /// </summary>
        private BTW_CONFIG_RETCODE ChangeService(Svc svc, bool connect, bool offered, BTW_CONFIG_RETCODE notOffered, bool endState = true)
        {
            if (!offered)
            {
                ODS(true, "BTWConfig: " + getDeviceName() + " offers no " + svc + " service");
                return notOffered;
            }
            lock (m_states)
            {
                if (!m_fInitialized || !s_radioOn ||
                    State(svc) != (connect ? BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED : BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED))
                {
                    return BTW_CONFIG_RETCODE.BTW_CONFIG_FAILED;
                }
                m_states[svc] = connect ? BTW_ITEM_STATE.ITEM_STATE_ENABLING : BTW_ITEM_STATE.ITEM_STATE_DISABLING;
            }
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(LinkSetupMs);
                bool reached = !connect || InRange(m_bda);
                lock (m_states)
                {
                    m_states[svc] = (connect && reached && endState) ? BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED : BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED;
                }
                ODS(!reached, "BTWConfig: " + svc + (!reached ? " could not reach " + getDeviceName() : !connect ? " disconnected" : endState ? " connected" : " done"));
                PostServiceStatus(reached ? 0 : STATUS_TIMEOUT);
            });
            return BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
        }

        // ---- States ----

        public BTW_ITEM_STATE getStereoHeadsetServiceState() { return State(Svc.StereoHeadset); }
        public BTW_ITEM_STATE getHeadsetServiceState() { return State(Svc.Headset); }
        public BTW_ITEM_STATE getAGServiceState() { return State(Svc.AG); }
        public BTW_ITEM_STATE getDialupConnectionState() { return State(Svc.Dialup); }
        public BTW_ITEM_STATE getAudioSourceState() { return State(Svc.AudioSource); }
        public BTW_ITEM_STATE getVDPSourceState() { return State(Svc.VDPSource); }
        public BTW_ITEM_STATE getLAPServiceState() { return State(Svc.LAP); }
        public BTW_ITEM_STATE getActiveSyncState() { return State(Svc.ActiveSync); }
        public BTW_ITEM_STATE getMapServiceState() { return m_MapState; }

        /// <summary>The HID link's state; the flag would make the stack ask the device again, which the stand-in needs not.</summary>
        public bool IsHidServiceConnected(bool query)
        {
            return State(Svc.Hid) == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED;
        }

        /// <summary>The state of the service with this 16-bit UUID (the Guid's first field); unconnected when unknown.</summary>
        public BTW_ITEM_STATE GetConnectionStats(Guid serviceUuid, ushort shortUuid)
        {
            Svc svc;
            return s_svcByUuid.TryGetValue(shortUuid, out svc) ? State(svc) : BTW_ITEM_STATE.BTW_ITEM_STATE_UNCONNECTED;
        }

        public bool IsStereoConnected()
        {
            return State(Svc.StereoHeadset) == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED;
        }

        /// <summary>Whether the computer's audio is taken by the device's stereo or hands-free link.</summary>
        public bool IsAVorHFConnected()
        {
            return IsStereoConnected() || State(Svc.Headset) == BTW_ITEM_STATE.BTW_ITEM_STATE_CONNECTED;
        }

        // ---- Audio ----

        public BTW_CONFIG_RETCODE ConnectStereoHeadset()
        {
            return ChangeService(Svc.StereoHeadset, true, isAudioSinkInstalled() && AudioServiceOffered(BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_AV), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE DisconnectStereoHeadset()
        {
            return ChangeService(Svc.StereoHeadset, false, isAudioSinkInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE ConnectHeadset()
        {
            return ChangeService(Svc.Headset, true, (isHandsFreeInstalled() || isHeadsetInstalled()) && AudioServiceOffered(BTM_BR_SUPPORTED_SERVICES.BTM_AUDIO_HF), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE DisconnectHeadset()
        {
            return ChangeService(Svc.Headset, false, isHandsFreeInstalled() || isHeadsetInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        /// <summary>
        /// The computer as the device's speakerphone: a link to its audio gateway that brings the
        /// call audio (SCO) to the computer, so GetNeedSCO is nonzero while it is in use.
        /// </summary>
        public BTW_CONFIG_RETCODE StartComputerSpeakerPhone()
        {
            BTW_CONFIG_RETCODE retCode = ChangeService(Svc.AG, true, isHeadsetAudioGatewayInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
            if (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                m_needSCO = 1;
            }
            return retCode;
        }

        public BTW_CONFIG_RETCODE StopComputerSpeakerPhone()
        {
            BTW_CONFIG_RETCODE retCode = ChangeService(Svc.AG, false, isHeadsetAudioGatewayInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
            if (retCode == BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS)
            {
                m_needSCO = 0;
            }
            return retCode;
        }

        /// <summary>The computer as the speaker system of the device's audio source.</summary>
        public BTW_CONFIG_RETCODE ConnectAudioSource()
        {
            return ChangeService(Svc.AudioSource, true, isAudioSourceInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE DisconnectAudioSource()
        {
            return ChangeService(Svc.AudioSource, false, isAudioSourceInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        // ---- Video, network, ActiveSync, HID ----

        /// <summary>Video capture from the device; without its video service there is no control (AVCTP) link.</summary>
        public BTW_CONFIG_RETCODE ConnectVDPSource()
        {
            return ChangeService(Svc.VDPSource, true, isVDPSourceInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_VDP_STACK_NOAVCTPCONNECTION);
        }

        public BTW_CONFIG_RETCODE DisconnectVDPSource()
        {
            return ChangeService(Svc.VDPSource, false, isVDPSourceInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_VDP_STACK_NOAVCTPCONNECTION);
        }

        /// <summary>The personal area network link (PANU or network access point).</summary>
        public BTW_CONFIG_RETCODE ConnectLAP()
        {
            return ChangeService(Svc.LAP, true, isPANInstalled() || isNAPInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE DisconnectLAP()
        {
            return ChangeService(Svc.LAP, false, isPANInstalled() || isNAPInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE ConnectActiveSync()
        {
            return ChangeService(Svc.ActiveSync, true, IsBUSActiveSyncSupported(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE DisconnectActiveSync()
        {
            return ChangeService(Svc.ActiveSync, false, IsBUSActiveSyncSupported(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE ConnectHidDevice()
        {
            return ChangeService(Svc.Hid, true, IsHidDeviceAllowed(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        public BTW_CONFIG_RETCODE DisconnectHidDevice()
        {
            return ChangeService(Svc.Hid, false, IsHidDeviceAllowed(), BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED);
        }

        /// <summary>Find Me: a short link on which the device sounds its alert, released once sent.</summary>
        public BTW_CONFIG_RETCODE FindMeAlert()
        {
            return ChangeService(Svc.FindMe, true, IsFindMeSupported() != 0, BTW_CONFIG_RETCODE.BTW_CONFIG_SERVICE_NOT_SUPPORTED, false);
        }

        /// <summary>Asks the proximity monitor to bring this device's proximity link back.</summary>
        public BTW_CONFIG_RETCODE ProximityReconnect()
        {
            return BTWProximity.Reconnect(m_bda) ? BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS : BTW_CONFIG_RETCODE.BTW_CONFIG_FAILED;
        }

        // ---- Dial-up ----

        /// <summary>
        /// Connects to the Internet through the device. While the device connects automatically,
        /// confirm is asked (on the calling thread) whether that may be turned off; a no leaves
        /// everything as it was.
        /// </summary>
        public BTW_CONFIG_RETCODE ConnectToInternet(_onDialupConfirmCallback confirm, object userData)
        {
            if (!isDialupInstalled())
            {
                return BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOINTCONNECTION;
            }
            if (!IsEnableManualConfiguration() && confirm != null)
            {
                if (!confirm(userData))
                {
                    return BTW_CONFIG_RETCODE.BTW_CONFIG_FAILED;
                }
                EnableManualConfiguration(true);
            }
            return ChangeService(Svc.Dialup, true, true, BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOINTCONNECTION);
        }

        public BTW_CONFIG_RETCODE DisconnectFromInternet()
        {
            return ChangeService(Svc.Dialup, false, isDialupInstalled(), BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOINTCONNECTION);
        }

        /// <summary>
        /// Dials a number (dial 1) or hangs up (dial 0) through the device, at once and with no
        /// status report. The call is placed by the device's audio gateway, the call manager, which
        /// the device must offer; the stack sets up the link for it, as the window dials (and its
        /// test mode runs a call) with no link set up first.
        /// </summary>
        public BTW_CONFIG_RETCODE DialNumber(string number, int dial)
        {
            if (!isDialupInstalled())
            {
                return BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOINTCONNECTION;
            }
            if (!isHeadsetAudioGatewayInstalled())
            {
                return BTW_CONFIG_RETCODE.BTW_CONFIG_DUN_STACK_NOCALLMANAGER;
            }
            if (!m_fInitialized || !InRange(m_bda))
            {
                return BTW_CONFIG_RETCODE.BTW_CONFIG_FAILED;
            }
            if (dial == 1)
            {
                if (string.IsNullOrEmpty(number) || m_call != null)
                {
                    return BTW_CONFIG_RETCODE.BTW_CONFIG_FAILED;
                }
                m_call = number;
                ODS(false, "BTWConfig.DialNumber: calling " + number + " through " + getDeviceName());
            }
            else
            {
                ODS(false, "BTWConfig.DialNumber: hung up " + (m_call ?? "(no call)"));
                m_call = null;
            }
            return BTW_CONFIG_RETCODE.BTW_CONFIG_SUCCESS;
        }

        /// <summary>Opens Windows' phone and modem settings, where the device's modem is configured.</summary>
        public void ConfigureModem()
        {
            Process.Start("control.exe", "telephon.cpl");
        }
    }
}
