/*
 * Drives the setup and settings forms from code on the UI thread: it finds controls by name,
 * presses buttons with PerformClick, and answers modal dialogs with Windows Forms timers whose
 * ticks run inside those dialogs' own message loops. connect types a port, arms a timer for the
 * expected window and presses Connect, which returns only once the modal windows have closed. A
 * failure caught in a tick is stored and rethrown there. A second connect in the same test reads
 * back what the first one saved on the sensor.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Wireless_FT_Setup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs under stubs/with-sensor: /dev/ttyS0 and $SENSOR_DIR/COM3 are the stand-in sensor.
    /// Dialogs are answered from a timer, as a person would answer them.
    /// </summary>
    public class WirelessFTSetupTests
    {
        /// <summary>
        /// This is static because timer ticks inside other forms' loops write to it. It keeps only
        /// the first failure, and connect resets it.
        /// </summary>
        private static Exception s_failure;

        public WirelessFTSetupTests()
        {
            // The setup form probes every /dev/ttyS*: outside the wrapper that is the real console.
            Assert.True(Environment.GetEnvironmentVariable("SENSOR_DIR") != null, "run under stubs/with-sensor");
        }

        /// <summary>
        /// Find searches nested controls too. A missing name throws IndexOutOfRangeException at the
        /// [0].
        /// </summary>
        private static T control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Hands the next visible form titled title to act. A failure, or no such form within
        /// 10 s, is kept for the test and closes every form, so that no modal loop hangs.
        /// </summary>
        private static Timer when(string title, Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread through whatever message loop is
            // running, a modal dialog's included. 200 ticks of 50 ms make the 10 s limit.
            Timer timer = new Timer();
            timer.Interval = 50;
            int ticks = 0;
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
                if (form == null && ++ticks < 200)
                {
                    return;
                }
                // The timer stops before act runs, so a dialog that act opens cannot let this tick
                // fire again inside it.
                timer.Stop();
                try
                {
                    Assert.True(form != null, "no window titled \"" + title + "\"");
                    act(form);
                }
                catch (Exception e)
                {
                    s_failure = s_failure ?? e;
                    // The forms are copied with ToArray because each Close changes OpenForms
                    // during the loop.
                    foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        open.Close();
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Connect on the setup form with port typed in; act answers the window titled title.
        /// </summary>
        private static void connect(string port, string title, Action<Form> act)
        {
            s_failure = null;
            Environment.CurrentDirectory = Environment.GetEnvironmentVariable("SENSOR_DIR");
            WirelessFTSetupForm setup = new WirelessFTSetupForm();
            setup.Show();
            control<ComboBox>(setup, "m_txtCOM").Text = port;
            Timer timer = when(title, act);
            control<Button>(setup, "m_btnConnect").PerformClick();
            // A timer that is still running means no tick reached Stop, so Connect returned
            // without the expected window being handled.
            Assert.False(timer.Enabled, "no window titled \"" + title + "\"");
            timer.Dispose();
            if (s_failure != null)
            {
                throw s_failure;
            }
            // Every case, a failed connect included, expects the setup form to be disposed by the
            // time Connect returns.
            Assert.True(setup.IsDisposed);
        }

        private static string messageText(Form box)
        {
            // Mono's MessageBox is a form that keeps its text in this field.
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        [Fact]
        public void Refresh_lists_the_sensor_port()
        {
            WirelessFTSetupForm setup = new WirelessFTSetupForm();
            setup.Show();
            ComboBox ports = control<ComboBox>(setup, "m_txtCOM");
            // The list is emptied first so the assertion sees only what Refresh adds.
            ports.Items.Clear();

            control<Button>(setup, "m_btnRefresh").PerformClick();

            Assert.Equal(new[] { "/dev/ttyS0" }, ports.Items.Cast<string>());
            Assert.Equal("Refresh", control<Button>(setup, "m_btnRefresh").Text);
            setup.Close();
        }

        [Fact]
        public void Search_lists_networks_and_Save_sets_the_sensor_SSID()
        {
            string[] networks = Environment.GetEnvironmentVariable("SENSOR_NETWORKS").Split(',');
            string[] found = null;
            connect("3", "Sensor Settings", dialog =>
            {
                ComboBox network = control<ComboBox>(dialog, "m_cmbNetwork");
                control<Button>(dialog, "m_btnSearch").PerformClick();
                found = network.Items.Cast<string>().ToArray();
                // Save must ignore a name made only of whitespace and leave the dialog open.
                network.Text = " ";
                control<Button>(dialog, "m_btnSave").PerformClick();
                Assert.True(dialog.Visible, "Save with no network closed the dialog");
                network.Text = networks.Last();
                // Saving a real name closes the dialog, which ends Connect's modal loop.
                control<Button>(dialog, "m_btnSave").PerformClick();
            });
            Assert.Equal(networks, found);

            string ssid = null;
            // A new connection reads the SSID that the sensor kept from the save above.
            connect("3", "Sensor Settings", dialog =>
            {
                ssid = control<ComboBox>(dialog, "m_cmbNetwork").Text;
                control<Button>(dialog, "m_btnCancel").PerformClick();
            });
            Assert.Equal(networks.Last(), ssid);
        }

        [Fact]
        public void Connect_to_a_missing_port_names_it()
        {
            string shown = null;
            // The message box has an empty title, which tells it apart from the other forms.
            connect("COM9", "", box =>
            {
                shown = messageText(box);
                box.Close();
            });
            Assert.Equal("Could not connect to COM9.", shown);
        }

        [Fact]
        public void Advanced_password_unlocks_the_address_and_the_sensor_refusal_is_shown()
        {
            string shown = null;
            connect("3", "Sensor Settings", dialog =>
            {
                // This timer is armed before Advanced is pressed, because that ShowDialog blocks
                // this handler until the password form closes.
                when("Advanced Settings Password", password =>
                {
                    TextBox text = control<TextBox>(password, "m_txtPass");
                    text.Text = "wrong";
                    Assert.False(control<Button>(password, "m_btnOkay").Enabled);
                    Assert.False(((WirelessFTPasswordForm)password).m_passAccepted);
                    // The password is read from the form's private static field by reflection, so
                    // the test holds no copy of it.
                    text.Text = (string)typeof(WirelessFTPasswordForm).GetField("PASSWORD", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    control<Button>(password, "m_btnOkay").PerformClick();
                });
                control<Button>(dialog, "m_btnAdvanced").PerformClick();
                TextBox ip = control<TextBox>(dialog, "m_txtIP");
                Assert.True(ip.Enabled);

                control<ComboBox>(dialog, "m_cmbNetwork").Text = "Workshop";
                // The first octet is above 255, so the sensor refuses the address and answers
                // ERROR. runJob shows that message and returns false, which leaves the dialog
                // open.
                ip.Text = "999.1.2.3";
                when("", box =>
                {
                    shown = messageText(box);
                    box.Close();
                });
                control<Button>(dialog, "m_btnSave").PerformClick();
                Assert.True(dialog.Visible, "a refused address closed the dialog");
                // Cancel ends the modal loop so that connect can return.
                control<Button>(dialog, "m_btnCancel").PerformClick();
            });
            Assert.StartsWith("ERROR", shown);
        }
    }
}
