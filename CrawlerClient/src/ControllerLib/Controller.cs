using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.DirectX.DirectInput;
using System.Reflection;
using BriteLio.Extensions;
using BriteLio.Plugins;

namespace ControllerLib
{
    public class Controller
    {
        #region delegates
        public delegate void ButtonPressedHandler(ControllerButtonPressedEventArgs e);
        public delegate void AxisChangedHandler(ControllerAxisChangedEventArgs e);
        #endregion

        #region events
        /// <summary>
        /// Raised when a new controller button is pressed
        /// </summary>
        public static event ButtonPressedHandler OnButtonPressed;

        /// <summary>
        /// Raised when the value of a controller axis has changed
        /// </summary>
        public static event AxisChangedHandler OnAxisChanged;
        #endregion

        #region constructor
        public Controller(Device device)
        {
            // At this point device is still null, so this call returns at once and does nothing.
            Unacquire();
            this.device = device;
            // The listeners are static and shared by every Controller, so only the first
            // construction starts them. A Thread cannot be started a second time.
            if (!buttonListener.IsAlive) buttonListener.Start();
            if (!axisListener.IsAlive) axisListener.Start();
        }
        #endregion

        #region methods
        /// <summary>
        /// Sets the controller to current for acquisition
        /// </summary>
        public void Acquire()
        {
            if (device == null) return;
            device.SetDataFormat(DeviceDataFormat.Joystick);
            device.Acquire();
            // Only one device is current at a time, shared by all instances. Acquiring another
            // controller redirects both listeners to it.
            currentDevice = device;
            IsSet = true;
            Logger.Info("Acquired " + ProductName);
        }

        /// <summary>
        /// Removes the controller from current acquisition
        /// </summary>
        public void Unacquire()
        {
            if (device == null) return;
            device.Unacquire();
            // This clears the shared current device even if a different controller was the one
            // acquired.
            currentDevice = null;
            IsSet = false;
            Logger.Info("Unacquired " + ProductName);
        }

        /// <summary>
        /// Returns an array of currently available <see cref="Controller"/>
        /// </summary>
        public static Controller[] Get()
        {
            var devices = new List<Device>();
            // Only devices that are attached at the moment of the call are listed. Each call
            // creates new Device objects.
            foreach(DeviceInstance device in Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly))
                devices.Add(new Device(device.InstanceGuid));
            var result = new Controller[devices.Count];
            for (int i = 0; i < devices.Count; i++)
                result[i] = new Controller(devices[i]);
            return result;
        }
        #endregion

        #region properties
        /// <summary>
        /// Returns the specific <see cref="Device"/>
        /// </summary>
        public Device Device
        { get { return device; } }
        /// <summary>
        /// Returns the device information
        /// </summary>
        public DeviceInstance DeviceInformation
        { get { return device.DeviceInformation; } }
        /// <summary>
        /// Returns the controller's current joystick state
        /// </summary>
        public JoystickState JoystickState
        { get { return device.CurrentJoystickState; } }
        /// <summary>
        /// Returns the controller's current mouse state
        /// </summary>
        public MouseState MouseState
        { get { return device.CurrentMouseState; } }
        /// <summary>
        /// Returns the product name of the controller
        /// </summary>
        public string ProductName
        {  get { return device.DeviceInformation.ProductName; } }
        public bool IsSet { get; private set; }
        /// <summary>
        /// Shared across all instances and read by both listener threads.
        /// </summary>
        private static Device currentDevice;
        private Device device;

        #endregion

        #region event raisers
        private static void ButtonPressed(int button)
        {
            // Handlers run on the listener thread, not the caller's thread.
            if (OnButtonPressed == null) return;
            var e = new ControllerButtonPressedEventArgs(button);
            OnButtonPressed.Invoke(e);
        }
        #endregion

