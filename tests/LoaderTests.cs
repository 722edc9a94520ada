using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

namespace UartIAPtool.Tests
{
    /// <summary>Scan, Connect, Start and multi-speed, with the MCU loader stand-in on a port.</summary>
    [TestFixture]
    public class LoaderTests
    {
        const string Port = "/dev/ttyUSB9";
        string dir;
        Form1 form;
        StandIn device;

        [SetUp]
        public void SetUp()
        {
            dir = Ui.NewProgramData();
        }

        [TearDown]
        public void TearDown()
        {
            if (form != null && !form.IsDisposed)
            {
                form.Close();
            }
            Ui.Pump(50);
            if (device != null)
            {
                device.Stop();
            }
            Directory.Delete(dir, true);
        }

        void StartDeviceAndTool(string options)
        {
            device = new StandIn(Port, Path.Combine(dir, "flash.bin"), options);
            form = Ui.Start();
        }

        string Text(string control)
        {
            return Ui.Text(form, control);
        }

        void Connect()
        {
            Ui.Get<ComboBox>(form, "cmbCOMName").Text = Port;
            Ui.Click(form, "btnConnect_Click");
            // "Connecting" is the button text once a device answered; the message carries whatever
            // it showed instead.
            Assert.IsTrue(Ui.WaitFor(() => Text("btnConnect") == "Connecting", 10000), "found no device: " + Text("btnConnect"));
        }

        [Test]
        public void Scan_ListsTheStandInPortAndKeepsTheChoice()
        {
            StartDeviceAndTool("");
            ComboBox ports = Ui.Get<ComboBox>(form, "cmbCOMName");
            ports.Text = Port;
            StandIn second = new StandIn("/dev/ttyUSB8", Path.Combine(dir, "second.bin"), "");
            try
            {
                CollectionAssert.DoesNotContain(ports.Items, "/dev/ttyUSB8");
                Ui.Click(form, "btnCOM_Click");
                CollectionAssert.Contains(ports.Items, "/dev/ttyUSB8");
                // Scan refreshes the list but keeps the port already chosen.
                Assert.AreEqual(Port, ports.Text);
            }
            finally
            {
                second.Stop();
            }
        }

        [Test]
        public void Connect_FindsTheDeviceAndClickingAgainDisconnects()
        {
            StartDeviceAndTool("");
            Connect();
            Assert.AreEqual("MCU Type: F103", Text("lblMCU"));
            Assert.AreEqual("Current version: ?", Text("lblCurrentVer"));
            Assert.IsTrue(Ui.Get<GroupBox>(form, "grpFile").Enabled);
            Assert.IsTrue(Ui.Get<Button>(form, "btnStart").Enabled);

            Ui.Click(form, "btnConnect_Click");
            Assert.AreEqual("Connect", Text("btnConnect"));
            Assert.IsFalse(Ui.Get<GroupBox>(form, "grpFile").Enabled);
            Assert.IsTrue(Ui.Get<GroupBox>(form, "grpCOM").Enabled);
        }

        [Test]
        public void Connect_SearchesWhileTheDeviceIsAway_AndReportsAPortThatCannotOpen()
        {
            StartDeviceAndTool("");
            Connect();
            // Each Power call toggles: this one switches the MCU off, the next one switches it
            // back on.
            device.Power();
            Assert.IsTrue(Ui.WaitFor(() => Text("btnConnect").StartsWith("Searching"), 5000));
            Assert.IsFalse(Ui.Get<Button>(form, "btnStart").Enabled);
            Assert.AreEqual("", Text("lblMCU"));
            device.Power();
            Assert.IsTrue(Ui.WaitFor(() => Text("btnConnect") == "Connecting", 5000));

            // The port itself goes away: the tool stops, and the port no longer opens.
            device.Stop();
            Assert.IsTrue(Ui.WaitFor(() => Text("btnConnect") == "Connect", 5000));
            // The first click closes the port that went away; the next one tries to open it again.
            Ui.Click(form, "btnConnect_Click");
            Assert.AreEqual("Open COM port fail", Ui.Message(() => Ui.Click(form, "btnConnect_Click")));
            Assert.AreEqual("Connect", Text("btnConnect"));
        }

        [Test]
        public void Update_WritesTheFileAndTheNextConnectShowsItsVersion()
        {
            StartDeviceAndTool("");
            Connect();
            // 5000 bytes with the version block at 0x800.
            byte[] bin = Ui.Firmware(5000, 0x800, "V2.0");
            Ui.Drop(form, Ui.Fixture(dir, "app.bin", bin));
            Ui.Click(form, "btnStart_Click");
            Assert.IsTrue(Ui.WaitFor(() => Text("lblStatus") != "Updating ...", 30000));
            Assert.AreEqual("Done!", Text("lblStatus"));
            // The bar ends at 1000 once every byte is written.
            Assert.AreEqual(1000, Ui.Get<ProgressBar>(form, "prgUpdate").Value);

            Ui.Click(form, "btnConnect_Click");
            Connect();
            Assert.AreEqual("Current version: V2.0", Text("lblCurrentVer"));

            device.Stop();
            byte[] flash = File.ReadAllBytes(device.FlashFile);
            Assert.AreEqual(bin, flash.Skip(0x2000).Take(bin.Length).ToArray());
            Assert.AreEqual(0xFF, flash[0x2000 + bin.Length]);
        }

        [Test]
        public void Update_RefusesAFileWithoutVersion_AndFailsWhenTheFileExceedsTheFlash()
        {
            StartDeviceAndTool("");
            Connect();
            Ui.Drop(form, Ui.Fixture(dir, "plain.bin", new byte[4096]));
            Assert.AreEqual("No firmware version info in file.\nPlease assign a file with firmware info",
                Ui.Message(() => Ui.Click(form, "btnStart_Click")));
            Ui.Pump(300);
            Assert.IsFalse(device.Lines.Any(line => line.StartsWith("mode query")), "the device was asked to update");
            Assert.AreEqual("", Text("lblStatus"));

            Ui.Drop(form, Ui.Fixture(dir, "huge.bin", Ui.Firmware(0x21000, 0x800, "BIG")));
            Ui.Click(form, "btnStart_Click");
            Assert.IsTrue(Ui.WaitFor(() => Text("lblStatus") != "Updating ...", 10000));
            Assert.AreEqual("Fail!", Text("lblStatus"));
            // After a failure, Start is enabled again so the update can be retried.
            Assert.IsTrue(Ui.Get<Button>(form, "btnStart").Enabled);
        }

        [Test]
        public void MultiSpeed_FindsTheDeviceAtTheApplicationSpeedAndUpdatesAtTheLoaderSpeed()
        {
            StartDeviceAndTool("--ap-baud 9600 --iap-baud 115200");
            Ui.Advanced(form, "115200", "9600", "", true);
            Connect();
            Ui.Drop(form, Ui.Fixture(dir, "app.bin", Ui.Firmware(3000, 0x800, "MS1")));
            Ui.Click(form, "btnStart_Click");
            Assert.IsTrue(Ui.WaitFor(() => Text("lblStatus") != "Updating ...", 30000));
            Assert.AreEqual("Done!", Text("lblStatus"));

            // After the update the device runs its application again, found at 9600.
            Ui.Pump(1500);
            Assert.AreEqual("Connecting", Text("btnConnect"));
            Assert.That(device.Lines, Has.Some.EqualTo("restart into application mode"));
        }
    }
}
