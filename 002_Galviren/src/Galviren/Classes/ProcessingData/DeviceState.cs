using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Galviren.Properties;
using Tools.Xml.Serialization;

namespace Galviren.Classes.ProcessingData
{
    /// <summary>
    /// Device state as older POS servers send it (ServerState.DeviceState). ChangeStateHandler is
    /// the type of DeviceState4.ChangeState; handlers may take the state as a DeviceState.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class DeviceState
    {
        public delegate void ChangeStateHandler(OutputDevice sender, DeviceState4 state);

        public bool DeviceConnected { get; set; }
        public bool DeviceReadyToSale { get; set; }
        public string EventText { get; set; }
        public TraceEventType EventType { get; set; }
    }

    /// <summary>
    /// State of one device (or server) with its type and codes. Every SetState raises
    /// ChangeState with the owning OutputDevice. Travels as XML (ToXml / ToDeviceState4).
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class DeviceState4 : DeviceState
    {
        [NonSerialized]
        private OutputDevice owner;

        [field: NonSerialized]
        public event ChangeStateHandler ChangeState;

        public DeviceState4()
        {
            EventType = TraceEventType.Information;
        }

        public DeviceState4(DeviceType deviceType, List<string> deviceCodes, bool deviceConnected, bool deviceReadyToSale, string eventText, TraceEventType eventType)
            : this(deviceType, deviceCodes, deviceConnected, deviceReadyToSale, eventText, eventType, null)
        {
        }

        public DeviceState4(DeviceType deviceType, List<string> deviceCodes, bool deviceConnected, bool deviceReadyToSale, string eventText, TraceEventType eventType, OutputDevice owner)
        {
            DeviceType = deviceType;
            DeviceCodes = deviceCodes;
            DeviceConnected = deviceConnected;
            DeviceReadyToSale = deviceReadyToSale;
            EventText = eventText;
            EventType = eventType;
            this.owner = owner;
        }

        public DeviceType DeviceType { get; set; }
        public List<string> DeviceCodes { get; set; }

        /// <summary>
        /// New text and severity; connection and readiness stay.
        /// </summary>
        public void SetState(string eventText, TraceEventType eventType)
        {
            SetState(eventText, eventType, DeviceConnected, DeviceReadyToSale);
        }

        /// <summary>
        /// A connected device counts as ready to sale only below Warning severity.
        /// </summary>
        public void SetState(string eventText, TraceEventType eventType, bool deviceConnected)
        {
            SetState(eventText, eventType, deviceConnected, deviceConnected && eventType > TraceEventType.Warning);
        }

        public void SetState(string eventText, TraceEventType eventType, bool deviceConnected, bool deviceReadyToSale)
        {
            EventText = eventText;
            EventType = eventType;
            DeviceConnected = deviceConnected;
            DeviceReadyToSale = deviceReadyToSale;
            OnChangeState();
        }

        public void SetStateOk()
        {
            SetState(Resources.DeviceStateTestOk, TraceEventType.Information, true, true);
        }

        public virtual void OnChangeState()
        {
            ChangeState?.Invoke(owner, this);
        }

        /// <summary>
        /// A plain DeviceState4 with the same values, without owner and subscribers.
        /// </summary>
        public DeviceState4 Copy()
        {
            return new DeviceState4(DeviceType, DeviceCodes == null ? null : new List<string>(DeviceCodes), DeviceConnected, DeviceReadyToSale, EventText, EventType);
        }

        public string ToXml()
        {
            return Serialization.SerializeToStr(Copy(), typeof(DeviceState4));
        }

        public static string ToXml(List<DeviceState4> states)
        {
            return states == null ? null : Serialization.SerializeToStr(states.Select(x => x.Copy()).ToList(), typeof(List<DeviceState4>));
        }

        public static DeviceState4 ToDeviceState4(string xml)
        {
            return string.IsNullOrEmpty(xml) ? null : (DeviceState4)Serialization.DeserializeFromString(xml, typeof(DeviceState4));
        }

        public static List<DeviceState4> ToDeviceStates4(string xml)
        {
            return string.IsNullOrEmpty(xml) ? new List<DeviceState4>() : (List<DeviceState4>)Serialization.DeserializeFromString(xml, typeof(List<DeviceState4>));
        }
    }
}
