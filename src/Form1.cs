/*
 * Drives firmware updates of a microcontroller over a serial port from a Windows form. The user
 * picks a port and a .bin file, and readFileData loads the file, computes its CRC16 and reads an
 * embedded version block. While searching, a connect timer starts a connectDetect probe on a
 * background thread each tick until the loader answers. After that, a disconnect timer keeps
 * probing so a lost device is noticed. Start stops both timers, waits for any probe to finish and
 * runs StartUpdate on a worker thread, which erases, writes the file in packageSize chunks,
 * compares CRCs and sends a final command. Every exchange uses SendData and GetReply on the one
 * shared SerialPort, and worker threads report back through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace UartIAPtool
{
    /// <summary>
    /// Holds both the UI and the protocol state. The fields below are written by the UI thread and
    /// by the probe and update threads; coordination between them rests on the thread-state flags
    /// and on stopping the timers.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Gates every Debug.WriteLine trace in this form; the constructor sets it to 1.
        /// </summary>
        public uint enable_console_print;

        /// <summary>
        /// Settings kept as strings, where an empty string means not set. Load_setting fills them,
        /// btnAdvance_Click reads them after the ExtSetting dialog closes, and Form1_FormClosed
        /// writes them back.
        /// </summary>
        public static class gData
        {
            public static string versionOffset = "";
            public static string iapBaudrate = "";
            public static string apBaudrate = "";
        }
        public SerialPort COM;      // COM port to connect with MCU
        /// <summary>
        /// Bytes of file data per write command. A write frame is this plus 11 command bytes plus 4
        /// framing bytes, and SendData takes a byte length and a 256-byte buffer, so values above
        /// 241 would not fit; 64 gives 79-byte frames.
        /// </summary>
        public uint packageSize;    // Transaction length

        public string loadFileName; // Name of binary file to be update
        public uint verOffset;      // The offset relative to application program (AP) of firmware's version information
        /// <summary>
        /// Both this and mcuName come from the second frame of the device-ID reply, in
        /// connectDetect and again in StartUpdate.
        /// </summary>
        public uint APOffset;       // The offset relative to start of MCU's flash memory of AP
        public uint mcuName;        // The device name of MCU

        /// <summary>
        /// Compared with reply[7] of the device-ID reply; any other value makes connectDetect
        /// report no device.
        /// </summary>
        public uint loaderVersion;  // The loader version expected in the MCU
        /// <summary>
        /// Advanced on each connect tick to animate the dots on the Connect button; wraps to 0 at 4
        /// and is reset when a search starts.
        /// </summary>
        public uint connectStrCnt;  // The counter for the string of Connect button

        public byte[] binBuffer;    // The array to read from binary file
        public uint FileLen;        // The length of binary file to be update
        /// <summary>
        /// CRC16 of the whole file from initial value 0; StartUpdate compares it with the CRC the
        /// MCU returns.
        /// </summary>
        public uint fileCrc;        // The value of CRC checksum of binary file to be update

        /// <summary>
        /// Written by connectDetect on a probe thread and shown by FreshConnectResult.
        /// </summary>
        public string strCurrentVer;// The version of AP in the MCU

        /// <summary>
        /// Each flag is set to 1 on the UI thread just before its thread starts and cleared by that
        /// thread when it ends. The tick handlers skip while either flag is 1, and the wait loops
        /// give up after 100 × 10 ms.
        /// </summary>
        public uint connectThreadState;     // The connect thread state (doing or not)
        public uint connectThread2State;    // The connect thread2 state (doing or not)
        public uint updateThreadState;      // The update thread state (doing or not)

        /// <summary>
        /// 1 means the next connect tick opens the port at the AP rate, 0 at the IAP rate;
        /// btnConnect_Click resets it to 1.
        /// </summary>
        public uint toggle;       // The switch to switch the baudrate while connecting
        /// <summary>
        /// 1 only when both IAP and AP rates are set and differ. While 0, reopen_com returns at
        /// once and the port stays at the rate chosen in cmbBaudrate.
        /// </summary>
        public uint multiBaudrate;  // The switch for the multiple baudrate support

        /// <summary>
        /// Delegate types used with BeginInvoke, so worker threads can post UI updates to the
        /// form's thread without waiting for them.
        /// </summary>
        public delegate void Invoke0();
        public delegate void Invoke1(int dat);

        /// <summary>
        /// Sets defaults before Load_setting runs, so values from the config file override them.
        /// loaderVersion 102 is the only loader value connectDetect accepts.
        /// </summary>
        public Form1()
        {    
            InitializeComponent();
            
            enable_console_print = 1;
            packageSize = 64;

            loadFileName        = "";
            verOffset           = 0x800;
            loaderVersion       = 102;

            strCurrentVer       = "";
            toggle              = 1;

            btnConnect.Enabled = false;
            
            COM = new SerialPort();

            /* Detect all available COM ports */
            cmbCOMName.Items.Clear();
            // With no ports present, SelectedIndex = 0 throws ArgumentOutOfRangeException. The
            // empty catch then leaves Connect disabled until a port is chosen.
            try
            {
                cmbCOMName.Items.AddRange(SerialPort.GetPortNames());
                cmbCOMName.SelectedIndex = 0;
                btnConnect.Enabled = true;
            }
            catch
            {
            }
            // The file group and Start stay disabled until a probe finds the loader in
            // FreshConnectResult.
            cmbBaudrate.Text    = "115200";
            grpFile.Enabled     = false;
            btnStart.Enabled    = false;
            btnConnect.Text      = "Connect";
            btnConnect.ForeColor = Color.Red;

			lblCurrentVer.Text = "";
            lblMCU.Text = "";
            lblStatus.Text = "";

            tip1.SetToolTip(btnCOM, "Detect the available COM devices again.");
            tip1.SetToolTip(txtFileName, "Drag and drop files here.");
            tip1.SetToolTip(btnOpenFile, "Drag and drop files here.");

            Load_setting();
        }

        /// <summary>
        /// Reads %ProgramData%\UartIAPTool.conf in the layout Form1_FormClosed writes: a first line
        /// containing [Tool Setting], then at most 10 key lines. Unknown lines are ignored, and a
        /// missing file leaves the defaults. If the remembered binary still exists, it is loaded at
        /// once.
        /// </summary>
        private void Load_setting()
        {
            string Environment_File = Environment.GetEnvironmentVariable("ProgramData") + @"\UartIAPTool.conf";
            if(File.Exists(Environment_File))
            {
                StreamReader sr = File.OpenText(Environment_File);

                if (enable_console_print == 1) { Debug.WriteLine("Load Setting from file"); }
                string s = sr.ReadLine();
                if (s != null && s.Contains("[Tool Setting]"))
                {
                    for (int i = 0; i < 10; i++)
                    {
                        s = sr.ReadLine();
                        if(s == null)
                        {
                            break;
                        }

                        if (s.Contains("COMName:"))
                        {
                            cmbCOMName.Text = s.Replace("COMName:", "");
                        }
                        else if (s.StartsWith("Baudrate:"))
                        {
                            // Uses StartsWith rather than Contains because the IAPBaudrate: and
                            // APBaudrate: lines also contain Baudrate: and would otherwise land in
                            // this branch.
                            cmbBaudrate.Text = s.Replace("Baudrate:", "");
                        }
                        else if (s.Contains("loadFileName:"))
                        {
                            txtFileName.Text = s.Replace("loadFileName:", "");
                        }
                        else if (s.Contains("IAPBaudrate:"))
                        {
                            Form1.gData.iapBaudrate = s.Replace("IAPBaudrate:", "");
                        }
                        else if ( (s.Contains("APBaudrate:")) &&  (!s.Contains("IAPBaudrate:")) )
                        {
                            // IAPBaudrate: contains APBaudrate: as a substring, so the IAP line is
                            // excluded here as well as by the earlier branch.
                            Form1.gData.apBaudrate  = s.Replace("APBaudrate:", "");
                        }
                        else if (s.Contains("VersionOffset:"))
                        {
                            Form1.gData.versionOffset = s.Replace("VersionOffset:", "");
                            // Parsed as hexadecimal, so a value of 800 gives 0x800 (2048); non-hex
                            // text throws FormatException.
                            verOffset = Convert.ToUInt32(Form1.gData.versionOffset, 16);
                            if (enable_console_print == 1) { Debug.WriteLine("load setting verOffset 0x{0:X8}",verOffset); }
                        }
                    }
                    loadFileName = txtFileName.Text;
                    // Two-rate mode needs both rates, and they must differ, e.g. IAP 115200 and AP
                    // 9600. The single baud-rate box is then disabled because the timers pick the
                    // rate.
                    if (Form1.gData.iapBaudrate != "" && Form1.gData.apBaudrate != "" && (Form1.gData.iapBaudrate != Form1.gData.apBaudrate))
                    {
                        lblBaudrate.Enabled         = false;
                        cmbBaudrate.Enabled         = false;
                        multiBaudrate               = 1;

                        if (enable_console_print == 1) { Debug.WriteLine("multiBaudrate ISP {0} -> AP {1}",Form1.gData.iapBaudrate,Form1.gData.apBaudrate); }
                    }
                    if (enable_console_print == 1) { Debug.WriteLine("Load setting Done!!"); }
                }
                sr.Close();

                // Reloads the remembered file so its size, checksum and version show at startup.
                if (File.Exists(loadFileName))
                {
                    readFileData(loadFileName);
                }
            }
        }

		private void btnCOM_Click(object sender, EventArgs e)
        {
            string portname = cmbCOMName.Text;
            cmbCOMName.Items.Clear();
            cmbCOMName.Items.AddRange(SerialPort.GetPortNames());
            // Restores the previous selection text after the list is rebuilt.
            cmbCOMName.Text = portname;

            if (enable_console_print == 1) { Debug.WriteLine("Detect and open all available COM ports to show in comb"); }
        }

        private void btnOpenFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openDialog   = new OpenFileDialog();
            openDialog.Title            = "Select the binary to be updated";
            openDialog.Filter           = "Binary|*.bin";

            if(openDialog.ShowDialog() == DialogResult.OK)
            {
                loadFileName        = openDialog.FileName;
                txtFileName.Text    = loadFileName;
                readFileData(loadFileName);

                if (enable_console_print == 1) { Debug.WriteLine("Open file"); }
            }
        }

        /// <summary>
        /// Loads the whole file into binBuffer and fills the size, CRC and version boxes. The
        /// version block at verOffset must begin with the little-endian words 0x5AA5 and
        /// 0xFFFFA55A, followed by a length word and at most 8 ASCII bytes at verOffset+12.
        /// Otherwise the version box stays empty and Start refuses the file.
        /// </summary>
        private void readFileData(string fileName)
        {
            FileStream fStream = new FileStream(loadFileName,FileMode.Open,FileAccess.Read);

            // Files over 1 MiB are not loaded. The previous file's size, CRC and version are cleared,
            // so btnStart_Click refuses rather than write the previous buffer under this name.
            if (fStream.Length > 0x100000)  //check file size is not bigger than 1M
            {
                fStream.Close();
                txtFileSize.Text    = "";
                txtChecksum.Text    = "";
                txtFileVer.Text     = "";
                return;
            }

            // FileLen is at most 0x100000 here, which keeps the product 950 × byteIndex in
            // StartUpdate inside uint range (at most 996,147,200).
            binBuffer   = new byte[fStream.Length];
            FileLen     = (uint)binBuffer.Length;

            fStream.Read(binBuffer,0,(int)FileLen);
            fStream.Close();
            fStream.Dispose();

            /* Include the information of file binary */
            txtFileSize.Text = FileLen.ToString() + " Bytes";
            fileCrc = CRC16(0,binBuffer,FileLen);
            // Padded to four hex digits, so a CRC of 0x3F shows as 0x003F.
            txtChecksum.Text = "0x" + fileCrc.ToString("X").PadLeft(4,'0');

            lblStatus.Text = "";
            /* Retrieve the version string of firmware of the file binary to be update */
            txtFileVer.Text = "";
            // The guard keeps every read inside the buffer: the header words end at verOffset+11,
            // and an 8-byte string ends at verOffset+19. With the default 0x800, the file must be
            // longer than 2072 bytes.
            if (FileLen > (verOffset + 24))
            {
                if (  ( bytesToInt(binBuffer,verOffset) == 0x5AA5)     && 
                      ( bytesToInt(binBuffer,verOffset + 4) == 0xFFFFA55A))
                {
                   uint strVerLen = bytesToInt(binBuffer,verOffset + 8);

                    // A longer length is treated as no version info.
                    if (strVerLen <= 8)
                    {
                        byte[] strBuf = new byte[strVerLen];
                        Array.Copy(binBuffer,verOffset + 12,strBuf,0,strVerLen);
                        string strVer = System.Text.Encoding.ASCII.GetString(strBuf);

                        txtFileVer.Text = strVer;

                        if (enable_console_print == 1) { Debug.WriteLine("Read bin version"); }
                    }
                }
            }
        }

        private void Form1_DragDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is used, and unlike the Open dialog there is no .bin
            // filter.
            loadFileName        = ((Array)(e.Data.GetData(DataFormats.FileDrop))).GetValue(0).ToString();
            txtFileName.Text    = loadFileName;
            readFileData(loadFileName);

            if (enable_console_print == 1) { Debug.WriteLine("Drag and drop file"); }
        }

        private void Form1_DragEnter(object sender, DragEventArgs e)
        {
            // Setting an effect other than None is what lets DragDrop fire for this form.
            e.Effect = DragDropEffects.All;
        }

        /// <summary>
        /// Runs while searching for the loader. Each free tick may first switch the baud rate, then
        /// starts one connectThread probe and advances the Searching dots.
        /// </summary>
        private void tmrCheckConnect_Tick(object sender, EventArgs e)
        {
            // btnConnect_Click starts the timer at 10 ms so the first probe runs almost at once;
            // from here on, ticks are one second apart.
            tmrCheckConnect.Interval = 1000;

            // A tick that comes while a probe is still running is skipped, so that only one probe
            // uses the port and the port is not switched under it.
            if (connectThreadState == 1 || connectThread2State == 1)
            {
                return;
            }

            if (enable_console_print == 1) { Debug.WriteLine("Check connect timer tick"); }

            // In two-rate mode the port alternates between the AP and IAP rates on successive
            // ticks. Because toggle starts at 1, the first probe uses the AP rate and the second
            // the IAP rate.
            if (multiBaudrate == 1)
            {
                if (COM.IsOpen)
                {
                    COM.Close();
                    if (enable_console_print == 1) { Debug.WriteLine("Close COM port to switch baudrate"); }
                }

                if (toggle == 1)
                {
                    reopen_com(Form1.gData.apBaudrate);
                    toggle = 0;
                }
                else
                {
                    reopen_com(Form1.gData.iapBaudrate);
                    toggle = 1;
                }
            }

            Thread thConnect    = new Thread(new ThreadStart(connectThread));
            // Set before Start so the next tick sees the probe as running even if the thread has
            // not begun yet.
            connectThreadState  = 1;

            if (enable_console_print == 1) { Debug.WriteLine("Create connectThread"); }
            thConnect.Start();

            // The counter walks 1, 2, 3, 4 and then wraps, giving button texts "Searching .",
            // "Searching ..", "Searching ..." and "Searching".
            connectStrCnt++;
            if (connectStrCnt == 1)
            {
                btnConnect.Text = "Searching .";
            }
            else if (connectStrCnt == 2)
            {
                btnConnect.Text = "Searching ..";
            }
            else if (connectStrCnt == 3)
            {
                btnConnect.Text = "Searching ...";
            }
            else if (connectStrCnt >= 4)
            {
                btnConnect.Text = "Searching";
                connectStrCnt = 0;
            }
        }

        /// <summary>
        /// Runs every 500 ms once connected, probing the device again on connectThread2.
        /// </summary>
        private void tmrCheckDisconnect_Tick(object sender, EventArgs e)
        {
            if (connectThreadState == 1 || connectThread2State == 1)
            {
                return;
            }

            // After a successful update, the port is reopened at the AP rate before each probe;
            // reopen_com does nothing unless two-rate mode is on.
            if (lblStatus.Text == "Done!")
            {
                reopen_com(Form1.gData.apBaudrate);
            }

            Thread thConnect2   = new Thread(new ThreadStart(connectThread2));
            connectThread2State = 1;

            if (enable_console_print == 1) { Debug.WriteLine("Create connectThread2"); }
            thConnect2.Start();
        }

        /// <summary>
        /// Probe thread used while connected. A result of 0 (no or bad reply) returns the form to
        /// searching, 1 leaves it connected, and -1 (the port threw) stops the session.
        /// </summary>
        public void connectThread2()
        {
            Invoke0 freshresult = new Invoke0(FreshDisconnectResult);
            Invoke0 endconnect  = new Invoke0(stopConnect);

            int ret = connectDetect();

            if (ret == 0)
            {
                this.BeginInvoke(freshresult);
            }
            else if (ret == -1)
            {
                this.BeginInvoke(endconnect);
            }

            connectThread2State = 0;
            if (enable_console_print == 1) { Debug.WriteLine("End detect connectThread2"); }
        }

        /// <summary>
        /// Runs on the UI thread via BeginInvoke and swaps the timers so searching resumes.
        /// </summary>
        private void FreshDisconnectResult()
        {
            grpFile.Enabled     = false;
            btnStart.Enabled    = false;

            connectStrCnt        = 0;
            btnConnect.Text      = "Searching";
            btnConnect.ForeColor = Color.Blue;

            tmrCheckDisconnect.Stop();
            tmrCheckConnect.Start();

            lblCurrentVer.Text  = "";
            lblMCU.Text         = "";
            lblStatus.Text      = "";

            if (enable_console_print == 1) { Debug.WriteLine("Update disconnect state"); }
        }

        /// <summary>
        /// Returns the form to idle and stops both timers. It is posted from probe threads and from
        /// GetReply when the port throws, and called directly when the user disconnects.
        /// </summary>
        private void stopConnect()
        {
            btnConnect.Text      = "Connect";
            btnConnect.ForeColor = Color.Red;

            lblCurrentVer.Text  = "";
            lblMCU.Text         = "";
            lblStatus.Text      = "";

            grpCOM.Enabled      = true;
            btnAdvance.Enabled  = true;
            grpFile.Enabled     = false;
            btnStart.Enabled    = false;
            prgUpdate.Value     = 0;

            tmrCheckConnect.Stop();
            tmrCheckDisconnect.Stop();

            if (enable_console_print == 1) { Debug.WriteLine("Stop connect"); }
        }

        /// <summary>
        /// Changes the baud rate by closing and reopening the port. It first waits up to 1 s for
        /// any probe to finish, then pauses 200 ms after opening. It is called from the UI thread
        /// by the timers and from the update thread by StartUpdate.
        /// </summary>
        private void reopen_com(string baudrate)
        {
            if (multiBaudrate != 1)
            {
                return;
            }

            if (COM.IsOpen)
            {
                /* 等待 Connect Thread 作動完成 */
                for (int i = 0; i < 100; i++)
                {
                    if (connectThreadState == 1 || connectThread2State == 1)
                    {
                        if (enable_console_print == 1) { Debug.WriteLine("Wait for one of connect thread state IDLE"); }
                        System.Threading.Thread.Sleep(10);
                    }
                    else
                    {
                        break;
                    }
                }

                COM.Close();
                if (enable_console_print == 1) { Debug.WriteLine("COM port closed"); }
            }

            // Convert.ToInt32 throws on empty or non-numeric text; this line is reached only in
            // two-rate mode, where both gData rates are non-empty.
            COM.BaudRate = Convert.ToInt32(baudrate);
            try
            {
                COM.Open();
                Thread.Sleep(200);
                if (enable_console_print == 1) { Debug.WriteLine("Reopen COM port with " + baudrate + " bps"); }
            }
            catch
            {
                MessageBoxEx.Show(this, "Open COM port fail", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Toggles the session: with the port open it acts as Disconnect, otherwise it opens the
        /// port and starts searching.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            if (enable_console_print == 1) { Debug.WriteLine("Click connect button"); }

            toggle = 1;

            if (COM.IsOpen)
            {
                /* 等待 Connect Thread 作動完成 */
                for (int i = 0; i < 100; i++)
                {
                    if (connectThreadState == 1 || connectThread2State == 1)
                    {
                        if (enable_console_print == 1) { Debug.WriteLine("Wait for one of connect thread state IDLE"); }
                        System.Threading.Thread.Sleep(10);
                    }
                    else
                    {
                        break;
                    }
                }

                COM.Close();
                stopConnect();
                return;
            }

            // In two-rate mode, the first tick reopens the port at the AP rate, so the rate set
            // here matters only in single-rate mode.
            COM.PortName    = cmbCOMName.Text;
            COM.DataBits    = 8;
            COM.BaudRate    = Convert.ToInt32(cmbBaudrate.Text);

            try
            {
                COM.Open();
                Thread.Sleep(200);
                if (enable_console_print == 1) { Debug.WriteLine("Open COM port successful"); }
            }
            catch
            {
                MessageBoxEx.Show(this, "Open COM port fail", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            connectStrCnt        = 0;
            btnConnect.Text      = "Searching";
            btnConnect.ForeColor = Color.Blue;

            // Port and advanced settings stay locked while a session is active; stopConnect
            // unlocks them.
            grpCOM.Enabled      = false;
            btnAdvance.Enabled  = false;

            tmrCheckConnect.Interval = 10;
            tmrCheckConnect.Start();
        }

        /// <summary>
        /// Probe thread used while searching. Only a result of 1 moves the form to connected; a 0
        /// lets the next tick try again.
        /// </summary>
        public void connectThread()
        {
            Invoke0 freshresult = new Invoke0(FreshConnectResult);
            Invoke0 endconnect  = new Invoke0(stopConnect);

            int ret = connectDetect();

            if (ret == 1)
            {
                this.BeginInvoke(freshresult);
            }
            else if(ret == -1)
            {
                this.BeginInvoke(endconnect);
            }

            connectThreadState = 0;
            if (enable_console_print == 1) { Debug.WriteLine("End detect connectThread"); }
        }

        /// <summary>
        /// Enables file selection and Start, then hands polling from the connect timer to the
        /// disconnect timer.
        /// </summary>
        private void FreshConnectResult()
        {
            grpFile.Enabled     = true;
            btnStart.Enabled    = true;

            btnConnect.Text      = "Connecting";
            btnConnect.ForeColor = Color.Lime;

            tmrCheckConnect.Stop();
            tmrCheckDisconnect.Start();
            prgUpdate.Value = 0;

            lblMCU.Text = "MCU Type: " + mcuName.ToString("X");
            lblCurrentVer.Text = strCurrentVer;

            if (enable_console_print == 1) { Debug.WriteLine("Update IDLE state"); }
        }

        /// <summary>
        /// Runs one query sequence against the loader. Returns 1 on success, 0 if any reply is
        /// missing or malformed or names another device or loader, and -1 if the port throws. It
        /// runs on a probe thread and leaves APOffset, mcuName and strCurrentVer for the UI to read
        /// afterwards.
        /// </summary>
        private int connectDetect()
        {
            try
            {             
                byte index;
                byte[] cmd      = new byte[256];
                byte[] reply    = new byte[256];
                
                /* Query loader's version */
                index   = 0;
                // The third byte of every command is 0 because SendData overwrites that position
                // with the header check byte.
                cmd[index++] = 0x06;
                cmd[index++] = 0x00;
                cmd[index++] = 0x00;
                SendData(cmd,3);

                if (GetReply(reply) == false)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("Reply data error No.1"); }
                    return 0;
                }

                /* Query device ID */
                index   = 0;
                cmd[index++] = 0x03;
                cmd[index++] = 0x00;
                cmd[index++] = 0x00;
                
                SendData(cmd,3);

                if (GetReply(reply) == false)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("Reply data error No.2"); }
                    return 0;
                }

                // Reply data starts at index 5, after the 0x55 start byte, the length, the 'O'
                // byte, one more byte and the check byte. Bytes 5, 6 and 7 must all match the
                // expected values.
                if (reply[5] != 0x76)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("MCU check fail"); }
                    return 0;
                }

                if (reply[6] != 0x03)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("MCU check fail"); }
                    return 0;
                }

                if (reply[7] != loaderVersion)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("MCU loader version different with expect"); }
                    return 0;
                }

                /* Get APOffset */
                if (GetReply(reply) == false)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("Reply data error No.3"); }
                    return 0;
                }

                // The device-ID query answers with two frames. This second frame, read without
                // sending anything, carries APOffset at bytes 5..8 and mcuName at 9..12, both
                // little-endian.
                APOffset = bytesToInt(reply, 5);
                mcuName  = bytesToInt(reply, 9);

                /* 解析版本字串資訊 */
                index = 0;
                cmd[index++] = 0x01;
                cmd[index++] = 0x02;
                cmd[index++] = 0x00;

                // Reads the 24-byte version block from flash, from start = APOffset + verOffset to
                // end = start + 0x17 inclusive. For APOffset 0x2000 and the default 0x800, that is
                // 0x2800..0x2817, sent little-endian.
                uint verAddr = APOffset + verOffset;

                cmd[index++] = (byte)(verAddr);
                cmd[index++] = (byte)(verAddr >> 8);
                cmd[index++] = (byte)(verAddr >> 16);
                cmd[index++] = (byte)(verAddr >> 24);
                verAddr     += 0x17;  //0x18-1
                cmd[index++] = (byte)(verAddr);
                cmd[index++] = (byte)(verAddr >> 8);
                cmd[index++] = (byte)(verAddr >> 16);
                cmd[index++] = (byte)(verAddr >> 24);

                SendData(cmd,11);

                if (GetReply(reply) == false)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("Reply data error No.4"); }
                    return 0;
                }

                // The block in the reply mirrors the file layout shifted to index 5: markers at 5
                // and 9, length at 13 and text at 17. With good markers but a length over 8,
                // strCurrentVer keeps its previous value.
                if ( (bytesToInt(reply, 5) == 0x5AA5) && (bytesToInt(reply, 9) == 0xFFFFA55A))
                {
                    uint strVerLen = bytesToInt(reply,13);
                    if (strVerLen <= 8)
                    {
                        byte[] strBuf = new byte[strVerLen];
                        Array.Copy(reply,17,strBuf,0,strVerLen);
                        string strVer = System.Text.Encoding.ASCII.GetString(strBuf);

                        strCurrentVer = "Current version: " + strVer;
                    }  
                }
                else
                {
                    strCurrentVer = "Current version: ?";
                }

                return 1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Refuses files without a version block. It stops both timers and waits up to 1 s for a
        /// running probe so the update thread has the port to itself, then starts that thread.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            if (enable_console_print == 1) { Debug.WriteLine("Click start button to update MCU"); }
            if (txtFileVer.Text == "")
            {
                MessageBoxEx.Show(this, "No firmware version info in file.\nPlease assign a file with firmware info", "No firmware version", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            btnStart.Enabled = false;

            lblStatus.Text = "Updating ..."; 
            lblStatus.ForeColor = Color.Red;

			if (COM.IsOpen == false)
            {
                return;
            }
            tmrCheckConnect.Stop();
            tmrCheckDisconnect.Stop();

            /* 等待 Connect Thread 作動完成 */
            for (int i = 0; i < 100; i++ )
            {
                if (connectThreadState == 1 || connectThread2State == 1)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("Wait for one of connect thread state IDLE"); }
                    System.Threading.Thread.Sleep(10);
                }
                else
                {
                    break;
                }
            }

            Thread thUpdate = new Thread(new ThreadStart(updateThread));
            thUpdate.Start();
        }

        private void FreshProgress(int prg)
        {
            // The value is on the 0..1000 scale set by prgUpdate.Maximum.
            prgUpdate.Value = prg;
        }

        /// <summary>
        /// Runs on the UI thread. In both cases polling resumes on the disconnect timer, and the
        /// "Done!" text is what tmrCheckDisconnect_Tick checks before switching to the AP rate.
        /// </summary>
        private void FreshResult(int result)
        {
            if (result == 0)    //failed
            {
                tmrCheckDisconnect.Start();
                lblStatus.Text      = "Fail!";
                lblStatus.ForeColor = Color.Red;
                if (enable_console_print == 1) { Debug.WriteLine("Detect Update fail"); }
            }
            else  //successful                                                            
            {
                lblStatus.Text      = "Done!";
                lblStatus.ForeColor = Color.Lime; 
                tmrCheckDisconnect.Start();
                if (enable_console_print == 1) { Debug.WriteLine("Detect Update Done"); }
            }

            btnStart.Enabled = true;
        }

        /// <summary>
        /// Runs StartUpdate off the UI thread and posts 1 for success or 0 for failure to
        /// FreshResult.
        /// </summary>
        public void updateThread()
        {
            Invoke1 freshresult = new Invoke1(FreshResult);
            int ret = 1;

            if(StartUpdate() == false)
            {
                ret = 0;
            }
            this.BeginInvoke(freshresult,ret);
        }

        /// <summary>
        /// Performs the update sequence. Each step sends a frame and needs a valid reply, and any
        /// failure returns false at once. Progress climbs to 950 while writing and reaches 1000
        /// only after the final command is answered.
        /// </summary>
        private bool StartUpdate()
        {
            byte index;
            uint addr;
            byte[] cmd      = new byte[256];
            byte[] reply    = new byte[256];
            Invoke1 freshprogress = new Invoke1(FreshProgress);

            this.BeginInvoke(freshprogress, 0);

            if (enable_console_print == 1) { Debug.WriteLine("To stop previous update state"); }

            /* Query loader's version */
            if (enable_console_print == 1) { Debug.WriteLine("Query loader's version"); }
            index           = 0;
            cmd[index++]    = 0x08;
            cmd[index++]    = 0x00;
            cmd[index++]    = 0x00;

            SendData(cmd,3);
            if (GetReply(reply) == false)
            {
                if (enable_console_print == 1) { Debug.WriteLine("Reply data error 1"); }
                return false;
            }

            // Only when reply[3] is not 0xF5 are the 04 01 command and a 100 ms pause sent. Either
            // way, the port then moves to the IAP rate and the loader is queried afresh.
            if (reply[3] != 0xF5)
            {
                if (enable_console_print == 1) { Debug.WriteLine("#MCU loader is different with current loader version"); }

                /* Wakeup the MCU loader */
                index = 0;
                cmd[index++] = 0x04;
                cmd[index++] = 0x01;
                cmd[index++] = 0x00;

                SendData(cmd, 3);

                if (GetReply(reply) == false)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("Reply data error 2"); }
                    return false;
                }

                if (enable_console_print == 1) { Debug.WriteLine("Reboot the MCU to loader's mode and reconnect it"); }
                Thread.Sleep(100);
            }

            // Does nothing outside two-rate mode, where the port keeps its single rate.
            reopen_com(Form1.gData.iapBaudrate);

            if (enable_console_print == 1) { Debug.WriteLine("Start update f/w to MCU"); }

            /* Query loader's version again */
            index           = 0;
            cmd[index++]    = 0x06;
            cmd[index++]    = 0x00;
            cmd[index++]    = 0x00;

            SendData(cmd,3);
            if (GetReply(reply) == false)
            {
                if (enable_console_print == 1) { Debug.WriteLine("Reply data error 3"); }
                return false;
            }

            /* Query device ID */
            if (enable_console_print == 1) { Debug.WriteLine("Query device ID"); }
            index           = 0;
            cmd[index++]    = 0x03;
            cmd[index++]    = 0x00;
            cmd[index++]    = 0x00;

            SendData(cmd,3);
            if (GetReply(reply) == false)
            {
                if (enable_console_print == 1) { Debug.WriteLine("Reply data error 4"); }
                return false;
            }

            /* Get APOffset */
            if (GetReply(reply) == false)
            {
                if (enable_console_print == 1) { Debug.WriteLine("Reply data error 5"); }
                return false;
            }

            // The ID reply itself is not checked here; only the second frame's APOffset and
            // mcuName are taken.
            APOffset = bytesToInt(reply,5);
            mcuName  = bytesToInt(reply,9);

            if (enable_console_print == 1) { Debug.WriteLine("Loader start address"); }

            /* Erase */
            index           = 0;
            cmd[index++]    = 0x00;
            cmd[index++]    = 0x08;
            cmd[index++]    = 0x00;

            // The erase range runs from APOffset to APOffset + FileLen, both little-endian; for
            // APOffset 0x2000 and a 150-byte file, that is 0x2000 and 0x2096.
            addr            = APOffset;
            cmd[index++]    = (byte)(addr);
            cmd[index++]    = (byte)(addr >> 8);
            cmd[index++]    = (byte)(addr >> 16);
            cmd[index++]    = (byte)(addr >> 24);

            addr           += FileLen;
            cmd[index++]    = (byte)(addr);
            cmd[index++]    = (byte)(addr >> 8);
            cmd[index++]    = (byte)(addr >> 16);
            cmd[index++]    = (byte)(addr >> 24);

            SendData(cmd, 11);

            if (GetReply(reply) == false)
            {
                if (enable_console_print == 1) { Debug.WriteLine("Reply data error 6 - erase fail"); }
                return false;
            }

            if (enable_console_print == 1) { Debug.WriteLine("Erase successful"); }
            Thread.Sleep(100);

            /* Write the file binary into MCU */
            if (enable_console_print == 1) { Debug.WriteLine("Loader sent binary data"); }

            uint remainLen  = FileLen;
            uint byteIndex  = 0;
            while (remainLen > 0)
            {
                // Chunks are packageSize bytes except the last, so a 150-byte file goes out as 64,
                // 64 and 22 bytes at offsets 0, 64 and 128.
                uint rxLen      = (remainLen > packageSize) ? packageSize : remainLen;

                index           = 0;
                cmd[index++]    = 0x01;
                cmd[index++]    = 0x01;
                cmd[index++]    = 0x00;

                addr            = byteIndex + APOffset;
                cmd[index++]    = (byte)(addr);
                cmd[index++]    = (byte)(addr >> 8);
                cmd[index++]    = (byte)(addr >> 16);
                cmd[index++]    = (byte)(addr >> 24);

                // The end address is inclusive, so the first 64-byte chunk at 0x2000 covers
                // 0x2000..0x203F.
                addr           += rxLen - 1;
                cmd[index++]    = (byte)(addr);
                cmd[index++]    = (byte)(addr >> 8);
                cmd[index++]    = (byte)(addr >> 16);
                cmd[index++]    = (byte)(addr >> 24);

                // File bytes follow the 11 command bytes, so the command is rxLen + 11 bytes
                // before framing.
                Array.Copy(binBuffer,byteIndex,cmd,11,rxLen);

                SendData(cmd,(byte)(rxLen + 11));

                if (GetReply(reply) == false)
                {
                    if (enable_console_print == 1) { Debug.WriteLine("Reply data error 7"); }
                    return false;
                }

                byteIndex   += rxLen;
                remainLen   -= rxLen;
                // Writing fills 0..950 of the 1000-step bar; for a 150-byte file, the steps are
                // 405, 810 and 950.
                this.BeginInvoke(freshprogress, (int)(950 * byteIndex / FileLen));
            }
            if (enable_console_print == 1) { Debug.WriteLine("Loader sent CRC16 data"); }

            /* Check the checksum of file binary and the data in flash */
            index           = 0;
            cmd[index++]    = 0x02;
            cmd[index++]    = 0x00;
            cmd[index++]    = 0x00;

            addr            = APOffset;
            cmd[index++]    = (byte)(addr);
            cmd[index++]    = (byte)(addr >> 8);
            cmd[index++]    = (byte)(addr >> 16);
            cmd[index++]    = (byte)(addr >> 24);

            // Unlike in the erase and write commands, the second field here is the length FileLen,
            // not an end address.
            addr            = FileLen;
            cmd[index++]    = (byte)(addr);
            cmd[index++]    = (byte)(addr >> 8);
            cmd[index++]    = (byte)(addr >> 16);
            cmd[index++]    = (byte)(addr >> 24);

            SendData(cmd,11);

            if (GetReply(reply) == false)
            {
                if (enable_console_print == 1) { Debug.WriteLine("Reply data error 8"); }
                return false;
            }

            // A CRC answer is a 9-byte frame. The MCU's CRC sits little-endian at bytes 5 and 6
            // and must equal fileCrc.
            if (reply[1] != 0x09)
            {
                if (enable_console_print == 1) { Debug.WriteLine("Reply data error 9"); }
                return false;
            }

            if (reply[5] + (reply[6] << 8) != fileCrc)
            {
                if (enable_console_print == 1) { Debug.WriteLine("File CRC value is different with MCU computed CRC value"); }
                return false;
            }

            if (enable_console_print == 1) { Debug.WriteLine("#MCU loader is different with current loader version"); }

            // Sent only after the CRC matches; its answer is what lets progress reach 1000.
            index = 0;
            cmd[index++] = 0x04;
            cmd[index++] = 0x00;
            cmd[index++] = 0x00;

            SendData(cmd, 3);

            if (GetReply(reply) == false)
            {
                if (enable_console_print == 1) { Debug.WriteLine("Reply data error 2"); }
                return false;
            }

            this.BeginInvoke(freshprogress,1000);
            return true;
        }
 
        /// <summary>
        /// Wraps a command in a frame: 0x55, the total length len + 4, the command bytes, then a
        /// 16-bit CRC. Byte 4 is replaced by a check byte that makes bytes 0..4 sum to zero mod
        /// 256. Example: command 06 00 00 gives 55 07 06 00, which sums to 0x62, so byte 4 becomes
        /// 0x9E. The CRC16 of those 5 bytes is then appended low byte first, 7 bytes in all.
        /// </summary>
        private void SendData(byte[] dat,byte len)
        {
            byte[] packet = new byte[256];

            /* 移除 COM 殘留的資料 */
            while (COM.BytesToRead > 0)
            {
                // Draining in 256-byte pieces makes GetReply's next read start at the reply to
                // this frame.
                int removeLen = (COM.BytesToRead > 256) ? 256 : COM.BytesToRead;
                COM.Read(packet,0,removeLen);
            }
	
            packet[0]   = 0x55;
            packet[1]   = (byte)(len + 4);
            Array.Copy(dat,0,packet,2,len);

            byte lrc    = 0;
            for (int i = 0; i < 4; i++)
            {
                lrc += packet[i];
            }
            packet[4]   = (byte)(~lrc + 1);

            UInt16 crc  = CRC16(0,packet,(byte)(len + 2));
            packet[len + 2] = (byte)(crc);
            packet[len + 3] = (byte)(crc >> 8);

            try
            {
                // Write errors are swallowed; the following GetReply then returns false and the
                // caller fails that step.
                COM.Write(packet, 0, len + 4);
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Reads one frame into reply, which must hold 256 bytes. Returns true only if the frame
        /// starts with 0x55, has a length of at least 7, arrives in time, has 'O' at byte 2, has
        /// bytes 0..4 summing to zero, and ends with the little-endian CRC16 of the rest.
        /// </summary>
        private bool GetReply(byte[] reply)
        {
            try
            {
                #region Receive two bytes to check the length of the receiving data
                bool done = false;
                // Polls 300 times with 1 ms sleeps for the start and length bytes.
                for(int i = 0;i < 300; i++)
                {
                    if(COM.BytesToRead >= 2)
                    {
                        done = true;
                        COM.Read(reply,0,2);
                        break;
                    }
                    else
                    {
                        Thread.Sleep(1); //delay 1ms checkout COM.BytesToRead
                    }
                }

                if( (!done)  || reply[0] != 0x55 || (reply[1]<7) )
                {
                    return false;
                }
                #endregion

                #region Receive other bytes according to the length of the receiving data and check bytes
                int waitTime = 200; //delay 200* 1ms checkout COM.BytesToRead
                done     = false;
                for (int i = 0; i < waitTime; i++)
                {
                    // reply[1] counts the whole frame, so reply[1] - 2 bytes remain after the two
                    // already read; a 9-byte CRC answer needs 7 more.
                    if (COM.BytesToRead >= (reply[1] - 2) )
                    {
                        done = true;
                        COM.Read(reply,2,(reply[1]-2));
                        break;
                    }
                    else
                    {
                        Thread.Sleep(1); //delay 
                    }
                }

                if (!done)
                {
                    return false;
                }                
                #endregion

                #region The complete data frame calculation check values
                if (done == true)
                {
                    byte lrc        = 0;
                    for (int i = 0; i < 5; i++)
                    {
                        lrc     += reply[i];
                    }

                    // The CRC covers everything but its own two bytes: for a 9-byte frame, bytes
                    // 0..6, compared with bytes 7 and 8.
                    UInt16 crc      = CRC16(0, reply, (byte)(reply[1] - 2));

                    if ((reply[2] == (byte)'O') && (lrc == 0) && (((byte)crc) == reply[reply[1] - 2]) && (((byte)(crc >> 8)) == reply[reply[1] - 1]))      //chech lrc ,crc 
                    {
                        return true;
                    }
                }    
                #endregion

                return false;
            }
            catch
            {
                // An exception here, such as a read on a closed port, ends the session on the UI
                // thread as well as failing this read.
                Invoke0 deleg = new Invoke0(stopConnect);
                this.BeginInvoke(deleg);

                return false;
            }
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, most significant bit first, one step per byte; every
        /// caller starts from 0. Each step looks up _crc of the high byte XOR the data byte, and
        /// the cast to ushort keeps the shifted value to 16 bits.
        /// </summary>
        private ushort CRC16(UInt32 crc,byte[] buffer,UInt32 length)
        {
            for (UInt32 i = 0; i < length; i++)
            {
                UInt32 index    = (UInt32)(((byte)(crc >> 8)) ^ buffer[i]);
                crc             = (UInt32)(((ushort)(crc << 8)) ^ _crc(index));
            }

            return (UInt16)crc;
        }

        /// <summary>
        /// Computes the table entry for one byte: the byte is placed in the high half and run
        /// through eight rounds, XORing 0x1021 whenever the top bit of n XOR k is set. For n = 1,
        /// only the last round fires, giving 0x1021.
        /// </summary>
        private ushort _crc(UInt32 n)
        {
            n <<= 8;
            UInt32 m;
            UInt32 k = 0;
            for (m = 8; m > 0; m--)
            {
                k = ((n ^ k) & 0x8000) != 0 ? (k << 1) ^ 0x1021 : k << 1;
                n <<= 1;
            }

            return (UInt16)k;
        }

        /// <summary>
        /// Reads a little-endian 32-bit value at offset, so bytes A5 5A 00 00 give 0x5AA5. The
        /// caller must leave four bytes available from offset.
        /// </summary>
        private uint bytesToInt(byte[] src, uint offset)
        {
            return (uint)(src[offset] & 0xFF)
                 | ((uint)(src[offset + 1] & 0xFF) << 8)
                 | ((uint)(src[offset + 2] & 0xFF) << 16)
                 | ((uint)(src[offset + 3] & 0xFF) << 24);
        }

        /// <summary>
        /// Writes the settings file in the layout Load_setting reads, replacing any earlier file.
        /// The two rates are saved only as a pair, and the version offset only when set.
        /// </summary>
        private void Form1_FormClosed(object sender,FormClosedEventArgs e)
        {
            #region program exit will be write saveingFile to remeber that's last user setting
            StreamWriter sw = new StreamWriter(Environment.GetEnvironmentVariable("ProgramData") + @"\UartIAPTool.conf");
            sw.WriteLine("[Tool Setting]");

            sw.WriteLine("COMName:" + cmbCOMName.Text);
            sw.WriteLine("Baudrate:" + cmbBaudrate.Text);
            sw.WriteLine("loadFileName:" + txtFileName.Text);
            if (Form1.gData.iapBaudrate != "" && Form1.gData.apBaudrate != "")
            {
                sw.WriteLine("IAPBaudrate:" + Form1.gData.iapBaudrate);
                sw.WriteLine("APBaudrate:" + Form1.gData.apBaudrate);
            }
            if (Form1.gData.versionOffset != "")
            {
                sw.WriteLine("VersionOffset:" + Form1.gData.versionOffset);
            }

            sw.Flush();
            sw.Close();
            #endregion
        }

        private void cmbCOMName_SelectedIndexChanged(object sender,EventArgs e)
        {
            // Enables Connect once a port name containing COM is selected.
            if (cmbCOMName.Text.Contains("COM"))
            {
                btnConnect.Enabled  = true;
            }
        }

        /// <summary>
        /// After the ExtSetting dialog closes, recomputes two-rate mode and verOffset from gData;
        /// an empty offset returns verOffset to the default 0x800.
        /// </summary>
        private void btnAdvance_Click(object sender,EventArgs e)
        {
            ExtSetting Ext_Settings = new ExtSetting();
            Ext_Settings.ShowDialog(this);
            
            if (Form1.gData.iapBaudrate != "" && Form1.gData.apBaudrate != "" && (Form1.gData.iapBaudrate != Form1.gData.apBaudrate) )
            {
                lblBaudrate.Enabled = false;
                cmbBaudrate.Enabled = false;
                multiBaudrate = 1;
            }
            else
            {
                lblBaudrate.Enabled     = true;
                cmbBaudrate.Enabled     = true;
                multiBaudrate           = 0;
            }

            if (Form1.gData.versionOffset != "")
            {
                // Parsed as hexadecimal, as in Load_setting.
                verOffset = Convert.ToUInt32(Form1.gData.versionOffset, 16);
            }
            else
            {
                verOffset = 0x800;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// prgUpdate.Maximum is 1000 to match the progress scale StartUpdate uses, and the connect
        /// and disconnect timers default to 1000 ms and 500 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.cmbCOMName = new System.Windows.Forms.ComboBox();
            this.lblBaudrate = new System.Windows.Forms.Label();
            this.cmbBaudrate = new System.Windows.Forms.ComboBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.grpCOM = new System.Windows.Forms.GroupBox();
            this.btnCOM = new System.Windows.Forms.Button();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.prgUpdate = new System.Windows.Forms.ProgressBar();
            this.btnOpenFile = new System.Windows.Forms.Button();
            this.lblFileSize = new System.Windows.Forms.Label();
            this.lblChecksum = new System.Windows.Forms.Label();
            this.lblFileVersion = new System.Windows.Forms.Label();
            this.txtFileSize = new System.Windows.Forms.TextBox();
            this.txtChecksum = new System.Windows.Forms.TextBox();
            this.txtFileVer = new System.Windows.Forms.TextBox();
            this.lblCurrentVer = new System.Windows.Forms.Label();
            this.grpFile = new System.Windows.Forms.GroupBox();
            this.tmrCheckConnect = new System.Windows.Forms.Timer(this.components);
            this.tmrCheckDisconnect = new System.Windows.Forms.Timer(this.components);
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblMCU = new System.Windows.Forms.Label();
            this.tip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnAdvance = new System.Windows.Forms.Button();
            this.grpCOM.SuspendLayout();
            this.grpFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmbCOMName
            // 
            this.cmbCOMName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCOMName.FormattingEnabled = true;
            this.cmbCOMName.Location = new System.Drawing.Point(67, 19);
            this.cmbCOMName.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.cmbCOMName.Name = "cmbCOMName";
            this.cmbCOMName.Size = new System.Drawing.Size(100, 25);
            this.cmbCOMName.TabIndex = 1;
            this.cmbCOMName.TabStop = false;
            this.cmbCOMName.SelectedIndexChanged += new System.EventHandler(this.cmbCOMName_SelectedIndexChanged);
            // 
            // lblBaudrate
            // 
            this.lblBaudrate.AutoSize = true;
            this.lblBaudrate.Location = new System.Drawing.Point(181, 23);
            this.lblBaudrate.Name = "lblBaudrate";
            this.lblBaudrate.Size = new System.Drawing.Size(64, 17);
            this.lblBaudrate.TabIndex = 2;
            this.lblBaudrate.Text = "Baudrate";
            // 
            // cmbBaudrate
            // 
            this.cmbBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaudrate.FormattingEnabled = true;
            this.cmbBaudrate.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400",
            "460800",
            "921600"});
            this.cmbBaudrate.Location = new System.Drawing.Point(246, 19);
            this.cmbBaudrate.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.cmbBaudrate.Name = "cmbBaudrate";
            this.cmbBaudrate.Size = new System.Drawing.Size(100, 25);
            this.cmbBaudrate.TabIndex = 3;
            this.cmbBaudrate.TabStop = false;
            // 
            // btnConnect
            // 
            this.btnConnect.Font = new System.Drawing.Font("Microsoft JhengHei", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConnect.Location = new System.Drawing.Point(383, 7);
            this.btnConnect.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(161, 50);
            this.btnConnect.TabIndex = 1;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // grpCOM
            // 
            this.grpCOM.Controls.Add(this.cmbBaudrate);
            this.grpCOM.Controls.Add(this.lblBaudrate);
            this.grpCOM.Controls.Add(this.cmbCOMName);
            this.grpCOM.Controls.Add(this.btnCOM);
            this.grpCOM.Location = new System.Drawing.Point(6, -1);
            this.grpCOM.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.grpCOM.Name = "grpCOM";
            this.grpCOM.Padding = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.grpCOM.Size = new System.Drawing.Size(357, 57);
            this.grpCOM.TabIndex = 0;
            this.grpCOM.TabStop = false;
            // 
            // btnCOM
            // 
            this.btnCOM.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCOM.Location = new System.Drawing.Point(8, 18);
            this.btnCOM.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.btnCOM.Name = "btnCOM";
            this.btnCOM.Size = new System.Drawing.Size(54, 26);
            this.btnCOM.TabIndex = 0;
            this.btnCOM.TabStop = false;
            this.btnCOM.Text = "Scan";
            this.btnCOM.UseVisualStyleBackColor = true;
            this.btnCOM.Click += new System.EventHandler(this.btnCOM_Click);
            // 
            // txtFileName
            // 
            this.txtFileName.Location = new System.Drawing.Point(67, 17);
            this.txtFileName.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.ReadOnly = true;
            this.txtFileName.Size = new System.Drawing.Size(462, 23);
            this.txtFileName.TabIndex = 1;
            this.txtFileName.TabStop = false;
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(383, 152);
            this.btnStart.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(161, 50);
            this.btnStart.TabIndex = 6;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // prgUpdate
            // 
            this.prgUpdate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.prgUpdate.Location = new System.Drawing.Point(0, 209);
            this.prgUpdate.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.prgUpdate.Maximum = 1000;
            this.prgUpdate.Name = "prgUpdate";
            this.prgUpdate.Size = new System.Drawing.Size(550, 7);
            this.prgUpdate.TabIndex = 7;
            // 
            // btnOpenFile
            // 
            this.btnOpenFile.Location = new System.Drawing.Point(7, 17);
            this.btnOpenFile.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.btnOpenFile.Name = "btnOpenFile";
            this.btnOpenFile.Size = new System.Drawing.Size(54, 23);
            this.btnOpenFile.TabIndex = 0;
            this.btnOpenFile.Text = "Open";
            this.btnOpenFile.UseVisualStyleBackColor = true;
            this.btnOpenFile.Click += new System.EventHandler(this.btnOpenFile_Click);
            // 
            // lblFileSize
            // 
            this.lblFileSize.AutoSize = true;
            this.lblFileSize.Location = new System.Drawing.Point(6, 53);
            this.lblFileSize.Name = "lblFileSize";
            this.lblFileSize.Size = new System.Drawing.Size(57, 17);
            this.lblFileSize.TabIndex = 2;
            this.lblFileSize.Text = "File Size:";
            // 
            // lblChecksum
            // 
            this.lblChecksum.AutoSize = true;
            this.lblChecksum.Location = new System.Drawing.Point(358, 53);
            this.lblChecksum.Name = "lblChecksum";
            this.lblChecksum.Size = new System.Drawing.Size(70, 17);
            this.lblChecksum.TabIndex = 6;
            this.lblChecksum.Text = "Checksum:";
            // 
            // lblFileVersion
            // 
            this.lblFileVersion.AutoSize = true;
            this.lblFileVersion.Location = new System.Drawing.Point(188, 53);
            this.lblFileVersion.Name = "lblFileVersion";
            this.lblFileVersion.Size = new System.Drawing.Size(54, 17);
            this.lblFileVersion.TabIndex = 4;
            this.lblFileVersion.Text = "Version:";
            // 
            // txtFileSize
            // 
            this.txtFileSize.Location = new System.Drawing.Point(67, 50);
            this.txtFileSize.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.txtFileSize.Name = "txtFileSize";
            this.txtFileSize.ReadOnly = true;
            this.txtFileSize.Size = new System.Drawing.Size(100, 23);
            this.txtFileSize.TabIndex = 3;
            this.txtFileSize.TabStop = false;
            // 
            // txtChecksum
            // 
            this.txtChecksum.Location = new System.Drawing.Point(429, 50);
            this.txtChecksum.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.txtChecksum.Name = "txtChecksum";
            this.txtChecksum.ReadOnly = true;
            this.txtChecksum.Size = new System.Drawing.Size(100, 23);
            this.txtChecksum.TabIndex = 7;
            this.txtChecksum.TabStop = false;
            // 
            // txtFileVer
            // 
            this.txtFileVer.Location = new System.Drawing.Point(246, 50);
            this.txtFileVer.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.txtFileVer.Name = "txtFileVer";
            this.txtFileVer.ReadOnly = true;
            this.txtFileVer.Size = new System.Drawing.Size(100, 23);
            this.txtFileVer.TabIndex = 5;
            this.txtFileVer.TabStop = false;
            // 
            // lblCurrentVer
            // 
            this.lblCurrentVer.AutoSize = true;
            this.lblCurrentVer.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCurrentVer.Location = new System.Drawing.Point(251, 160);
            this.lblCurrentVer.Name = "lblCurrentVer";
            this.lblCurrentVer.Size = new System.Drawing.Size(78, 17);
            this.lblCurrentVer.TabIndex = 4;
            this.lblCurrentVer.Text = "Current Ver";
            // 
            // grpFile
            // 
            this.grpFile.Controls.Add(this.txtFileVer);
            this.grpFile.Controls.Add(this.txtChecksum);
            this.grpFile.Controls.Add(this.txtFileSize);
            this.grpFile.Controls.Add(this.lblFileVersion);
            this.grpFile.Controls.Add(this.lblChecksum);
            this.grpFile.Controls.Add(this.lblFileSize);
            this.grpFile.Controls.Add(this.btnOpenFile);
            this.grpFile.Controls.Add(this.txtFileName);
            this.grpFile.Location = new System.Drawing.Point(6, 57);
            this.grpFile.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.grpFile.Name = "grpFile";
            this.grpFile.Padding = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.grpFile.Size = new System.Drawing.Size(538, 88);
            this.grpFile.TabIndex = 2;
            this.grpFile.TabStop = false;
            // 
            // tmrCheckConnect
            // 
            this.tmrCheckConnect.Interval = 1000;
            this.tmrCheckConnect.Tick += new System.EventHandler(this.tmrCheckConnect_Tick);
            // 
            // tmrCheckDisconnect
            // 
            this.tmrCheckDisconnect.Interval = 500;
            this.tmrCheckDisconnect.Tick += new System.EventHandler(this.tmrCheckDisconnect_Tick);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft JhengHei", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(28, 160);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(118, 42);
            this.lblStatus.TabIndex = 3;
            this.lblStatus.Text = "Status";
            // 
            // lblMCU
            // 
            this.lblMCU.AutoSize = true;
            this.lblMCU.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMCU.Location = new System.Drawing.Point(251, 182);
            this.lblMCU.Name = "lblMCU";
            this.lblMCU.Size = new System.Drawing.Size(40, 17);
            this.lblMCU.TabIndex = 5;
            this.lblMCU.Text = "MCU";
            // 
            // tip1
            // 
            this.tip1.AutomaticDelay = 200;
            this.tip1.AutoPopDelay = 2000;
            this.tip1.InitialDelay = 200;
            this.tip1.IsBalloon = true;
            this.tip1.ReshowDelay = 10;
            // 
            // btnAdvance
            // 
            this.btnAdvance.Image = global::Update_tool.Properties.Resources.add32;
            this.btnAdvance.Location = new System.Drawing.Point(2, 186);
            this.btnAdvance.Name = "btnAdvance";
            this.btnAdvance.Size = new System.Drawing.Size(20, 20);
            this.btnAdvance.TabIndex = 8;
            this.btnAdvance.UseVisualStyleBackColor = true;
            this.btnAdvance.Click += new System.EventHandler(this.btnAdvance_Click);
            // 
            // Form1
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 216);
            this.Controls.Add(this.btnAdvance);
            this.Controls.Add(this.grpFile);
            this.Controls.Add(this.prgUpdate);
            this.Controls.Add(this.grpCOM);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblMCU);
            this.Controls.Add(this.lblCurrentVer);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.btnStart);
            this.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UART IAP Tool";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
            this.grpCOM.ResumeLayout(false);
            this.grpCOM.PerformLayout();
            this.grpFile.ResumeLayout(false);
            this.grpFile.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// components owns the timers and the tooltip and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox cmbCOMName;
        private System.Windows.Forms.Label lblBaudrate;
        private System.Windows.Forms.ComboBox cmbBaudrate;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.GroupBox grpCOM;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.ProgressBar prgUpdate;
        private System.Windows.Forms.Button btnOpenFile;
        private System.Windows.Forms.Label lblFileSize;
        private System.Windows.Forms.Label lblChecksum;
        private System.Windows.Forms.Label lblFileVersion;
        private System.Windows.Forms.TextBox txtFileSize;
        private System.Windows.Forms.TextBox txtChecksum;
        private System.Windows.Forms.TextBox txtFileVer;
        private System.Windows.Forms.Label lblCurrentVer;
        private System.Windows.Forms.GroupBox grpFile;
        private System.Windows.Forms.Button btnCOM;
        private System.Windows.Forms.Timer tmrCheckConnect;
        private System.Windows.Forms.Timer tmrCheckDisconnect;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblMCU;
        private System.Windows.Forms.ToolTip tip1;
        private System.Windows.Forms.Button btnAdvance;
    }
}
