/*
 * Drives several motor controllers that share one serial port, each identified by its cid. Callers
 * queue text commands on an instance. A single worker thread started by initSerialPort alternates
 * between responseProcess and sendCommandsProcess. It sends one command at a time, prefixed with
 * the target's cid, then waits until a reply frame arrives or waitResTimer expires. dataParse
 * assembles bytes from the port's DataReceived event into 0xFF…0xFE frames on the static reslist
 * queue; the worker hands each frame to the registered instance whose cid matches the frame's
 * second byte, and parse updates that instance's properties.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using VSMD;
using System.Threading;

namespace VSMD{

    /// <summary>
    /// 驱动器类
    /// </summary>
    class VsmdInfo
    {
        /// <summary>
        /// Reply kinds carried in byte 2 of a frame; parse chooses how to decode the payload from
        /// these values.
        /// </summary>
        private const byte DSM_CMD_DEV = 0x01;
        private const byte DSM_CMD_STS = 0x02;
        private const byte DSM_CMD_GET_CFG = 0x03;


        /// <summary>
        /// S1有信号标志
        /// </summary>
        public const UInt32 DSM_FLG_S1 = 0x00000001;

        /// <summary>
        /// S2有信号标志
        /// </summary>
        public const UInt32 DSM_FLG_S2 = 0x00000002;

        /// <summary>
        /// 驱动器运动中标志
        /// </summary>
        public const UInt32 DSM_FLG_POS = 0x00000010;

        /// <summary>
        /// 驱动器运动中标志
        /// </summary>
        public const UInt32 DSM_FLG_SPD = 0x00000020;

        /// <summary>
        /// 驱动器EPS错误标志
        /// </summary>
        public const UInt32 DSM_FLG_FLT = 0x00000040;

        /// <summary>
        /// 驱动器组位与  找零中标志
        /// </summary>
        public const UInt32 DSM_FLG_ORG = 0x00000080;

        /// <summary>
        /// 驱动器停止与已停止
        /// </summary>
        public const UInt32 DSM_FLG_STP = 0x00000100;

        /// <summary>
        /// 驱动器不能执行收到的命令标志
        /// </summary>
        public const UInt32 DSM_FLG_WRG_CMD = 0x00000200;

        /// <summary>
        /// 驱动器flash错误
        /// </summary>
        public const UInt32 DSM_FLG_FLASH_ERR = 0x00000400;
        /// <summary>
        /// 驱动器选择了演示模式，不产生动作
        /// </summary>
        public const UInt32 DSM_FLG_DEMO = 0x00000800;

        /// <summary>
        /// 位置脉冲模式
        /// </summary>
        public const UInt32 DSM_FLG_HS = 0x00001000;

        /// <summary>
        /// 上电状态
        /// </summary>
        public const UInt32 DSM_FLG_PWR = 0x00002000;

        /// <summary>
        /// 零速检测标志
        /// </summary>
        public const UInt32 DSM_FLG_ZERO = 0x00004000;

        /// <summary>
        /// 有关串口的操作的事件令牌
        /// </summary>
        public VsmdEventHandlerOnSending onSending = null;
        public VsmdEventHandlerOnResponse onResponse = null;
        public VsmdEventHandlerOnError onError = null;


        public delegate void VsmdEventHandlerOnSending(object sender, VsmdEventArgs e);
        public delegate void VsmdEventHandlerOnResponse(object sender, VsmdEventArgs e);
        public delegate void VsmdEventHandlerOnError(object sender, VsmdEventArgs e);

        /// <summary>
        /// Per-instance FIFO of commands without the cid prefix; sendCommand appends from any
        /// thread and getCommand removes the head on the worker thread, both under lock(cmdList).
        /// </summary>
        private List<string> cmdList = new List<string>();

        /// <summary>
        /// Registry filled by addVsmdInfo, searched by getVsmdInfo and cycled through by
        /// sendCommandsProcess.
        /// </summary>
        private static List<VsmdInfo> infos = new List<VsmdInfo>();
        /// <summary>
        /// Round-robin cursor into infos: the driver whose turn to send comes next.
        /// </summary>
        private static int vsmdIndex = 0;
        private static SerialPort com_port = new SerialPort();
        private static SerialDataReceivedEventHandler dataRecievedHandler = new SerialDataReceivedEventHandler(dataRecieved);
        /// <summary>
        /// VsmdTimer takes microseconds, so 1000000 is 1 s. The timer stays idle until _sendCmd or
        /// dataParse calls start with their own value, so this initial interval never decides a
        /// timeout.
        /// </summary>
        private static VsmdTimer waitResTimer = new VsmdTimer(1000000);
        /// <summary>
        /// True while a sent command awaits its reply; sendCommandsProcess sends nothing new until
        /// a reply, a timeout or a closed port clears it.
        /// </summary>
        private static bool flagWaitingRes = false;
        /// <summary>
        /// Frame being assembled by dataParse; it is reset to empty on each 0xFF.
        /// </summary>
        private static byte[] recieveBuffer = new byte[1024];
        private static int recieveBufferSize = 0;
        /// <summary>
        /// Complete frames passed from the DataReceived thread to the worker thread; every access
        /// locks reslist.
        /// </summary>
        private static List<byte[]> reslist = new List<byte[]>();
        /// <summary>
        /// The single worker running serialPortThreadProcess, started by initSerialPort.
        /// </summary>
        private static Thread serialPortThread = new Thread(new ParameterizedThreadStart(serialPortThreadProcess));

        /// <summary>
        /// Union over one 4-byte word, so the same bits can be read as int, uint or IEEE-754 float;
        /// the convert methods write uData and read the view they need.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        private struct TokenValue
        {
            [FieldOffset(0)]
            public int iData;
            [FieldOffset(0)]
            public uint uData;
            [FieldOffset(0)]
            public float fData;
        }


        /// <summary>
        /// Settings start at zero and bdr at 2400 until a cfg reply fills them. devInfo stays null
        /// until a DSM_CMD_DEV reply arrives, and until then this driver is not polled with sts.
        /// </summary>
        public VsmdInfo(uint cid)
        {
            this.cid = cid;

            devInfo = null;

            bdr = 2400;

            mcs = 0;
            spd = 0;
            acc = 0;
            dec = 0;
            cra = 0;
            crn = 0;
            crh = 0;
            s1f = 0;
            s1r = 0;
            s2f = 0;
            s2r = 0;
            zmd = 0;
            osv = 0;
            snr = 0;
            zsd = 0;
            zsp = 0;
            dmd = 0;
            dar = 0;

            curSpd = 0;

            curPos = 0;
            status = 0;
            targetPos = 0;

        }

        /// <summary>
        /// Linear search that returns the first registered match, so with duplicate cids the
        /// earlier instance receives every reply; returns null when none matches.
        /// </summary>
        private static VsmdInfo getVsmdInfo(uint cid)
        {
            for (int i = 0; i < infos.Count; i++)
            {
                if (infos[i].cid == cid)
                {
                    return infos[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Registration is needed for both directions: an unregistered instance never has its queue
        /// drained, and replies for its cid are dropped.
        /// </summary>
        public static void addVsmdInfo(VsmdInfo info)
        {
            infos.Add(info);
        }

        /*-------------------------------  ASSOCIATED  ---------------------------------*/
        /// <summary>
        /// 设备信息
        /// </summary>
        public string devInfo
        {
            get; set;
        }

        /// <summary>
        /// Set by setBaudrate and by cfg replies; changing it does not change comPort's baud rate.
        /// </summary>
        public UInt32 bdr
        {
            get;
            set;
        }

        /// <summary>
        /// 驱动器的计算机身份编号
        /// </summary>
        public UInt32 cid
        {
            get;
            set;
        }

        /// <summary>
        /// 电机类型
        /// </summary>
        public UInt32 mcs
        {
            get;
            set;
        }

        /// <summary>
        /// 最大速度
        /// </summary>
        public float spd
        {
            get;
            set;
        }

        /// <summary>
        /// 加速度时间
        /// </summary>
        public float acc
        {
            get;
            set;
        }

        /// <summary>
        /// 减速度时间
        /// </summary>
        public float dec
        {
            get;
            set;
        }

        /// <summary>
        /// 找零电流
        /// </summary>
        public float cra
        {
            get;
            set;
        }

        /// <summary>
        /// 运行电流
        /// </summary>
        public float crn
        {
            get;
            set;
        }

        /// <summary>
        /// 等待电流
        /// </summary>
        public float crh
        {
            get;
            set;
        }

        /// <summary>
        /// S1功能
        /// </summary>
        public uint s1f
        {
            get;
            set;
        }

        public uint s1r
        {
            get;
            set;
        }

        public uint s2f
        {
            get;
            set;
        }

        public uint s2r
        {
            get;
            set;
        }

        /// <summary>
        /// 找零模式
        /// </summary>
        public uint zmd
        {
            get;
            set;
        }

        public uint osv
        {
            get;
            set;
        }

        public uint snr
        {
            get;
            set;
        }

        /// <summary>
        /// 找零速度
        /// </summary>
        public float zsd
        {
            get;
            set;
        }

        /// <summary>
        /// 安全位置
        /// </summary>
        public int zsp
        {
            get;
            set;
        }

        public uint dmd
        {
            get;
            set;
        }

        public uint dar
        {
            get;
            set;
        }


        /// <summary>
        /// curSpd, curPos and status are refreshed by each DSM_CMD_STS reply.
        /// </summary>
        public float curSpd
        {
            get;
            set;
        }
        public int curPos
        {
            get;
            set;
        }
        public uint status
        {
            get;
            set;
        }


        /// <summary>
        /// Returns 1 if any bit of flagMask is set in status. For example, mask
        /// DSM_FLG_S1|DSM_FLG_S2 (0x3) with status 0x2 gives 1, and a mask of 0 always gives 0.
        /// </summary>
        public byte getStatusFlag(UInt32 flagMask)
        {
            if ((this.status & flagMask) == 0)
            {
                return 0;
            }
            return 1;
        }

        public int targetPos
        {
            get;
            set;
        }

        /*-----------------------------------------------   COMMUNICATION INTERFACE  --------------------------------------------*/

        public static SerialPort comPort
        {
            get
            {
                return com_port;
            }
        }

        /// <summary>
        /// Hooks DataReceived and starts the worker. Call it once: a Thread can be started only
        /// once, and each call adds the handler again.
        /// </summary>
        public static void initSerialPort()
        {
            comPort.DataReceived += dataRecievedHandler;
            isSerialPortThreadRunning = true;
            serialPortThread.Start();

        }

        /// <summary>
        /// Accepts 2400 to 230400 inclusive; outside that range it returns false without touching
        /// the port. Any exception from setting the name, rate or framing, or from Open, also
        /// returns false. Frames use 8 data bits, no parity and one stop bit.
        /// </summary>
        public static bool openSerialPort(string comString, int baudrate)
        {
            bool flg = true;

            if (baudrate < 2400 || baudrate > 230400)
            {
                flg = false;
            }

            if (flg)
            {
                try
                {
                    comPort.PortName = comString;
                    comPort.BaudRate = baudrate;
                    comPort.Parity = System.IO.Ports.Parity.None;
                    comPort.DataBits = 8;
                    comPort.StopBits = System.IO.Ports.StopBits.One;
                    comPort.Open();
                }
                catch
                {
                    flg = false;
                }
            }
            return flg;
        }



        public static bool closeSerialPort()
        {
            // 关闭串口
            bool flg = true;

            // Pending input and output are discarded before closing, so no stale bytes remain for
            // the next open. Any exception returns false, whether or not the port ended up closed.
            try
            {
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();
                comPort.Close();

            }
            catch
            {
                if (!comPort.IsOpen)
                {
                    flg = false;
                }
                else
                {
                    // Some Unknown Fatal Errors
                    flg = false;
                }
            }
            finally
            {

            }
            return flg;
        }

        /// <summary>
        /// Runs on the SerialPort event thread, not the worker. It reads every byte available and
        /// feeds them one at a time to dataParse, so a frame split across several events is still
        /// assembled. Exceptions are swallowed.
        /// </summary>
        private static void dataRecieved(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (comPort.BytesToRead > 0)
                {
                    byte[] data = new byte[comPort.BytesToRead];
                    comPort.Read(data, 0, data.Length);
                    foreach (byte bt in data)
                    {
                        dataParse(bt);
                    }
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Writes cmd plus a newline and arms the reply timeout. flg becomes flagWaitingRes, so a
        /// false flg sends without holding back later commands. Nothing happens when the port is
        /// closed.
        /// </summary>
        private static void _sendCmd(string cmd, bool flg)
        {

            if (comPort.IsOpen)
            {
                // If Write throws, the timer is not started and flagWaitingRes keeps its previous
                // value.
                try
                {
                    // The default wait is 250000 µs (0.25 s). "sav", alone or as the word after
                    // the cid ("3 sav" splits into "3" and "sav"), gets 1.5 s.
                    long sto = 250000;
                    String[] strGroup = cmd.Split(' ');

                    if ("sav".Equals(cmd))
                    {
                        sto = 1500000;
                    }
                    else
                    {
                        if (strGroup.Length > 1 && "sav".Equals(strGroup[1]))
                        {
                            sto = 1500000;
                        }
                    }

                    comPort.Write(cmd + "\n");
                    waitResTimer.start(sto);

                    flagWaitingRes = flg;
                }
                catch { }
            }

        }


        /// <summary>
        /// Frame assembler fed byte by byte: 0xFF starts a new frame, 0xFE closes it and queues a
        /// copy on reslist, and any other byte is appended.
        /// </summary>
        public static void dataParse(byte data)
        {
            if (data == 0xFF)
            {
                recieveBufferSize = 0;
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize++;
            }
            else if (data == 0xFE)
            {
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize++;
                // A copy is queued because recieveBuffer is reused for the next frame.
                byte[] data2 = new byte[recieveBufferSize];
                Buffer.BlockCopy(recieveBuffer, 0, data2, 0, recieveBufferSize);
                lock (reslist)
                {
                    reslist.Add(data2);
                }
            }
            else
            {
                recieveBuffer[recieveBufferSize] = data;
                recieveBufferSize++;
            }

            // Three bytes means 0xFF, the cid and the reply kind have arrived. The wait is then
            // extended to 3,000,000 µs (3 s), so the rest of a long reply is not cut off by the
            // shorter send timeout.
            if (recieveBufferSize == 3)
            {
                waitResTimer.start(3000000);
            }
        }

        public static string cmdString
        {
            get;
            set;
        }

        /// <summary>
        /// Rebuilds 32 bits from five bytes, each taken as 7 bits, most significant first:
        /// d0&lt;&lt;28 | d1&lt;&lt;21 | d2&lt;&lt;14 | d3&lt;&lt;7 | d4. Only the low 4 bits of d0
        /// survive. The bits are then read as a float; for example, 0x03 0x7C 0x00 0x00 0x00 gives
        /// 0x3F800000, which is 1.0f.
        /// </summary>
        private float convertFloat(byte[] data)
        {
            TokenValue token = new TokenValue();
            token.uData = data[0];
            token.uData <<= 7;
            token.uData |= data[1];
            token.uData <<= 7;
            token.uData |= data[2];
            token.uData <<= 7;
            token.uData |= data[3];
            token.uData <<= 7;
            token.uData |= data[4];
            return token.fData;
        }
        /// <summary>
        /// The same decoding read as unsigned; for example, 00 00 00 01 05 gives (1&lt;&lt;7)|5 =
        /// 133.
        /// </summary>
        private UInt32 convertUint(byte[] data)
        {
            TokenValue token = new TokenValue();
            token.uData = data[0];
            token.uData <<= 7;
            token.uData |= data[1];
            token.uData <<= 7;
            token.uData |= data[2];
            token.uData <<= 7;
            token.uData |= data[3];
            token.uData <<= 7;
            token.uData |= data[4];
            return token.uData;
        }
        /// <summary>
        /// The same decoding read as signed; d0 = 0x0F with the other four bytes 0x7F gives
        /// 0xFFFFFFFF, which is -1.
        /// </summary>
        private int convertInt(byte[] data)
        {
            TokenValue token = new TokenValue();
            token.uData = data[0];
            token.uData <<= 7;
            token.uData |= data[1];
            token.uData <<= 7;
            token.uData |= data[2];
            token.uData <<= 7;
            token.uData |= data[3];
            token.uData <<= 7;
            token.uData |= data[4];
            return token.iData;
        }
        /// <summary>
        /// The two bytes before the trailing 0xFE carry the checksum. The first contributes only
        /// its low bit, as bit 7, because the shift happens within a byte; the second contributes
        /// the low 7 bits, so 0xA5 arrives as 0x01 0x25. XORing that byte with every byte from the
        /// cid to the last payload byte must give 0.
        /// </summary>
        private bool bcc_checksum(byte[] res)
        {
            byte bcc = res[res.Length - 3];
            bcc <<= 7;
            bcc |= res[res.Length - 2];

            for (int i = 1; i < res.Length - 3; i++)
            {
                bcc ^= res[i];
            }

            return bcc == 0;
        }
        /// <summary>
        /// Returns false on a checksum mismatch, before any property changes, or when a status
        /// reply carries DSM_FLG_WRG_CMD. Unknown reply kinds change nothing and return true.
        /// </summary>
        public bool parse(byte[] res)
        {
            bool flg = true;


            if (!bcc_checksum(res))
            {
                flg = false;
                return flg;
            }




            switch (res[2])
            {

                case DSM_CMD_DEV:
                    // The payload starts at index 3, and length - 6 drops the 0xFF, cid, kind, two
                    // checksum bytes and 0xFE.
                    devInfo = System.Text.Encoding.Default.GetString(res, 3, res.Length - 6);
                    break;
                case DSM_CMD_STS:
                    // Status payload: three 5-byte fields at offsets 3, 8 and 13, for speed,
                    // position and status.
                    byte[] data = new byte[5];
                    Buffer.BlockCopy(res, 3, data, 0, 5);
                    curSpd = convertFloat(data);

                    Buffer.BlockCopy(res, 8, data, 0, 5);
                    curPos = convertInt(data);

                    Buffer.BlockCopy(res, 13, data, 0, 5);
                    status = convertUint(data);

                    // status is stored before this check, so its flags stay readable even when
                    // false is returned.
                    if ((status & DSM_FLG_WRG_CMD) == DSM_FLG_WRG_CMD)
                    {
                        flg = false;
                    }

                    break;

                case DSM_CMD_GET_CFG:
                    // The payload is text of space-separated key=value pairs, such as "spd=2.5
                    // cid=3", and unknown keys are skipped. Because pair[1] is read inside each
                    // try, a missing or unparsable value falls back to the value in its catch:
                    // 9600 for bdr, 1 for cid and 0 otherwise.
                    string res_str = System.Text.Encoding.Default.GetString(res, 3, res.Length - 6);
                    string[] groups = res_str.Split(' ');
                    foreach (string str in groups)
                    {
                        string[] pair = str.Split('=');
                        if ("bdr".Equals(pair[0]))
                        {
                            try
                            {
                                bdr = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                bdr = 9600;
                            }
                        }
                        else if ("cid".Equals(pair[0]))
                        {
                            try
                            {
                                // A cfg reply can change cid; later replies are matched and
                                // commands are prefixed with the new value.
                                cid = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                cid = 1;
                            }
                        }
                        else if ("mcs".Equals(pair[0]))
                        {
                            try
                            {
                                mcs = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                mcs = 0;
                            }
                        }
                        else if ("spd".Equals(pair[0]))
                        {
                            try
                            {
                                spd = float.Parse(pair[1]);
                            }
                            catch
                            {
                                spd = 0;
                            }
                        }
                        else if ("acc".Equals(pair[0]))
                        {
                            try
                            {
                                acc = float.Parse(pair[1]);
                            }
                            catch {
                                acc = 0;
                            }
                        }
                        else if ("dec".Equals(pair[0]))
                        {
                            try
                            {
                                dec = float.Parse(pair[1]);
                            }
                            catch {
                                dec = 0;
                            }
                        }
                        else if ("cra".Equals(pair[0]))
                        {
                            try
                            {
                                cra = float.Parse(pair[1]);
                            }
                            catch {
                                cra = 0;
                            }
                        }

                        else if ("crn".Equals(pair[0]))
                        {
                            try
                            {
                                crn = float.Parse(pair[1]);
                            }
                            catch
                            {
                                crn = 0;
                            }
                        }
                        else if ("crh".Equals(pair[0]))
                        {
                            try
                            {
                                crh = float.Parse(pair[1]);
                            }
                            catch
                            {
                                crh = 0;
                            }
                        }
                        else if ("s1f".Equals(pair[0]))
                        {
                            try
                            {
                                s1f = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                s1f = 0;
                            }
                        }
                        else if ("s1r".Equals(pair[0]))
                        {
                            try
                            {
                                s1r = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                s1r = 0;
                            }
                        }
                        else if ("s2f".Equals(pair[0]))
                        {
                            try
                            {
                                s2f = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                s2f = 0;
                            }
                        }
                        else if ("s2r".Equals(pair[0]))
                        {
                            try
                            {
                                s2r = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                s2r = 0;
                            }
                        }
                        else if ("zmd".Equals(pair[0]))
                        {
                            try
                            {
                                zmd = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                zmd = 0;
                            }
                        }
                        else if ("osv".Equals(pair[0]))
                        {
                            try
                            {
                                osv = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                osv = 0;
                            }
                        }
                        else if ("snr".Equals(pair[0]))
                        {
                            try
                            {
                                snr = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                snr = 0;
                            }
                        }
                        else if ("zsd".Equals(pair[0]))
                        {
                            try
                            {
                                zsd = float.Parse(pair[1]);
                            }
                            catch
                            {
                                zsd = 0;
                            }
                        }
                        else if ("zsp".Equals(pair[0]))
                        {
                            try
                            {
                                zsp = int.Parse(pair[1]);
                            }
                            catch
                            {
                                zsp = 0;
                            }
                        }
                        else if ("dmd".Equals(pair[0]))
                        {
                            try
                            {
                                dmd = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                dmd = 0;
                            }
                        }
                        else if ("dar".Equals(pair[0]))
                        {
                            try
                            {
                                dar = UInt32.Parse(pair[1]);
                            }
                            catch
                            {
                                dar = 0;
                            }
                        }
                    }
                    break;
            }
            return flg;
        }




        private static bool isSerialPortThreadRunning
        {
            get;
            set;
        }

        /// <summary>
        /// Each pass handles at most one queued reply and then at most one send decision. The loop
        /// has no sleep, so it polls continuously while isSerialPortThreadRunning is true.
        /// </summary>
        private static void serialPortThreadProcess(object obj)
        {
            while (isSerialPortThreadRunning)
            {
                responseProcess();
                sendCommandsProcess();
            }
        }

        /// <summary>
        /// The oldest frame is removed under the lock but parsed outside it, so DataReceived is not
        /// blocked during parsing. Any frame clears flagWaitingRes and releases the next send, even
        /// one whose cid matches no driver or whose checksum fails.
        /// </summary>
        public static void responseProcess()
        {
            byte[] data = null;
            lock (reslist)
            {
                if (reslist.Count > 0)
                {
                    data = reslist[0];
                    reslist.RemoveAt(0);
                }
            }

            if (data != null)
            {
                // data[1] is a single byte, so only cids 0–255 can match.
                VsmdInfo vsmd = VsmdInfo.getVsmdInfo(data[1]);
                if (vsmd != null)
                {
                    vsmd.parse(data);
                }

                flagWaitingRes = false;
            }
        }

        /// <summary>
        /// When not waiting, the driver at vsmdIndex gets one turn: its oldest queued command, or
        /// else an sts poll once its devInfo is set. The cursor advances even when nothing is sent,
        /// so with three drivers the turns go 0, 1, 2, 0 and a busy driver cannot starve the
        /// others. While waiting, a closed port or an expired timer clears the wait.
        /// </summary>
        public static void sendCommandsProcess()
        {
            if (!flagWaitingRes)
            {
                string sndStr = null;

                if (infos.Count > 0)
                {
                    sndStr = infos[vsmdIndex].getCommand();
                    if (sndStr == null)
                    {
                        if (infos[vsmdIndex].devInfo != null)
                        {
                            sndStr = infos[vsmdIndex].getCommandSts();
                        }

                    }


                    vsmdIndex++;
                    if (vsmdIndex >= infos.Count)
                    {
                        vsmdIndex = 0;
                    }

                }

                if (sndStr != null)
                {
                    // Send Command
                    _sendCmd(sndStr, true);
                }
            }
            else
            {
                if (!comPort.IsOpen)
                {
                    flagWaitingRes = false;
                    return;
                }
                // stop makes the timer idle, so isTimeout returns false until the next start.
                if (waitResTimer.isTimeout())
                {
                    waitResTimer.stop();
                    flagWaitingRes = false;
                }
            }


        }

        /// <summary>
        /// 发送指令，本方法是线程安全的，因此不用理会与serialPortThread之间是否会产生并发问题
        /// 通过这种方式，可以减少由于接收放失败的问题
        /// </summary>
        public bool sendCommand(string cmd)
        {


            // Null or empty commands are refused with false. Any other command is queued without
            // the cid, which getCommand adds at send time, and true is returned. Queued commands
            // go out in order, one per round-robin turn.
            bool flg = false;

            if (cmd != null && !"".Equals(cmd))
            {
                lock (cmdList)
                {
                    cmdList.Add(cmd);
                    flg = true;
                }
            }


            return flg;
        }

        /// <summary>
        /// 获得驱动器指令，调用这个方法要已经push对应的数据到cmdList 中，如果cmdList中不存在命令则返回null;
        /// </summary>
        private string getCommand()
        {
            string cmdString = null;
            // Count is read without the lock as a quick check and read again under the lock before
            // the head is taken.
            if (cmdList.Count > 0)
            {
                lock (cmdList)
                {
                    if (cmdList.Count > 0)
                    {
                        // For example, cid 3 with "pos 100" queued gives "3 pos 100".
                        cmdString = this.cid + " " + cmdList[0];
                        // A cid change goes out under the old cid; later commands take the new one.
                        uint newCid;
                        if (cmdList[0].StartsWith("cfg cid=") && UInt32.TryParse(cmdList[0].Substring(8), out newCid))
                        {
                            this.cid = newCid;
                        }
                        cmdList.RemoveAt(0);
                    }
                }
            }
            return cmdString;
        }

        private string getCommandSts()
        {
            // Status poll used when this driver's queue is empty, for example "3 sts".
            return this.cid + " sts";
        }


        /// <summary>
        /// devInfo, which gates sts polling, is set only by a DSM_CMD_DEV reply.
        /// </summary>
        public void handShake()
        {

            sendCommand("dev");
        }

        public void getStatus()
        {
            sendCommand("sts");
        }

        public void loadConfig()
        {
            sendCommand("cfg");
        }

        public void saveConfig()
        {
            // _sendCmd waits 1.5 s for this reply instead of 0.25 s.
            sendCommand("sav");
        }

        public void enable()
        {
            sendCommand("ena");
        }

        public void disable()
        {
            sendCommand("off");
        }

        public void org()
        {
            sendCommand("org");
        }

        public void move()
        {
            sendCommand("mov");
        }

        public void moveto(int pos)
        {

            // Formatted with "d", so pos -500 goes out as "pos -500".
            sendCommand("pos " + pos.ToString("d"));
        }

        public void stop(int mode)
        {
            sendCommand("stp " + mode.ToString("d"));
        }

        public void zeroStart()
        {
            sendCommand("zero start");
        }

        public void zeroStop()
        {
            sendCommand("zero stop");
        }

        /// <summary>
        /// Updates only the local bdr and the controller's setting; comPort keeps its current rate.
        /// </summary>
        public void setBaudrate(uint bdr)
        {
            this.bdr = bdr;
            sendCommand("cfg bdr=" + bdr.ToString("d"));
        }

        public void setCid(uint cid)
        {
            // The local cid changes when getCommand sends this, so "cfg cid=" still reaches the
            // controller under its old cid.
            sendCommand("cfg cid=" + cid.ToString("d"));
        }

        public void setMcs(uint mcs)
        {
            this.mcs = mcs;
            sendCommand("cfg mcs=" + mcs.ToString("d"));
        }

        public void setSpeed(float speed)
        {
            // Local fields are set as soon as the command is queued, before the controller
            // confirms it; a later cfg reply overwrites them. "f" uses the current culture's
            // default decimal count and separator.
            spd = speed;
            sendCommand("cfg spd=" + speed.ToString("f"));
        }

        public void setAcceleration(float acc)
        {
            this.acc = acc;
            sendCommand("cfg acc=" + acc.ToString("f"));
        }

        public void setDeceleration(float dec)
        {
            this.dec = dec;
            sendCommand("cfg dec=" + dec.ToString("f"));
        }

        /// <summary>
        /// "f2" always gives two decimals in the current culture, so 1.234 becomes "1.23".
        /// </summary>
        public void setCra(float cra)
        {
            this.cra = cra;
            sendCommand("cfg cra=" + cra.ToString("f2"));
        }


        public void setCrn(float crn)
        {
            this.crn = crn;
            sendCommand("cfg crn=" + crn.ToString("f2"));
        }

        public void setCrh(float crh)
        {
            this.crh = crh;
            sendCommand("cfg crh=" + crh.ToString("f2"));
        }

        public void setCurrent(float cra, float crn, float crh)
        {
            this.cra = cra;
            this.crn = crn;
            this.crh = crh;

            // All three currents go out in one cfg command, which uses a single round-robin turn.
            sendCommand("cfg cra=" + cra.ToString("f") + " crn=" + crn.ToString("f") + " crh=" + crh.ToString("f"));
        }

        public void setS1f(uint s1f)
        {
            this.s1f = s1f;
            sendCommand("cfg s1f=" + s1f.ToString("d"));
        }

        public void setS1r(uint s1r)
        {
            this.s1r = s1r;
            sendCommand("cfg s1r=" + s1r.ToString("d"));
        }

        public void setS2f(uint s2f)
        {
            this.s2f = s2f;
            sendCommand("cfg s2f=" + s2f.ToString("d"));
        }

        public void setS2r(uint s2r)
        {
            this.s2r = s2r;
            sendCommand("cfg s2r=" + s2r.ToString("d"));
        }

        public void setZeroMode(uint mode)
        {
            zmd = mode;
            sendCommand("cfg zmd=" + mode.ToString("d"));
        }

        public void setOsv(uint osv)
        {
            this.osv = osv;
            sendCommand("cfg osv=" + osv.ToString("d"));
        }

        public void setSnr(uint snr)
        {
            this.snr = snr;
            sendCommand("cfg snr=" + snr.ToString("d"));
        }

        public void setZeroSpeed(float speed)
        {
            zsd = speed;
            sendCommand("cfg zsd=" + speed.ToString("f"));
        }

        public void setSafePosition(int pos)
        {
            zsp = pos;
            sendCommand("cfg zsp=" + pos.ToString("d"));
        }

        public void setZeroParams(uint osv, uint snr, float zsd, int zsp)
        {
            this.osv = osv;
            this.snr = snr;
            this.zsd = zsd;
            this.zsp = zsp;

            // The four zero-search values go out in one cfg command and use one round-robin turn.
            sendCommand("cfg osv=" + osv.ToString("d") + " snr=" + snr.ToString("d") + " zsd=" + zsd.ToString("f") + " zsp=" + zsp.ToString("d"));
        }
    }


}
