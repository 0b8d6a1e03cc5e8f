/*
 * Runs the main window of a configurator that talks to motor nodes over a serial link carrying CAN
 * frames, with one vsmd_configurator per node id. Work is split between two threads that share the
 * static vsmd_information state. A Highest-priority thread feeds incoming bytes to com_data_parse
 * and runs send_commands_process. A 100 ms DispatcherTimer on the UI thread copies status, command
 * and response text into the controls and steps can_process, which after a port opens sends the
 * CAN baud configuration and waits for isCanOpened before enabling the handshake button. The
 * command line builds raw CAN frames from typed text, and a WM_DEVICECHANGE hook refreshes the
 * port list when devices come or go.
 */
using System;
using System.IO.Ports;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;

using System.Threading;

namespace VSMD
{
    public partial class MainWindow : Window, IMainWindow
    {
        public MainWindow()
        {
            // InitializeComponent must run first so the named controls exist before any handler
            // touches them.
            InitializeComponent();
        }

        /// <summary>
        /// serial_port_thread
        /// </summary>
        public bool isSerialPortThreadRunning { get; set; }
        /// <summary>
        /// Slots 0 to DEV_SIZE give one configurator per possible node id; the close and load loops
        /// run to DEV_SIZE inclusive.
        /// </summary>
        private vsmd_configurator[] vsmd_configs = new vsmd_configurator[vsmd_information.DEV_SIZE + 1];
        /// <summary>
        /// Created with the static loop method; Window_Loaded passes this window in through
        /// Start(this), and the loop casts it back.
        /// </summary>
        private Thread serial_port_thread = new Thread(new ParameterizedThreadStart(serial_port_thread_process));

        /// <summary>
        /// Polls until isSerialPortThreadRunning turns false, which Window_Closing does; receiving
        /// runs before sending on each pass, and the 1 ms sleep keeps the loop from running flat
        /// out.
        /// </summary>
        private static void serial_port_thread_process(object obj)
        {
            MainWindow win = (MainWindow)obj;

            while (win.isSerialPortThreadRunning)
            {
                win.serial_port_recieve_process();
                win.serial_port_sending_process();
                Thread.Sleep(1);
            }
        }

        private void serial_port_sending_process()
        {
            vsmd_information.send_commands_process();
        }

