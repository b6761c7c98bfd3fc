// Stand-in for Managed DirectX's Microsoft.DirectX.DirectInput, which is Windows only: just the
// members ControllerLib and CrawlerClient call. The attached game controllers and their state are
// read from the text file that DIRECTINPUT_DEVICES names, anew at each call, one controller a line:
//   guid;product name;X;Y;Rz;buttons
// with axes 0..65535 and buttons a string of 0 and 1. No variable or no file: nothing attached.
namespace Microsoft.DirectX.DirectInput
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    public enum DeviceClass
    {
        GameControl
    }

    public enum EnumDevicesFlags
    {
        AttachedOnly
    }

    public enum DeviceDataFormat
    {
        Joystick
    }

    public struct DeviceInstance
    {
        public Guid InstanceGuid { get; set; }

        public string ProductName { get; set; }
    }

    public struct MouseState
    {
    }

    public struct JoystickState
    {
        private byte[] buttons;

        public int X { get; set; }

        public int Y { get; set; }

        public int Rz { get; set; }

        public byte[] GetButtons()
        {
            return buttons;
        }

        internal void SetButtons(byte[] value)
        {
            buttons = value;
        }
    }

    public static class Manager
    {
        public static List<DeviceInstance> GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            var devices = new List<DeviceInstance>();
            foreach (string[] fields in Lines())
                devices.Add(new DeviceInstance { InstanceGuid = new Guid(fields[0].Trim()), ProductName = fields[1].Trim() });
            return devices;
        }

        /// <summary>
        /// The well-formed lines of the devices file, split into their six fields.
        /// </summary>
        internal static IEnumerable<string[]> Lines()
        {
            string file = Environment.GetEnvironmentVariable("DIRECTINPUT_DEVICES");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                yield break;
            var lines = new List<string>();
            // The file is edited while controllers are read, so it is opened sharing every access.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    lines.Add(line);
            foreach (string line in lines)
            {
                string[] fields = line.Split(';');
                Guid guid;
                if (fields.Length == 6 && Guid.TryParse(fields[0].Trim(), out guid))
                    yield return fields;
            }
        }
    }

    public class Device
    {
        private readonly Guid guid;
        private bool formatSet;

        public Device(Guid guid)
        {
            this.guid = guid;
        }

        public void SetDataFormat(DeviceDataFormat format)
        {
            formatSet = true;
        }

        /// <summary>
        /// As with DirectInput, a device is acquired only once its data format has been set.
        /// </summary>
        public void Acquire()
        {
            if (!formatSet)
                throw new InvalidOperationException("The data format of " + guid + " has not been set.");
            Read();
        }

        public void Unacquire()
        {
        }

        public DeviceInstance DeviceInformation
        {
            get { return new DeviceInstance { InstanceGuid = guid, ProductName = Read()[1].Trim() }; }
        }

        public JoystickState CurrentJoystickState
        {
            get
            {
                string[] fields = Read();
                var state = new JoystickState
                {
                    X = int.Parse(fields[2], CultureInfo.InvariantCulture),
                    Y = int.Parse(fields[3], CultureInfo.InvariantCulture),
                    Rz = int.Parse(fields[4], CultureInfo.InvariantCulture)
                };
                string buttons = fields[5].Trim();
                byte[] pressed = new byte[buttons.Length];
                for (int i = 0; i < buttons.Length; i++)
                    pressed[i] = (byte)(buttons[i] == '1' ? 128 : 0);
                state.SetButtons(pressed);
                return state;
            }
        }

        public MouseState CurrentMouseState
        {
            get
            {
                Read();
                return new MouseState();
            }
        }

        /// <summary>
        /// This device's line; a device that is no longer attached throws, as an unplugged one does.
        /// </summary>
        private string[] Read()
        {
            foreach (string[] fields in Manager.Lines())
                if (new Guid(fields[0].Trim()) == guid)
                    return fields;
            throw new InvalidOperationException("The device " + guid + " is not attached.");
        }
    }
}
