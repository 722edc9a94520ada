using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;

namespace UartIAPtool.Tests
{
    /// <summary>Start, firmware file, advanced settings and kept settings, with no device.</summary>
    [TestFixture]
    public class FileAndSettingsTests
    {
        string dir;
        Form1 form;

        [SetUp]
        public void SetUp()
        {
            // Each test gets a new folder before Start, so no UartIAPTool.conf from an earlier
            // test is read at start.
            dir = Ui.NewProgramData();
            form = Ui.Start();
        }

        [TearDown]
        public void TearDown()
        {
            // The settings test closes the form itself and starts a new one, so only a form that
            // is still open is closed here.
            if (form != null && !form.IsDisposed)
            {
                form.Close();
            }
            // The pump lets the close finish writing UartIAPTool.conf before the folder is
            // deleted.
            Ui.Pump(50);
            Directory.Delete(dir, true);
        }

        [Test]
        public void Start_OpensMainWindowReadyToConnect()
        {
            Assert.IsTrue(form.Visible);
            Assert.AreEqual("UART IAP Tool", form.Text);
            Assert.AreEqual("115200", Ui.Text(form, "cmbBaudrate"));
            Assert.AreEqual(Ui.Get<ComboBox>(form, "cmbCOMName").Items.Count > 0, Ui.Get<Button>(form, "btnConnect").Enabled);
            Assert.IsFalse(Ui.Get<GroupBox>(form, "grpFile").Enabled);
            Assert.IsFalse(Ui.Get<Button>(form, "btnStart").Enabled);
        }

        [Test]
        public void FirmwareFile_OpenedShowsSizeCrcAndVersion()
        {
            // 0x900 bytes is the 2304 checked below, with the version block at the default offset
            // 0x800.
            string bin = Ui.Fixture(dir, "app.bin", Ui.Firmware(0x900, 0x800, "V1.2.3"));
            // When the folder Mono's file dialog last used is gone, it falls back to the Desktop
            // folder and, where that is missing too, shows a message box over itself; point
            // Desktop at the test's folder.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir);
            Ui.WithModal(() => Ui.Click(form, "btnOpenFile_Click"), dialog =>
            {
                foreach (Control c in All(dialog))
                {
                    ComboBox name = c as ComboBox;
                    // The file name box is found by its editable style rather than by name; the
                    // path goes into every such box.
                    if (name != null && name.DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        name.Text = bin;
                    }
                }
                foreach (Control c in All(dialog))
                {
                    // The "&" is dropped because the button text may carry a mnemonic marker.
                    if (c is Button && c.Text.Replace("&", "") == "Open")
                    {
                        ((Button)c).PerformClick();
                    }
                }
            });

            Assert.AreEqual(bin, Ui.Text(form, "txtFileName"));
            Assert.AreEqual("2304 Bytes", Ui.Text(form, "txtFileSize"));
            Assert.AreEqual("V1.2.3", Ui.Text(form, "txtFileVer"));
            StringAssert.IsMatch("^0x[0-9A-F]{4}$", Ui.Text(form, "txtChecksum"));
        }

        [Test]
        public void FirmwareFile_DroppedWithoutBlockShowsCrcButNoVersion_AndOversizeIsIgnored()
        {
            Ui.Drop(form, Ui.Fixture(dir, "digits.bin", Encoding.ASCII.GetBytes("123456789")));
            Assert.AreEqual("9 Bytes", Ui.Text(form, "txtFileSize"));
            // 0x31C3 is the standard CRC-16/XMODEM check value for "123456789".
            Assert.AreEqual("0x31C3", Ui.Text(form, "txtChecksum"));
            Assert.AreEqual("", Ui.Text(form, "txtFileVer"));

            // A length word above 8 is no version either.
            byte[] longVersion = Ui.Firmware(0x900, 0x800, "V1");
            // The length word sits 8 bytes into the block at 0x800, and 9 is one past the 8
            // allowed.
            longVersion[0x808] = 9;
            Ui.Drop(form, Ui.Fixture(dir, "long.bin", longVersion));
            Assert.AreEqual("2304 Bytes", Ui.Text(form, "txtFileSize"));
            Assert.AreEqual("", Ui.Text(form, "txtFileVer"));

            // A file over 1 MiB is not loaded, and the previous file's version goes with it, so
            // Start refuses instead of writing the previous file.
            Ui.Drop(form, Ui.Fixture(dir, "v1.bin", Ui.Firmware(0x900, 0x800, "V1")));
            // 0x100001 is 1 MiB plus one byte, the smallest file that is refused.
            Ui.Drop(form, Ui.Fixture(dir, "big.bin", new byte[0x100001]));
            Assert.AreEqual("", Ui.Text(form, "txtFileSize"));
            Assert.AreEqual("", Ui.Text(form, "txtFileVer"));
        }