        /// <summary>
        /// Reads all waiting bytes in one call and hands them to com_data_parse one at a time, in
        /// arrival order. Any exception is swallowed; while the port is closed BytesToRead throws,
        /// so the loop just idles until a port is opened.
        /// </summary>
        private void serial_port_recieve_process()
        {
            try
            {
                if (vsmd_information.comPort.BytesToRead > 0)
                {
                    // The buffer is sized from one BytesToRead reading and that count is passed to
                    // Read, so bytes arriving in between wait for the next pass.
                    byte[] readBuffer = new byte[vsmd_information.comPort.BytesToRead];
                    vsmd_information.comPort.Read(readBuffer, 0, readBuffer.Length);
                    foreach (byte b in readBuffer)
                    {
                        vsmd_information.com_data_parse(b);
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Drives timer_Tick on the UI thread; Window_Loaded sets the 0.1 s interval and starts it.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Limits how long a status message stays; restarted whenever new status text is shown, and
        /// timer_Tick clears the bar after it times out.
        /// </summary>
        private VsmdTimer statusBarTimer = new VsmdTimer(5000000);
        /// <summary>
        /// Bounds the wait in can_process state 1 for the CAN device to report that it is open.
        /// </summary>
        private VsmdTimer canOpenTimer = new VsmdTimer(1000000);

        /// <summary>
        /// Status bar colours: black for normal, dark green for success, dark red for fault, chosen
        /// by statusMode or by showStatusBarText.
        /// </summary>
        System.Windows.Media.SolidColorBrush sbar_color_normal = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF000000"));
        System.Windows.Media.SolidColorBrush sbar_color_success = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF007F00"));
        System.Windows.Media.SolidColorBrush sbar_color_fault = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7F0000"));

        /// <summary>
        /// Copies shared state written by the serial thread into the controls, comparing first so a
        /// control changes only when its value has changed, then advances the CAN start-up state
        /// machine by at most one step.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Every slot must hold a configurator; Window_Loaded fills them before returning, and
            // since this timer ticks on the same dispatcher, no tick can run earlier.
            foreach (vsmd_configurator cfg in vsmd_configs)
            {
                cfg.update();
            }

            // New text takes priority over the timeout: statusMode picks the colour (1 success, 2
            // fault, anything else normal) and the display timer restarts.
            if (vsmd_information.statusString != null && !vsmd_information.statusString.Equals(status_bar.Text))
            {
                switch (vsmd_information.statusMode)
                {
                    case 1:
                        status_bar.Foreground = sbar_color_success;
                        break;
                    case 2:
                        status_bar.Foreground = sbar_color_fault;
                        break;
                    default:
                        status_bar.Foreground = sbar_color_normal;
                        break;
                }
                status_bar.Text = vsmd_information.statusString;
                statusBarTimer.restart();
            }
            else if (statusBarTimer.isTimeout())
            {
                // The message has stayed unchanged for the timer's period, so the bar is cleared;
                // statusString is emptied too, so the first branch does not put the old text back
                // on the next tick.
                statusBarTimer.stop();
                status_bar.Text = "";
                vsmd_information.statusString = "";
            }

            // A null cmdString leaves the box as it is.
            if (vsmd_information.cmdString != null && (!cmd_cmd.Text.Equals(vsmd_information.cmdString)))
            {
                cmd_cmd.Text = vsmd_information.cmdString;
            }

            // string.Equals compares without throwing when resString is null.
            if (!string.Equals(cmd_res.Text, vsmd_information.resString))
            {
                cmd_res.Text = vsmd_information.resString;
            }

            // The counter box holds the last value written here as decimal text, so parsing it
            // back tells whether noResCnt changed; its initial XAML text must parse as an integer.
            int data = int.Parse(no_res_cnt.Text);
            if (data != vsmd_information.noResCnt)
            {
                no_res_cnt.Text = vsmd_information.noResCnt.ToString("d");
            }

            can_process();
        }

        /// <summary>
        /// Start-up sequence for the CAN side, one step per tick. State 0 resets isCanOpened, sends
        /// the baud configuration and starts the wait timer, and state 1 waits for isCanOpened or
        /// the timeout. State 100 enables the handshake button; state 200 reports failure and state
        /// 201 closes the port on the following tick. State 1000 matches no case and is the idle
        /// state used at start, after success and by serialPortClose.
        /// </summary>
        private void can_process()
        {
            switch (state_step)
            {
                case 0:
                    // Cleared before sending so an earlier open flag cannot be taken as the reply
                    // to this request.
                    vsmd_information.isCanOpened = false;
                    can_cfg_bdr();
                    canOpenTimer.start(1000000);
                    state_step++;
                    break;
                case 1:
                    if (vsmd_information.isCanOpened)
                    {
                        state_step = 100;
                    }
                    else if (canOpenTimer.isTimeout())
                    {
                        state_step = 200;
                    }
                    break;
                case 100:
                    com_hs.IsEnabled = true;
                    state_step = 1000;
                    break;
                case 200:
                    vsmd_information.statusString = "Failed to initialize can device .";
                    vsmd_information.statusMode = 2;
                    state_step++;
                    break;
                case 201:
                    serialPortClose();
                    state_step = 1000;
                    break;
            }
        }

        /// <summary>
        /// Port numbers currently listed in com_ports, sorted and index for index with its items;
        /// null while no ports exist. com_update uses it to find the port that was selected before
        /// a refresh.
        /// </summary>
        private int[] com_port_list = null;
        private void Window_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Hooked in Window_Loaded; refreshes the port list when a device arrives or is removed.
        /// handled is left unset and zero is returned, so the message still goes on to default
        /// processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_DEVICE_CHANGE:
                    {
                        int wp = wParam.ToInt32();
                        switch (wp)
                        {
                            case DBT_DEVICEARRIVAL:
                                com_update();
                                break;
                            case DBT_DEVICE_REMOVE_COMPLETE:
                                com_update();
                                break;
                        }
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets the bar directly rather than through vsmd_information; a later tick replaces the
        /// text whenever statusString is non-null and differs from what is shown.
        /// </summary>
        private void showStatusBarText(string status, bool isOk)
        {
            if (isOk == true)
            {
                status_bar.Foreground = sbar_color_success;
            }
            else
            {
                status_bar.Foreground = sbar_color_fault;
            }
            status_bar.Text = status;
            statusBarTimer.restart();

        }

        public const int WM_DEVICE_CHANGE = 0x0219; // 設備狀態改變
        public const int DBT_DEVICEARRIVAL = 0x8000; // 設備插入
        public const int DBT_DEVICE_REMOVE_COMPLETE = 0x8004; // 設備被刪除

        /// <summary>
        /// True between a successful serialPortOpen and serialPortClose; decides whether the Open
        /// button opens or closes.
        /// </summary>
        private bool isComPortOpened = false;
        /// <summary>
        /// 1000 is the idle value; serialPortOpen sets 0 to start can_process.
        /// </summary>
        private int state_step = 1000;

        private void com_open_Click(object sender, RoutedEventArgs e)
        {
            if (!isComPortOpened)
            {
                serialPortOpen();
            }
            else
            {
                serialPortClose();
            }
        }

        /// <summary>
        /// The serial link is always 115200 baud, 8 data bits, no parity and one stop bit;
        /// com_baudrate is not used here, it picks the CAN rate in can_cfg_bdr. On failure only the
        /// status is set, and the controls keep their closed state.
        /// </summary>
        private void serialPortOpen()
        {
            try
            {
                // Concatenating with an empty string turns the selected item into its text and a
                // null selection into an empty name; any resulting failure lands in the catch
                // below.
                vsmd_information.comPort.PortName = "" + com_ports.SelectedValue;
                vsmd_information.comPort.BaudRate = 115200;
                vsmd_information.comPort.Parity = Parity.None;
                vsmd_information.comPort.DataBits = 8;
                vsmd_information.comPort.StopBits = StopBits.One;
                vsmd_information.comPort.Open();
            }
            catch
            {
                vsmd_information.statusString = "Failed to open serial port : " + com_ports.SelectedValue + ".";
                vsmd_information.statusMode = 2;
                return;
            }

            // Port settings are locked while the port is open, and state_step 0 starts the CAN
            // start-up sequence on the next tick.
            com_open.Content = "Close";
            isComPortOpened = true;
            com_ports.IsEnabled = false;
            com_baudrate.IsEnabled = false;
            com_mode.IsEnabled = false;
            can_open.IsEnabled = false;
            state_step = 0;
        }

        /// <summary>
        /// Also runs with the port already closed (from Window_Closing, or from com_update after
        /// comPort stops reporting IsOpen). Discard then throws, and the catch reports success
        /// because IsOpen is false. A Close that does not throw sets no status text.
        /// </summary>
        private void serialPortClose()
        {
            try
            {
                vsmd_information.comPort.DiscardInBuffer();
                vsmd_information.comPort.DiscardOutBuffer();
                vsmd_information.comPort.Close();
            }
            catch
            {
                if (vsmd_information.comPort.IsOpen == false)
                {
                    vsmd_information.statusString = "Success to close serial port : " + com_ports.SelectedValue + ".";
                    vsmd_information.statusMode = 1;
                }
                else
                {
                    vsmd_information.statusString = "Failed to close serial port : " + com_ports.SelectedValue + ".";
                }
            }
            // This UI reset runs whether or not closing threw.
            com_open.Content = "Open";
            isComPortOpened = false;
            com_ports.IsEnabled = true;
            com_baudrate.IsEnabled = true;
            com_mode.IsEnabled = true;
            com_hs.IsEnabled = false;

            // Clears device info for every node id from 0 to DEV_SIZE inclusive and hides every
            // configurator, so nothing from the closed bus stays on screen.
            for (int i = 0; i <= vsmd_information.DEV_SIZE; i++)
            {
                vsmd_information.get_info(i).devInfo = null;
            }
            foreach (vsmd_configurator cfg in vsmd_configs)
            {
                cfg.Visibility = Visibility.Hidden;
            }

            // Stops can_process, including a start-up sequence still in progress.
            state_step = 1000;
        }

        /// <summary>
        /// cmdMode 1 shows the command box; the unchecked handler below sets 0 and hides it.
        /// </summary>
        private void cmd_mode_Checked(object sender, RoutedEventArgs e)
        {
            cmd_box.Visibility = Visibility.Visible;
            vsmd_information.cmdMode = 1;
        }

        private void cmd_mode_Unchecked(object sender, RoutedEventArgs e)
        {
            cmd_box.Visibility = Visibility.Hidden;
            vsmd_information.cmdMode = 0;
        }

        /// <summary>
        /// Enter parses the line as a command, sends the resulting CAN frame through sendBroadcast
        /// and clears the line whatever the outcome. Any parse error, wrong token count or unknown
        /// type sets the fault status "wrong command".
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (!cmd_line.Text.Equals(""))
                {
                    bool exceptionFlag = false;

                    // Splitting on single spaces means a doubled space produces an empty token,
                    // which changes the count or fails to parse, and both end in "wrong command".
                    string[] tokens = cmd_line.Text.Split(' ');
                    if (tokens != null)
                    {
                        try
                        {
                            // Format is "sdo id index sub type value", with index and sub in hex.
                            // Example: "sdo 3 6040 0 u16 h0F" gives std_id 0x603 and data 2B 40 60
                            // 00 0F 00 00 00.
                            if (tokens[0].Equals("sdo") && tokens.Length == 6)
                            {
                                uint motorID = uint.Parse(tokens[1]);
                                ushort addr = ushort.Parse(tokens[2], System.Globalization.NumberStyles.HexNumber);
                                byte subAddr = byte.Parse(tokens[3], System.Globalization.NumberStyles.HexNumber);
                                // 0 unsigned, 1 signed, 2 float; it only decides how a decimal
                                // value is parsed.
                                byte dataType = 0;
                                // { u32, i32, real }
                                vsmd_information.TokenValue val = new vsmd_information.TokenValue();
                                CanData cmd = new CanData();

                                cmd.std_id = 0x600 + motorID;
                                cmd.data = new byte[8];
                                // The type token sets the command byte for a 1-, 2- or 4-byte
                                // value; i32 and real share the 4-byte code.
                                if (tokens[4].Equals("u8"))
                                {
                                    cmd.data[0] = 0x2f;
                                }
                                else if (tokens[4].Equals("u16"))
                                {
                                    cmd.data[0] = 0x2b;
                                }
                                else if (tokens[4].Equals("u32"))
                                {
                                    cmd.data[0] = 0x23;
                                }
                                else if (tokens[4].Equals("i32"))
                                {
                                    cmd.data[0] = 0x23;
                                    dataType = 1;
                                }
                                else if (tokens[4].Equals("real"))
                                {
                                    cmd.data[0] = 0x23;
                                    dataType = 2;
                                }
                                else
                                {
                                    exceptionFlag = true;
                                }
                                if (!exceptionFlag)
                                {
                                    // The index is stored low byte first, followed by the
                                    // sub-index.
                                    cmd.data[1] = (byte)(addr & 0xFF);
                                    cmd.data[2] = (byte)((addr >> 8) & 0xFF);
                                    cmd.data[3] = subAddr;
                                    // An "h" prefix parses the rest as hex into uData for every
                                    // type, so "real h3F800000" sends those bits unchanged; an
                                    // empty value token throws here and ends in the catch.
                                    if (tokens[5][0] == 'h')
                                    {
                                        val.uData = uint.Parse(tokens[5].Substring(1), System.Globalization.NumberStyles.HexNumber);
                                    }
                                    else
                                    {
                                        if (dataType == 0)
                                        {
                                            val.uData = uint.Parse(tokens[5]);
                                        }
                                        else if (dataType == 1)
                                        {
                                            val.iData = int.Parse(tokens[5]);
                                        }
                                        else if (dataType == 2)
                                        {
                                            val.fData = float.Parse(tokens[5]);
                                        }
                                    }
                                }
                                // Bytes 4 to 7 always come from uData, least significant first,
                                // whichever field the value was parsed into; they are filled even
                                // after an unknown type, but the frame is only sent while
                                // exceptionFlag is clear.
                                cmd.data[4] = (byte)((val.uData >> 0) & 0xFF);
                                cmd.data[5] = (byte)((val.uData >> 8) & 0xFF);
                                cmd.data[6] = (byte)((val.uData >> 16) & 0xFF);
                                cmd.data[7] = (byte)((val.uData >> 24) & 0xFF);
                                if (!exceptionFlag)
                                {
                                    vsmd_information.sendBroadcast(cmd.getCmd());
                                }
                            }
                            else if (tokens[0].Substring(0, 4).Equals("rpdo") && tokens.Length == 10)
                            {
                                // The digit after "rpdo" comes from its character code, so "rpdo1
                                // 5 ..." gives rpdoNo 1 and std_id (2 << 8) + 5 = 0x205. A first
                                // token shorter than four characters makes the Substring check
                                // above throw, which the catch turns into "wrong command".
                                uint rpdoNo = (uint)(tokens[0][4] - 0x30);
                                uint motorID = uint.Parse(tokens[1]);
                                CanData cmd = new CanData();

                                cmd.std_id = ((rpdoNo + 1) << 8) + motorID;
                                cmd.data = new byte[8];
                                cmd.data[0] = byte.Parse(tokens[2], System.Globalization.NumberStyles.HexNumber);
                                cmd.data[1] = byte.Parse(tokens[3], System.Globalization.NumberStyles.HexNumber);
                                cmd.data[2] = byte.Parse(tokens[4], System.Globalization.NumberStyles.HexNumber);
                                cmd.data[3] = byte.Parse(tokens[5], System.Globalization.NumberStyles.HexNumber);
                                cmd.data[4] = byte.Parse(tokens[6], System.Globalization.NumberStyles.HexNumber);
                                cmd.data[5] = byte.Parse(tokens[7], System.Globalization.NumberStyles.HexNumber);
                                cmd.data[6] = byte.Parse(tokens[8], System.Globalization.NumberStyles.HexNumber);
                                cmd.data[7] = byte.Parse(tokens[9], System.Globalization.NumberStyles.HexNumber);
                                vsmd_information.sendBroadcast(cmd.getCmd());
                            }
                            else
                            {
                                exceptionFlag = true;
                            }
                        }
                        catch
                        {
                            exceptionFlag = true;
                        }

                        if (exceptionFlag)
                        {
                            vsmd_information.statusString = "wrong command";
                            vsmd_information.statusMode = 2;
                        }
                    }
                    cmd_line.Text = "";
                }
            }

            if (e.Key == Key.Return)
            {
                if (!cmd_line.Text.Equals(""))
                {
                    bool exceptionFlag = false;

                    // Layout: byte 0 is 2, bytes 1 to 4 hold the hex id high byte first, byte 5
                    // the payload count, then up to eight payload bytes and a BCC checksum, 15
                    // bytes at most. A ninth payload byte runs past the array and ends in the
                    // catch. Example: "1A 01 02" gives 02 00 00 00 1A 02 01 02, then the checksum,
                    // leaving index at 9.
                    byte[] data = new byte[15];
                    int index = 0;
                    string[] tokens = cmd_line.Text.Split(' ');
                    if (tokens != null)
                    {
                        try
                        {
                            uint motorID = uint.Parse(tokens[0], System.Globalization.NumberStyles.HexNumber);

                            data[0] = 2;
                            data[1] = (byte)((motorID >> 24) & 0xFF);
                            data[2] = (byte)((motorID >> 16) & 0xFF);
                            data[3] = (byte)((motorID >> 8) & 0xFF);
                            data[4] = (byte)((motorID >> 0) & 0xFF);

                            index = 6;
                            for (int i = 1; i < tokens.Length; i++)
                            {
                                byte datum = byte.Parse(tokens[i], System.Globalization.NumberStyles.HexNumber);
                                data[index] = datum;
                                index++;
                            }
                            data[5] = (byte)(index - 6);

                            // The checksum is appended after the payload, and index then counts
                            // the whole frame passed to toSendData.
                            data[index] = CanData.bcc_checksum(data, 0, index, 0);
                            index++;

                            byte[] sendData = CanData.toSendData(data, index);
                        }
                        catch
                        {
                            exceptionFlag = true;
                        }

                        if (exceptionFlag)
                        {
                            vsmd_information.statusString = "wrong command : " + cmd_line.Text;
                            vsmd_information.statusMode = 2;
                        }
                    }
                    cmd_line.Text = "";
                }
            }
        }

        /// <summary>
        /// Rebuilds com_ports sorted by port number and keeps the previous selection by port number
        /// rather than by index. Example: old list 1, 3, 10 with COM10 (index 2) selected; after
        /// COM3 disappears the new list is 1, 10 and the selection moves to index 1. No previous
        /// list, no selection or a vanished port falls back to index 0.
        /// </summary>
        private void com_update()
        {
            string[] portNames = SerialPort.GetPortNames();

            if (portNames.Length != 0)
            {
                int[] portList = new int[portNames.Length];
                int selIndex = 0;
                for (int i = 0; i < portNames.Length; i++)
                {
                    // Names are read as "COM" followed by a number; sorting the numbers puts COM10
                    // after COM9, which a string sort would not.
                    portList[i] = int.Parse(portNames[i].Substring(3));
                }
                Array.Sort(portList);

                // Read before Clear, since clearing the items drops the selection.
                selIndex = com_ports.SelectedIndex;
                com_ports.Items.Clear();

                foreach (int p in portList)
                {
                    com_ports.Items.Add("COM" + p);
                }
                // keep the selection until the current port disappears.
                if (com_port_list != null)
                {
                    if (selIndex == -1)
                    {
                        selIndex = 0;
                    }
                    else
                    {
                        // com_port_list still holds the old list here, so this maps the old index
                        // to its port number.
                        int sel_port = com_port_list[selIndex];
                        selIndex = 0;
                        for (int i = 0; i < portList.Length; i++)
                        {
                            if (portList[i] == sel_port)
                            {
                                selIndex = i;
                            }
                        }
                    }
                }
                else
                {
                    selIndex = 0;
                }
                com_port_list = portList;
                com_ports.SelectedIndex = selIndex;

                // close automatically when the current port disappears.
                if (isComPortOpened)
                {
                    // If the port is marked open but comPort no longer reports IsOpen, the UI is
                    // reset through serialPortClose.
                    if (!vsmd_information.comPort.IsOpen)
                    {
                        serialPortClose();
                    }
                }
            }
            else
            {
                // With no ports left, the list and com_port_list are emptied and the open-port
                // check above does not run.
                com_ports.Items.Clear();
                com_port_list = null;
            }
        }

        /// <summary>
        /// MainWindow
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The title takes the deployment version; when the application is not
            // network-deployed, CurrentDeployment throws and the title keeps its XAML value.
            try
            {
                this.Title = "Configurator for VSMD1X7 CANOpen Series V" + System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            catch (Exception er)
            {
                System.Console.WriteLine(er.ToString());
            }

            timer.Tick += new EventHandler(timer_Tick);
            // Ticks every 0.1 s on the UI thread.
            timer.Interval = TimeSpan.FromSeconds(0.1);
            timer.Start();

            try
            {
                // The window handle exists once the window has loaded; if the hook cannot be
                // added, only the automatic port refresh is lost.
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                source.AddHook(WndProc);
            }
            catch { }

            // Fills the port list once; later refreshes come from WndProc.
            com_update();

            // The infos must exist before get_info is called below and before the serial thread
            // starts parsing.
            vsmd_information.create_infos();

            // create motor info UI
            System.Windows.Markup.IAddChild target = motorList;

            // One hidden configurator per node id from 0 to DEV_SIZE, each bound to the info with
            // the same id and added to motorList.
            for (int i = 0; i <= vsmd_information.DEV_SIZE; i++)
            {
                vsmd_configs[i] = new vsmd_configurator();
                vsmd_configs[i].info = vsmd_information.get_info(i);
                vsmd_configs[i].NodeId = (byte)i;
                vsmd_configs[i].info.NodeId = (byte)i;
                vsmd_configs[i].Visibility = Visibility.Hidden;
                target.AddChild(vsmd_configs[i]);
            }

            // The flag is set before Start so the loop's first check passes; the thread then runs
            // at Highest priority.
            isSerialPortThreadRunning = true;

            serial_port_thread.Priority = System.Threading.ThreadPriority.Highest;
            serial_port_thread.Start(this);
        }

        /// <summary>
        /// Closes the port first, then clears the flag so the serial thread ends after its current
        /// pass.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            serialPortClose();
            isSerialPortThreadRunning = false;
        }

        /// <summary>
        /// Stops the UI timer once the window has closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }


        /// <summary>
        /// The handshake button is enabled by can_process once the CAN device reports open, and
        /// disabled again by serialPortClose.
        /// </summary>
        private void com_hs_Click(object sender, RoutedEventArgs e)
        {
            hand_shake();
        }


        private void hand_shake()
        {
            // NMT "start remote node" (0x01) to all nodes (0x00).
            CanData cmd = new CanData();
            cmd.std_id = 0x000;
            cmd.data = new byte[] { 0x01, 0x00 };
            vsmd_information.sendBroadcast(cmd.getCmd());
        }


        /// <summary>
        /// Stores the selected index as vsmd_information.commMode.
        /// </summary>
        private void com_mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            vsmd_information.commMode = com_mode.SelectedIndex;
        }