        #region threads
        private static Thread buttonListener = new Thread(ButtonListener) { IsBackground = true };
        private static void ButtonListener()
        {
            // Both listeners stop once the thread that first touched this class has ended. That
            // ties their lifetime to that thread rather than to any Controller. Being background
            // threads, they end with the program at the latest.
            while (mainThread.IsAlive)
            {
                // While no device is acquired, or the device can't be read, the loop only sleeps.
                if (currentDevice == null) { Thread.Sleep(1); continue; }
                try
                {
                    var joyBtns = currentDevice.CurrentJoystickState.GetButtons();
                    var btnsIndex = new List<int>();
                    if (joyBtns != null)
                        for (int i = 0; i < joyBtns.Length; i++)
                            if (Convert.ToBoolean(joyBtns[i]))
                                btnsIndex.Add(i);
                    // Only buttons that were not down on the previous pass raise an event. A held
                    // button fires once and can fire again only after it has been released and
                    // pressed again.
                    foreach (int btn in btnsIndex) if (!eventBtns.Contains(btn)) ButtonPressed(btn);
                    // Replacing the list, rather than clearing and refilling it, keeps the
                    // previous pass's set intact while the new set is being compared against it.
                    eventBtns = btnsIndex;
                    Thread.Sleep(1);
                }
                catch { Thread.Sleep(1); }
            }
        }
        #endregion

        #region event raisers
        private static void AxisChanged(Axis axis)
        {
            if (OnAxisChanged == null) return;
            var e = new ControllerAxisChangedEventArgs(axis);
            OnAxisChanged.Invoke(e);
        }
        #endregion

        #region threads
        private static Thread axisListener = new Thread(AxisListener) { IsBackground = true };
        private static void AxisListener()
        {
            while (mainThread.IsAlive)
            {
                if (currentDevice == null) { Thread.Sleep(100); continue; }
                try
                {
                    var properties = currentDevice.CurrentJoystickState.GetType().GetProperties();
                    foreach (PropertyInfo property in properties)
                    {
                        if (property.CanRead)
                        {
                            // Every readable property is cast to int. Any property that is not an
                            // int throws here, and the catch below drops the rest of that pass.
                            var value = (int)property.GetValue(currentDevice.CurrentJoystickState);
                            // The first reading of a property is stored as its baseline, so no
                            // event fires for it.
                            if (!eventAxis.ContainsKey(property.Name)) eventAxis.Add(property.Name, value);
                            // An event fires only when the reading moves more than 2000 away from
                            // the last stored reading. Because the reading is stored on every
                            // pass, a slow drift of, say, 500 per 100 ms pass never fires an
                            // event.
                            if (value > eventAxis[property.Name] + 2000 || value < eventAxis[property.Name] - 2000)
                                AxisChanged(new Axis(property.Name, value));
                            eventAxis[property.Name] = value;
                        }
                    }
                    // Axes are sampled about ten times a second, while buttons are sampled about
                    // every millisecond.
                    Thread.Sleep(100);
                }
                catch { Thread.Sleep(100); }
            }
        }
        #endregion

        #region singletons
        /// <summary>
        /// This captures whichever thread first triggers the static initialisation of Controller.
        /// </summary>
        private static Thread mainThread = Thread.CurrentThread;
        private static List<int> eventBtns = new List<int>();
        private static Dictionary<string, int> eventAxis = new Dictionary<string, int>();
        #endregion
    }

    public class ControllerButtonPressedEventArgs
    {
        /// <summary>
        /// Constructor for ControllerButtonPressedEventArgs
        /// </summary>
        /// <param name="button">index of the pressed button</param>
        public ControllerButtonPressedEventArgs(int button)
        {
            Button = button;
        }

        /// <summary>
        /// The index of the pressed button
        /// </summary>
        public int Button { get; private set; }
    }

    public class ControllerAxisChangedEventArgs
    {
        public ControllerAxisChangedEventArgs(Axis axis)
        {
            Axis = axis;
        }

        public Axis Axis { get; private set; }
    }

    public class Axis
    {
        public Axis(string name, int value)
        {
            Name = name; Value = value;
        }

        public string Name { get; set; }
        public int Value { get; set; }
    }

    public class DeviceInformation
    {
        private DeviceInstance devInfo;
    }

}