        [Test]
        public void AdvancedSettings_TwoSpeedsSwitchMultiSpeedAndOffsetMovesVersionBlock()
        {
            ComboBox baudrate = Ui.Get<ComboBox>(form, "cmbBaudrate");
            string atOffset100 = Ui.Fixture(dir, "at100.bin", Ui.Firmware(0x900, 0x100, "A100"));

            // The arguments are the loader speed, application speed and offset, then whether OK
            // (true) or Cancel (false) is pressed.
            Ui.Advanced(form, "115200", "9600", "100", true);
            Assert.IsFalse(baudrate.Enabled);
            // Differing speeds set multiBaudrate to 1 and lock the main speed box.
            Assert.AreEqual(1u, Ui.Get<uint>(form, "multiBaudrate"));
            // The offset text is read as hex, so "100" finds the block this file has at 0x100.
            Ui.Drop(form, atOffset100);
            Assert.AreEqual("A100", Ui.Text(form, "txtFileVer"));

            // Cancel keeps what OK set.
            Ui.Advanced(form, "", "", "", false);
            Assert.AreEqual("9600", Form1.gData.apBaudrate);
            Assert.AreEqual("100", Form1.gData.versionOffset);

            // Equal speeds switch multi-speed off, and an empty offset goes back to 0x800.
            Ui.Advanced(form, "115200", "115200", "", true);
            Assert.IsTrue(baudrate.Enabled);
            Assert.AreEqual(0u, Ui.Get<uint>(form, "multiBaudrate"));
            // Once the offset is back at 0x800, the same file no longer shows a version.
            Ui.Drop(form, atOffset100);
            Assert.AreEqual("", Ui.Text(form, "txtFileVer"));
            Ui.Drop(form, Ui.Fixture(dir, "at800.bin", Ui.Firmware(0x900, 0x800, "A800")));
            Assert.AreEqual("A800", Ui.Text(form, "txtFileVer"));
        }

        [Test]
        public void SettingsKept_ClosingWritesTheFileAndTheNextStartRestoresIt()
        {
            string bin = Ui.Fixture(dir, "app.bin", Ui.Firmware(0x300, 0x100, "K7"));
            Ui.Get<ComboBox>(form, "cmbBaudrate").Text = "57600";
            Ui.Advanced(form, "115200", "9600", "100", true);
            Ui.Drop(form, bin);
            string port = Ui.Text(form, "cmbCOMName");
            form.Close();
            Ui.Pump(50);

            // The file is compared line by line, so the section header and the order of the keys
            // are fixed.
            string[] conf = File.ReadAllLines(Path.Combine(dir, "UartIAPTool.conf"));
            Assert.AreEqual(new string[] {
                "[Tool Setting]", "COMName:" + port, "Baudrate:57600", "loadFileName:" + bin,
                "IAPBaudrate:115200", "APBaudrate:9600", "VersionOffset:100" }, conf);

            form = Ui.Start();
            Assert.AreEqual("57600", Ui.Text(form, "cmbBaudrate"));
            Assert.AreEqual("115200", Form1.gData.iapBaudrate);
            Assert.AreEqual("9600", Form1.gData.apBaudrate);
            // Restored differing speeds lock the main speed box again, just as OK in the dialog
            // does.
            Assert.IsFalse(Ui.Get<ComboBox>(form, "cmbBaudrate").Enabled);
            Assert.AreEqual(bin, Ui.Text(form, "txtFileName"));
            Assert.AreEqual("768 Bytes", Ui.Text(form, "txtFileSize"));
            Assert.AreEqual("K7", Ui.Text(form, "txtFileVer"));
        }

        /// <summary>
        /// Depth first, each control before its children, so controls nested in panels are found
        /// too.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in All(c))
                {
                    yield return inner;
                }
            }
        }
    }
}
