/*
 * Polls the serial port list on a timer and compares port names with the previous poll to raise
 * arrival and removal events. The first poll only records the list. Each event goes to subscribers
 * first. Then, when the config and devices are loaded and automatic port control is on, devices
 * whose driver matches a removed port are disposed and remembered. On any other change, the
 * remembered devices are tested again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Galviren.Classes.ProcessingData;

namespace Galviren.Classes
{
    /// <summary>
    /// A serial port that appeared or disappeared.
    /// </summary>
    [ComVisible(false)]
    public class PortChangeEventArgs : EventArgs
    {
        public PortChangeType ChangeType { get; set; }
        public int COMPortNo { get; set; }
        public string PortFriendlyName { get; set; }
    }

    /// <summary>
    /// Watches the serial ports (polling the port list). With automatic port control on in the
    /// config, a device whose port is removed is released, and tested again when the port returns.
    /// </summary>
    [ComVisible(false)]
    public class PortControl
    {
        private const int Interval = 3000;
        private readonly Timer timer;
        private List<GalvirenSerialPort.SerialPortDTO> ports;
        private readonly List<OutputDevice> releasedDevices = new List<OutputDevice>();

        public event EventHandler<PortChangeEventArgs> PortChange;

        public PortControl()
        {
            // The timer is one-shot (period Infinite), and Check re-arms it in its finally block,
            // so two checks never overlap.
            timer = new Timer(x => Check(), null, Interval, Timeout.Infinite);
        }

        private void Check()
        {
            try
            {
                // A null port scan counts as no ports, so every previously seen port is reported
                // as removed.
                var now = GalvirenSerialPort.GetPortNamesFromWIN() ?? new List<GalvirenSerialPort.SerialPortDTO>();
                // On the first run, ports is null, so nothing is reported and only the baseline is
                // stored.
                if (ports != null)
                {
                    // Ports match by name only. A missing PortNo becomes 0, and a missing friendly
                    // name falls back to the port name.
                    foreach (var p in now.Where(x => !ports.Any(y => y.PortName == x.PortName)))
                        OnPortChange(new PortChangeEventArgs { ChangeType = PortChangeType.Arrival, COMPortNo = p.PortNo ?? 0, PortFriendlyName = p.PortFriendlyName ?? p.PortName });
                    foreach (var p in ports.Where(x => !now.Any(y => y.PortName == x.PortName)))
                        OnPortChange(new PortChangeEventArgs { ChangeType = PortChangeType.Remove, COMPortNo = p.PortNo ?? 0, PortFriendlyName = p.PortFriendlyName ?? p.PortName });
                }
                ports = now;
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex);
            }
            finally
            {
                timer.Change(Interval, Timeout.Infinite);
            }
        }

        protected virtual void OnPortChange(PortChangeEventArgs e)
        {
            PortChange?.Invoke(this, e);
            // Subscribers have already been notified even when device handling stops here.
            if (GlobalGalviren.ConfigIsNull || !GlobalGalviren.IsOutputDevicesLoaded) return;
            var config = GlobalGalviren.Config;
            if (!(GlobalGalviren.Embedded ? config.Embedded.AutomaticPortControl : config.AutomaticPortControl)) return;

            GlobalGalviren.ServerManager.LogAction(string.Format("Port {0} (COM{1}): {2}", e.PortFriendlyName, e.COMPortNo, e.ChangeType));
            var devices = GlobalGalviren.OutputDevices;
            if (e.ChangeType == PortChangeType.Remove)
            {
                foreach (var device in devices.Where(x => x.OutputDriver != null && x.OutputDriver.CheckPortIdentity(e)).ToList())
                {
                    device.Dispose();
                    releasedDevices.Add(device);
                }
            }
            else
            {
                // Released devices no longer in OutputDevices are skipped. The whole list is
                // cleared on any non-Remove event, whichever port arrived.
                foreach (var device in releasedDevices.Where(x => devices.Contains(x)).ToList())
                    device.TestDeviceReady();
                releasedDevices.Clear();
            }
        }
    }
}
