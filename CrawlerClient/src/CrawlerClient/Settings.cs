/*
 * A settings dialog for choosing how the crawler is steered and which attached controller to use.
 * Each time it becomes visible, it reloads the config and the attached controllers and selects the
 * saved ones. Choosing a control type puts that type's settings object into the property grid,
 * where it is edited in place. OK writes the chosen type and device guid back into the config,
 * saves it, and replaces the acquired controller in ControllerLib.Controls.
 */
using BriteLio.Plugins;
using ControllerLib;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CrawlerClient
{
    /// <summary>
    /// The settings dialog: the control type, the attached controller, and the keys, axes, buttons
    /// and safe zone of the chosen type. OK saves them and opens the chosen controller.
    /// </summary>
    public class Settings : Form
    {
        private ComboBox controlType = new ComboBox { Name = "controlType", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 12), Width = 220 };
        private ComboBox controller = new ComboBox { Name = "controller", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 44), Width = 220 };
        private PropertyGrid properties = new PropertyGrid { Name = "properties", Location = new Point(12, 80), Size = new Size(328, 240), ToolbarVisible = false };
        private Button ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(265, 330) };
        /// <summary>
        /// Filled in the same order as the controller combo box, so a combo index is also an index
        /// into this array.
        /// </summary>
        private Controller[] controllers = new Controller[0];
        /// <summary>
        /// Captured in the constructor, so the dialog must be built on the window's thread for Open
        /// to post there.
        /// </summary>
        private SynchronizationContext window;

        public Settings()
        {
            Text = "Settings";
            ClientSize = new Size(352, 365);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AcceptButton = ok;
            Controls.Add(new Label { Text = "Control type", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Controller", Location = new Point(12, 47), AutoSize = true });
            Controls.Add(controlType);
            Controls.Add(controller);
            Controls.Add(properties);
            Controls.Add(ok);
            controlType.Items.AddRange(new object[] { CrawlerConfig.Control.Keyboard, CrawlerConfig.Control.Joystick, CrawlerConfig.Control.Wheel });
            controlType.SelectedIndexChanged += (sender, e) => ShowType();
            ok.Click += OnOK;
            window = SynchronizationContext.Current;
        }

        /// <summary>
        /// Shows the dialog on the window's thread, from whichever thread asks.
        /// </summary>
        public void Open()
        {
            // Checking Visible first means a second request while the dialog is open does nothing
            // instead of calling ShowDialog again.
            window.Post(state => { if (!Visible) ShowDialog(); }, null);
        }

        /// <summary>
        /// Reads the config and the attached controllers anew each time the dialog is shown.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible) return;
            var conf = ConfigManager.Get<CrawlerConfig>();
            controllers = Controller.Get();
            controller.Items.Clear();
            foreach (Controller c in controllers)
            {
                controller.Items.Add(c.ProductName);
                var guid = c.DeviceInformation.InstanceGuid;
                // Only the guid saved for the current control type counts as a match, so a saved
                // wheel is not preselected while joystick is the type.
                if ((conf.ControlType == CrawlerConfig.Control.Joystick && guid == conf.Joystick.Guid) ||
                    (conf.ControlType == CrawlerConfig.Control.Wheel && guid == conf.Wheel.Guid))
                    controller.SelectedIndex = controller.Items.Count - 1;
            }
            // If no attached device matches the saved one, the first device is selected; with none
            // attached, the index stays -1.
            if (controller.SelectedIndex < 0 && controller.Items.Count > 0)
                controller.SelectedIndex = 0;
            // ShowType is also called directly, because SelectedIndexChanged does not fire when
            // the type is already selected.
            controlType.SelectedItem = conf.ControlType;
            ShowType();
        }

        private void ShowType()
        {
            var conf = ConfigManager.Get<CrawlerConfig>();
            var type = (CrawlerConfig.Control)controlType.SelectedItem;
            // Any type other than Joystick or Wheel, including Keyboard, shows the keyboard
            // settings.
            properties.SelectedObject = type == CrawlerConfig.Control.Joystick ? conf.Joystick :
                type == CrawlerConfig.Control.Wheel ? (object)conf.Wheel : conf.Keyboard;
            properties.Refresh();
        }

        private void OnOK(object sender, EventArgs e)
        {
            var conf = ConfigManager.Get<CrawlerConfig>();
            conf.ControlType = (CrawlerConfig.Control)controlType.SelectedItem;
            // Relies on the matching order: the combo index picks the same device from the array
            // filled alongside it.
            Controller chosen = controller.SelectedIndex >= 0 ? controllers[controller.SelectedIndex] : null;
            if (chosen != null && conf.ControlType == CrawlerConfig.Control.Joystick)
                conf.Joystick.Guid = chosen.DeviceInformation.InstanceGuid;
            if (chosen != null && conf.ControlType == CrawlerConfig.Control.Wheel)
                conf.Wheel.Guid = chosen.DeviceInformation.InstanceGuid;
            // The config is saved before the devices are swapped, so it is kept even if opening
            // the new device fails.
            ConfigManager.Save(conf);

            // Both old devices are released and cleared first, so at most one of Joystick or Wheel
            // is set afterwards, and Keyboard leaves both null.
            if (ControllerLib.Controls.Joystick != null)
                ControllerLib.Controls.Joystick.Unacquire();
            if (ControllerLib.Controls.Wheel != null)
                ControllerLib.Controls.Wheel.Unacquire();
            ControllerLib.Controls.Joystick = null;
            ControllerLib.Controls.Wheel = null;
            if (chosen != null && conf.ControlType == CrawlerConfig.Control.Joystick)
                ControllerLib.Controls.Joystick = new Joystick(chosen.Device);
            if (chosen != null && conf.ControlType == CrawlerConfig.Control.Wheel)
                ControllerLib.Controls.Wheel = new Wheel(chosen.Device);
        }
    }
}