        /// <summary>
        /// Sends the configuration frame for the CAN rate chosen in com_baudrate: byte 0 is 16,
        /// bytes 1 to 4 hold the table entry high byte first, and byte 5 holds the BCC checksum,
        /// wrapped by toSendData and broadcast. SelectedIndex must lie between 0 and 20; with no
        /// selection it is -1 and the lookup throws.
        /// </summary>
        private void can_cfg_bdr()
        {
            uint[] can_baudrate = new uint[21];
            int param = com_baudrate.SelectedIndex;

            can_baudrate[0] = 0x001C2132;
            can_baudrate[1] = 0x00168132;
            can_baudrate[2] = 0x0012C132;
            can_baudrate[3] = 0x000E1132;
            can_baudrate[4] = 0x000B4132;
            can_baudrate[5] = 0x0005A163;
            can_baudrate[6] = 0x00078132;
            can_baudrate[7] = 0x0004B153;
            can_baudrate[8] = 0x0004B143;
            can_baudrate[9] = 0x0005A132;
            can_baudrate[10] = 0x00048132;
            can_baudrate[11] = 0x0003C132;
            can_baudrate[12] = 0x0002D132;
            can_baudrate[13] = 0x00024132;
            can_baudrate[14] = 0x0001E132;
            can_baudrate[15] = 0x0000F153;
            can_baudrate[16] = 0x00012132;
            can_baudrate[17] = 0x00009163;
            can_baudrate[18] = 0x00008153;
            can_baudrate[19] = 0x00006163;
            can_baudrate[20] = 0x00009132;

            byte[] cmd = new byte[6];
            cmd[0] = 16;
            cmd[1] = (byte)((can_baudrate[param] >> 24) & 0xFF);
            cmd[2] = (byte)((can_baudrate[param] >> 16) & 0xFF);
            cmd[3] = (byte)((can_baudrate[param] >> 8) & 0xFF);
            cmd[4] = (byte)((can_baudrate[param] >> 0) & 0xFF);
            cmd[5] = CanData.bcc_checksum(cmd, 0, 6, 0);

            byte[] sendData = CanData.toSendData(cmd, 6);

            vsmd_information.sendBroadcast(sendData);

        }



        /// <summary>
        /// Resends the CAN baud configuration directly, without going through the start-up state
        /// machine.
        /// </summary>
        private void can_open_Click(object sender, RoutedEventArgs e)
        {
            can_cfg_bdr();
        }
    }

    /// <summary>
    /// Callback taking an integer error code.
    /// </summary>
    interface IVsmdError{
        void onError(int errCode);
    }



}
