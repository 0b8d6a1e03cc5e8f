/*
 * Tracks the state of up to 64 motor-driver nodes reached through one serial port that carries
 * CANopen-style frames, with one vsmd_information per node id held in a static table. Incoming
 * bytes go through com_data_parse, which rebuilds frames and hands them to on_message. That checks
 * the trailing check byte and routes CAN frames by node id to parse, which stores read replies
 * into the node's fields and sets or clears their paired flg_ flags. Outgoing traffic is queued:
 * sdo_read fills each node's cmdList and sendBroadcast fills a shared list. send_commands_process,
 * called repeatedly, sends the queued frames, then drives each node's status polling and parameter
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows;
using System.Security;
using System.Windows.Controls;



namespace VSMD
{
    /// <summary>
    /// One instance per node id. Instance fields hold that node's identity, configuration and live
    /// status, and static members hold the shared port, the receive parser and the node table.
    /// </summary>
    public class vsmd_information
    {
        /// <summary>
        /// Highest node id accepted by on_message. The table has DEV_SIZE + 1 slots, so ids 1 to 64
        /// index it directly; slot 0 is created but never reached from on_message.
        /// </summary>
        public const byte DEV_SIZE = 64;
        private const byte DSM_CMD_DEV = 0x01;
        private const byte DSM_CMD_STS = 0x02;
        private const byte DSM_CMD_GET_CFG = 0x03;
        private const byte DSM_CMD_GET_DEMO = 0x04;

        private const int COMM_MODE_RS232 = 0;
        private const int COMM_MODE_RS485 = 1;


        //XX DEV infomations 
        public byte NodeId { get; set; }
        /// <summary>
        /// Non-null while heartbeats keep arriving. parse sets it on the first heartbeat and
        /// heart_beat_process clears it when timer runs out; both polling processes do nothing
        /// while it is null.
        /// </summary>
        public string devInfo = null;
        /// <summary>
        /// Bytes 4 to 6 of the 0x200F reply. They stay 0xff until such a reply arrives or reset
        /// runs.
        /// </summary>
        public byte v_ctrl = 0xff;
        public byte v_type = 0xff;
        public byte v_mcs = 0xff;
        /// <summary>
        /// Numeric form of v_ver built from the four ASCII digits of the 0x100A reply; for example
        /// '1','2','0','5' gives 1205.
        /// </summary>
        public int v_version = 0;
        public byte v_nmos = 0;
        public float CUR_MAX = 0.0f;
        public string v_ver = "0.0.00";
        //XX Node Versio Control;
        public int snr_valid = 0;
        public int snr_o_valid = 0;
        public bool isCfg { get; set; }
        /// <summary>
        /// Restarted by every heartbeat; its timeout is what marks the node as gone.
        /// </summary>
        VsmdTimer timer = new VsmdTimer(2000000L);
        


        //XX Communication CMD
        public void sdo_read(ushort m_index, byte s_index)
        {
            // Builds a CANopen upload request: id 0x600 plus the node id, command byte 0x40, index
            // low byte first, then the sub-index and zero padding. For node 3 and index 0x2023
            // this is id 0x603 with data 40 23 20 00 00 00 00 00. The frame is only queued here;
            // send_commands_process sends it later.
            CanData cd = new CanData();
            cd.std_id = (0x0600 + ((uint)NodeId));
            cd.data = new byte[8];
            cd.data[0] = 0x40;
            cd.data[1] = (byte)(m_index & 0xff);
            cd.data[2] = (byte)((m_index >> 8) & 0xff);
            cd.data[3] = s_index;
            cd.data[4] = 0;
            cd.data[5] = 0;
            cd.data[6] = 0;
            cd.data[7] = 0;
            sendCommand(cd);
        }



        //XX CFG Message
        public uint bdr = 10;
        /// <summary>
        /// Each configuration value below is paired with a flg_ field. parse sets the flag true
        /// when a read reply for its index arrives, and false when the read is aborted with one of
        /// three listed codes; an abort leaves the value itself unchanged. bdr holds a position in
        /// the table parse uses, not the rate.
        /// </summary>
        public bool flg_bdr = false;

        public ushort cid = 1;
        public bool flg_cid = false;

        public uint mcs = 0x00;
        public bool flg_mcs = false;

        public float spd = 0;
        public bool flg_spd = false;

        public float acc = 0;
        public bool flg_acc = false;

        public float dec = 0;
        public bool flg_dec = false;

        public float cra = 0;
        public bool flg_cra = false;

        public float crn = 0;
        public bool flg_crn = false;

        public float crh = 0;
        public bool flg_crh = false;

        public uint s1f = 0x00;
        public bool flg_s1f = false;

        public uint s1r = 0x00;
        public bool flg_s1r = false;

        public uint s2f = 0x00;
        public bool flg_s2f = false;

        public uint s2r = 0x00;
        public bool flg_s2r = false;

        public uint s3f = 0x00;
        public bool flg_s3f = false;

        public uint s3r = 0x00;
        public bool flg_s3r = false;

        public uint s4f = 0x00;
        public bool flg_s4f = false;

        public uint s4r = 0x00;
        public bool flg_s4r = false;

        public uint s5f = 0x00;
        public bool flg_s5f = false;

        public uint s5r = 0x00;
        public bool flg_s5r = false;

        public uint s6f = 0x00;
        public bool flg_s6f = false;

        public uint s6r = 0x00;
        public bool flg_s6r = false;

        public uint s1 = 0x00;
        public bool flg_s1 = false;

        public uint s2 = 0x00;
        public bool flg_s2 = false;

        public uint s3 = 0x00;
        public bool flg_s3 = false;

        public uint s4 = 0x00;
        public bool flg_s4 = false;

        public uint s5 = 0x00;
        public bool flg_s5 = false;

        public uint s6 = 0x00;
        public bool flg_s6 = false;

        public uint pud = 0x00;
        public bool flg_pud = false;

        public int sml = 0;
        public bool flg_sml = false;

        public int spl = 0;
        public bool flg_spl = false;

        public uint res = 0;
        public bool flg_res = false;
        public uint pae = 0x00;
        public bool flg_pae = false;

        public uint zmd = 0x00;
        public bool flg_zmd = false;
        public uint zar = 0x00;
        public bool flg_zar = false;
        public uint osv = 0x00;
        public bool flg_osv = false;
        public uint snr = 0x00;
        public bool flg_snr = false;

        public float zsd = 0.0f;
        public bool flg_zsd = false;

        public int zsp = 0;
        public bool flg_zsp = false;

        public float zcr = 0.0f;
        public bool flg_zcr = false;

        public int sds = 0;
        public bool flg_sds = false;

        public uint msr = 0x00;
        public bool flg_msr = false;
        public uint msv = 0x00;
        public bool flg_msv = false;
        public uint psr = 0x00;
        public bool flg_psr = false;
        public uint psv = 0x00;
        public bool flg_psv = false;

        public uint emod = 0x00;
        public bool flg_emod = false;

        public uint elns = 1000;
        public bool flg_elns = false;

        public uint estp = 200;
        public bool flg_estp = false;

        public uint erty = 0x00;
        public bool flg_erty = false;

        public uint ez = 4;
        public bool flg_ez = false;

        public uint ewr = 0;
        public bool flg_ewr = false;


        public uint edir = 0;
        public bool flg_edir = false;

        public float eratio = 0;
        public bool flg_eratio = false;

        public float esds = 0;
        public bool flg_esds = false;

       





        //XX Current Infomation
        public uint dmd = 0;
        public uint dar = 0;
        /// <summary>
        /// Refreshed by heart_beat_process, which cycles reads of indices 0x2000, 0x2001 and 0x2002
        /// into curSpd, curPos and status.
        /// </summary>
        public float curSpd = 0.0f;
        public int curPos = 0;
        public uint status = 0;
        public int targetPos = 0;

        //XX DEMO INFO
        public int demo_size = 0;
        public bool flag_demo_upate = false;
        /// <summary>
        /// Sixteen fixed slots; clear_demo_node nulls them all and zeroes demo_size.
        /// </summary>
        public string[] demo_infos = new string[16];

        public void init_demo()
        {
            clear_demo_node();
        }

        public void clear_demo_node()
        {
            demo_size = 0;
            for (int i = 0; i < 16; i++)
            {
                demo_infos[i] = null;
            }
        }



        public void reset()
        {
            // Returns identity, the first groups of configuration and the live status to their
            // defaults. No flg_ flag is touched, and fields such as s4f to s6r, zar and the
            // encoder settings also keep their values until the next load.
            v_ctrl = 0xff;
            v_type = 0xff;
            v_mcs = 0xff;
            devInfo = null;
            bdr = 2400;
            cid = 1;
            mcs = 0x00;
            spd = 0;
            acc = 0;
            dec = 0;
            cra = 0;
            crn = 0;
            crh = 0;
            s1f = 0x00;
            s1r = 0x00;
            s2f = 0x00;
            s2r = 0x00;
            s3f = 0x00;
            s3r = 0x00;
            pae = 0x00;
            zmd = 0x00;
            osv = 0x00;
            snr = 0x00;
            zsd = 0.0f;
            zsp = 0;
            dmd = 0x00;
            dar = 0x00;
            curSpd = 0.0f;
            curPos = 0;
            status = 0;
            targetPos = 0;

            demo_size = 0;
        }

        /// <summary>
        /// One port shared by every node instance; all reads and writes for every node go through
        /// it.
        /// </summary>
        public static SerialPort comPort
        {
            get
            {
                return com_port;
            }
        }

        /// <summary>
        /// Status polling in heart_beat_process only starts a new cycle while this is 0.
        /// </summary>
        public static byte cmdMode = 0x00;
        /// <summary>
        /// Threshold for the receive escape scheme: any byte at or above it that is not 0xfe or
        /// 0xff marks that the next data byte had its high bit set.
        /// </summary>
        public static byte _VBYTE = 0x80;

        static void _sendCmd(byte [] cmd){
            // Writes only when the port is open; otherwise the frame is dropped without notice. A
            // write exception does not propagate: it sets statusString and statusMode 2. cmdString
            // and resString change only after a successful write.
            if (comPort.IsOpen)
            {
                try
                {
                    comPort.Write(cmd, 0, cmd.Length);
                    // resString is emptied for each sent frame.
                    cmdString = BitConverter.ToString(cmd);
                    resString = "";
                }
                catch
                {
                    statusString = "Failed to send to serial port.";
                    statusMode = 2;
                }
            }
           
        }

        /// <summary>
        /// Indexed by node id and filled by create_infos; entries are null until that runs.
        /// </summary>
        static vsmd_information[] infos = new vsmd_information[DEV_SIZE + 1];

        /// <summary>
        /// Set by a 0x10 frame whose second byte is 1. Until then on_message does not parse CAN
        /// frames.
        /// </summary>
        public static bool isCanOpened = false;


        public static int baudrate = 9600;
        private static SerialPort com_port = new SerialPort();

        private static VsmdTimer waitResTimer = new VsmdTimer(1000000L);

        /// <summary>
        /// Rebuilds frames from the byte stream. 0xff starts a frame, 0xfe ends it and dispatches
        /// it, and an escape byte restores the high bit of the next byte. For example, FF 01 80 7E
        /// 05 FE stores 01 FE 05 and calls on_message with size 3. State lives in static fields, so
        /// a frame may span several calls.
        /// </summary>
        public static void com_data_parse(byte data)
        {
           

            // 0xfe and 0xff are tested before the escape check because both are at or above
            // _VBYTE.
            if (data == 0xfe)
            {
                // An end byte with no frame in progress passes size 0, which on_message ignores.
                // After dispatch flg0xff is cleared, so bytes before the next 0xff are dropped.
                on_message(rxBuffer, rxBufferSize);
                flg0x80 = false;
                flg0xff = false;
                rxBufferSize = 0;
            }
            else if (data == 0xff)
            {
                rxBufferSize = 0;
                flg0x80 = false;
                flg0xff = true;
            }
            else if (data >= _VBYTE)
            {
                // Only the fact of an escape is kept, not the byte's value: 0x80 and 0x85 both
                // just set the flag.
                flg0x80 = true;
            }
            else
            {
                // Data bytes arriving before any start byte are ignored.
                if (flg0xff == true)
                {
                    // Bytes past the 1024-byte buffer are discarded, but the frame is still
                    // dispatched when its end byte arrives.
                    if (rxBufferSize < rxBuffer.Length)
                    {
                        if (flg0x80 == true)
                        {
                            // Puts back the high bit the sender moved into the escape byte; for
                            // example, 0x7E after an escape is stored as 0xFE.
                            rxBuffer[rxBufferSize] = (byte)(_VBYTE + data);
                            rxBufferSize++;
                            flg0x80 = false;
                        }
                        else
                        {
                            rxBuffer[rxBufferSize] = data;
                            rxBufferSize++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Frames waiting to be sent before any per-node command. Callers add to it under its lock
        /// through sendBroadcast.
        /// </summary>
        public static List<byte[]> broadcastList = new List<byte[]>();

     
        static byte[] rxBuffer = new byte[1024];
        static int rxBufferSize = 0;
        static bool flg0x80 = false;
        static bool flg0xff = false;
        /// <summary>
        /// Queues a raw frame; send_commands_process sends one such frame per call, ahead of all
        /// per-node commands.
        /// </summary>
        public static void sendBroadcast(byte[] bc){
            lock (broadcastList)
            {
                broadcastList.Add(bc);
            }
        }
        static int retryCnt = 0;
        public static int noResCnt = 0;
        public static int commMode { set; get; }
        public static string cmdString { set; get; }
        public static string statusString { set; get; }
        public static int statusMode { set; get; }
        public static string resString { set; get; }
        /// <summary>
        /// Overlays int, uint and float on the same four bytes, so a value assembled as uData can
        /// be read back as a signed integer or an IEEE float without conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi, Size = 4)]
        public struct TokenValue
        {
            [FieldOffset(0)]
            public int iData;

            [FieldOffset(0)]
            public uint uData;

            [FieldOffset(0)]
            public float fData;
        };

        /// <summary>
        /// Packs five 7-bit groups with data[0] highest. The four 7-bit shifts move data[0] up 28
        /// bits, so only its low 4 bits fit in the 32-bit result. For example, {0,0,0,1,0x7F} gives
        /// (1&lt;&lt;7)|0x7F = 255 as raw bits, then reinterpreted as a float.
        /// </summary>
        private float convertFloat(byte[] data)
        {
            TokenValue rx_value = new TokenValue();
            rx_value.uData = data[0];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[1];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[2];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[3];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[4];
            return rx_value.fData;
        }

        /// <summary>
        /// Same 7-bit packing as convertFloat, returned as the unsigned bit pattern.
        /// </summary>
        private uint convertUint(byte[] data)
        {
            TokenValue rx_value = new TokenValue();
            rx_value.uData = data[0];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[1];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[2];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[3];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[4];
            return rx_value.uData;

        }
        /// <summary>
        /// Same 7-bit packing, returned as the signed reading of the same 32 bits.
        /// </summary>
        private int convertInt(byte[] data)
        {
            TokenValue rx_value = new TokenValue();
            rx_value.uData = data[0];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[1];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[2];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[3];
            rx_value.uData = rx_value.uData << 7;
            rx_value.uData = rx_value.uData | data[4];
            return rx_value.iData;

        }

        public void parse(CanData canData)
        {
            // Takes the CANopen function code from bits 7 to 10 of the id. 0x700 plus a node gives
            // 0x0e (heartbeat) and 0x580 plus a node gives 0x0b (SDO reply); every other code is
            // ignored.
            byte id = (byte)((canData.std_id >> 7) & 0x0f);
            switch (id)
            {
                //XXX heart beat message 
                case 0x0e:
                    {
                        // Each heartbeat postpones the timeout that heart_beat_process uses to
                        // clear devInfo.
                        timer.restart();
                        if (devInfo == null)
                        {
                            devInfo = "VSMD1X7";
                        }
                        break;
                    }
                //XX RECV SDO
                case 0x0b: {
                        // Top three bits of the command byte: 2 for an upload reply such as 0x43
                        // or 0x4F, and 4 for an abort (0x80). Any other value is ignored.
                        byte sdo_type = (byte)((canData.data[0] >> 5) & 0x07);
                        // read 
                        if (sdo_type == 0x02) {
                            TokenValue tv = new TokenValue();
                            // Object index, sent low byte first, as sdo_read packs it.
                            ushort xIndex = (ushort)((canData.data[2] << 8) + canData.data[1]);
                            // Builds the 32-bit payload from data[4..7], lowest byte first; for
                            // example, 00 00 80 3F becomes 0x3F800000, which fData reads as 1.0f.
                            // Branches that read data[4] directly use only the first payload byte.
                            tv.uData = canData.data[7];
                            tv.uData = tv.uData << 8;
                            tv.uData = tv.uData + canData.data[6];
                            tv.uData = tv.uData << 8;
                            tv.uData = tv.uData + canData.data[5];
                            tv.uData = tv.uData << 8;
                            tv.uData = tv.uData + canData.data[4];
                            #region RECV
                            /* DEV Version info*/
                            if (xIndex == 0x200F)
                            {
                                {
                                    v_ctrl = canData.data[4];
                                    v_type = canData.data[5];
                                    v_mcs = canData.data[6];
                                    // The last payload byte counts in tenths, so 25 gives 2.5.
                                    CUR_MAX = canData.data[7] * 0.1f;


                                }
                            }
                            else if (xIndex == 0x1009)
                            {
                                v_nmos = canData.data[4];
                            }
                            else if (xIndex == 0x100A)
                            {
                                {
                                    // Each payload byte is taken as one character, giving the
                                    // pattern "a.b.cd"; for example, '1','2','0','5' gives
                                    // "1.2.05".
                                    v_ver = ((char)canData.data[4]).ToString();
                                    v_ver += ".";
                                    v_ver += ((char)canData.data[5]).ToString();
                                    v_ver += ".";
                                    v_ver += ((char)canData.data[6]).ToString();
                                    v_ver += ((char)canData.data[7]).ToString();
                                    v_version = (canData.data[4] - 48) * 1000 + (canData.data[5] - 48) * 100 + (canData.data[6] - 48) * 10 + (canData.data[7] - 48);
                                }
                            }
                            else if (xIndex == 0x2020)
                            {
                                flg_cid = true;
                                cid = canData.data[4];
                                isCfg = true;
                            }
                            else if (xIndex == 0x2021)
                            {
                                // The reply carries a raw register value. bdr becomes the position
                                // of the matching entry in this table.
                                uint[] bdrs= {
				                    //BDR2400,4800,6000,8000,9600,19200,20000,33333,33400,50000,57600,66667,100000,125000,150000,250000,333333,600000,800000,1000000,1000200
				                 1843506,1474866,1229106,921906,737586,368995,491826,307539,307523,368946,295218,246066,184626,147762,123186,61779,74034,37219,33107,24931,37170
                                };
                                flg_bdr = true;
                                // No two entries are equal, so at most one position matches. If
                                // none matches, flg_bdr is still set but bdr keeps its previous
                                // value.
                                for (uint i = 0; i < bdrs.Length; i++)
                                {
                                    if (bdrs[i] == tv.uData)
                                    {
                                        bdr = i;
                                    }
                                }
                               
                            }
                            else if (xIndex == 0x2022)
                            {
                                flg_mcs = true;
                                mcs = canData.data[4];
                            }
                            else if (xIndex == 0x2023)
                            {
                                flg_spd = true;
                                spd = tv.fData;

                            }
                            else if (xIndex == 0x2024)
                            {
                                flg_acc = true;
                                acc = tv.fData;
                            }
                            else if (xIndex == 0x2025)
                            {
                                flg_dec = true;
                                dec = tv.fData;
                            }
                            else if (xIndex == 0x2026)
                            {
                                flg_cra = true;
                                cra = tv.fData;
                            }
                            else if (xIndex == 0x2027)
                            {
                                flg_crn = true;
                                crn = tv.fData;

                            }
                            else if (xIndex == 0x2028)
                            {
                                flg_crh = true;
                                crh = tv.fData;
                            }
                            else if (xIndex == 0x2030)
                            {
                                // One reply fills four one-byte settings at once, and all four
                                // flags are set together.
                                flg_s1f = true;
                                flg_s1r = true;
                                flg_s2f = true;
                                flg_s2r = true;
                                s1f = canData.data[4];
                                s1r = canData.data[5];
                                s2f = canData.data[6];
                                s2r = canData.data[7];

                            }
                            else if (xIndex == 0x2031)
                            {
                                flg_s3f = true;
                                flg_s3r = true;
                                flg_s4f = true;
                                flg_s4r = true;
                                s3f = canData.data[4];
                                s3r = canData.data[5];
                                s4f = canData.data[6];
                                s4r = canData.data[7];

                            }
                            else if (xIndex == 0x2032)
                            {
                                flg_s5f = true;
                                flg_s5r = true;
                                flg_s6f = true;
                                flg_s6r = true;
                                s5f = canData.data[4];
                                s5r = canData.data[5];
                                s6f = canData.data[6];
                                s6r = canData.data[7];
                            }
                            else if (xIndex == 0x2033)
                            {
                                flg_s1 = true;
                                flg_s2 = true;
                                flg_s3 = true;
                                flg_s4 = true;
                                flg_s5 = true;
                                flg_s6 = true;
                                // Bits 0 to 5 of the first payload byte become s1 to s6; for
                                // example, 0x05 gives s1 = 1, s2 = 0 and s3 = 1.
                                s1 = (byte)(canData.data[4] & 1);
                                s2 = (byte)((canData.data[4] >> 1) & 1);
                                s3 = (byte)((canData.data[4] >> 2) & 1);
                                s4 = (byte)((canData.data[4] >> 3) & 1);
                                s5 = (byte)((canData.data[4] >> 4) & 1);
                                s6 = (byte)((canData.data[4] >> 5) & 1);

                            }
                            else if (xIndex == 0x2034)
                            {
                                flg_msr = true;
                                flg_msv = true;
                                flg_psr = true;
                                flg_psv = true;
                                msr = canData.data[4];
                                msv = canData.data[5];
                                psr = canData.data[6];
                                psv = canData.data[7];
                            }
                            else if (xIndex == 0x2035)
                            {
                                flg_pud = true;
                                pud = canData.data[4];
                            }
                            else if (xIndex == 0x2036)
                            {
                                flg_sml = true;
                                sml = tv.iData;
                            }
                            else if (xIndex == 0x2037)
                            {
                                flg_spl = true;
                                spl = tv.iData;
                            }
                            else if (xIndex == 0x2038)
                            {
                                flg_res = true;
                                res = tv.uData;
                            }
                            else if (xIndex == 0x2039)
                            {
                                flg_pae = true;
                                pae = canData.data[4];
                            }
                            else if (xIndex == 0x2040)
                            {
                                flg_zmd = true;
                                zmd = canData.data[4];
                            }
                            else if (xIndex == 0x2041)
                            {
                                flg_zar = true;
                                zar = canData.data[4];
                            }
                            else if (xIndex == 0x2042)
                            {
                                flg_osv = true;
                                osv = canData.data[4];
                            }
                            else if (xIndex == 0x2043)
                            {
                                flg_snr = true;
                                snr = canData.data[4];
                            }
                            else if (xIndex == 0x2044)
                            {
                                flg_zsd = true;
                                zsd = tv.fData;
                            }
                            else if (xIndex == 0x2045)
                            {
                                flg_zsp = true;
                                zsp = tv.iData;
                            }
                            else if (xIndex == 0x2046)
                            {
                                flg_zcr = true;
                                zcr = tv.fData;
                            }
                            else if (xIndex == 0x2047)
                            {
                                flg_sds = true;
                                sds = canData.data[4];
                            }
                            else if (xIndex == 0x2050)
                            {
                                flg_emod = true;
                                emod = canData.data[4];
                            }
                            else if (xIndex == 0x2051)
                            {
                                flg_elns = true;
                                // Only the low 16 bits are kept: 0x00012710 is stored as 0x2710,
                                // which is 10000.
                                elns = (ushort)tv.uData;
                            }
                            else if (xIndex == 0x2052)
                            {
                                flg_estp = true;
                                estp =(ushort) tv.uData;
                           }
                            else if (xIndex == 0x2053)
                            {
                                flg_erty = true;
                                erty = canData.data[4];
                            }
                            else if (xIndex == 0x2054)
                            {
                                flg_edir = true;
                                edir = canData.data[4];
                            }
                            else if (xIndex == 0x2055)
                            {
                                flg_ez = true;
                                ez = canData.data[4];
                            }
                            else if (xIndex == 0x2056)
                            {
                                flg_ewr = true;
                                ewr = canData.data[4];
                            }
                            else if (xIndex == 0x2057)
                            {
                                flg_eratio = true;
                                eratio = tv.fData;
                            }
                            else if (xIndex == 0x2058)
                            {
                                flg_esds = true;
                                esds = tv.fData;
                            }
                            else if (xIndex == 0x2000)
                            {
                                // Live-status replies produced by the polling in
                                // heart_beat_process; they have no flags.
                                curSpd = tv.fData;
                            }
                            else if (xIndex == 0x2001)
                            {
                                curPos = tv.iData;
                            }
                            else if (xIndex == 0x2002)
                            {
                                status = tv.uData;
                            }
                            #endregion
                        }
                        else if (sdo_type == 0x04)
                        {

                            // In an abort frame, bytes 4 to 7 carry the abort code, assembled
                            // lowest byte first.
                            ushort xIndex = (ushort)((canData.data[2] << 8) + canData.data[1]);
                            uint result = canData.data[7];
                            result = result << 8;
                            result = result + canData.data[6];
                            result = result << 8;
                            result = result + canData.data[5];
                            result = result << 8;
                            result = result + canData.data[4];
                            // Only these three codes clear a flag; any other abort code leaves
                            // every field and flag as it was.
                            switch (result)
                            {
                                case 0x06010001:
                                case 0x06020000:
                                case 0x06090011:

                                    {
                                        if (xIndex == 0x2020)
                                        {
                                            // Besides the flag, isCfg also falls back to false,
                                            // since only a successful 0x2020 reply sets it.
                                            flg_cid = false;
                                            isCfg =false;
                                        }
                                        else if (xIndex == 0x2021)
                                        {
                                            flg_bdr = false;
                                        }
                                        else if (xIndex == 0x2022)
                                        {
                                            flg_mcs = false;
                                        }
                                        else if (xIndex == 0x2023)
                                        {
                                            flg_spd = false;

                                        }
                                        else if (xIndex == 0x2024)
                                        {
                                            flg_acc = false;
                                        }
                                        else if (xIndex == 0x2025)
                                        {
                                            flg_dec = false;

                                        }
                                        else if (xIndex == 0x2026)
                                        {
                                            flg_cra = false;

                                        }
                                        else if (xIndex == 0x2027)
                                        {
                                            flg_crn = false;

                                        }
                                        else if (xIndex == 0x2028)
                                        {
                                            flg_crh = false;

                                        }
                                        else if (xIndex == 0x2030)
                                        {
                                            flg_s1f = false;
                                            flg_s1r = false;
                                            flg_s2f = false;
                                            flg_s2r = false;
                                        }
                                        else if (xIndex == 0x2031)
                                        {
                                            flg_s3f = false;
                                            flg_s3r = false;
                                            flg_s4f = false;
                                            flg_s4r = false;

                                        }
                                        else if (xIndex == 0x2032)
                                        {
                                            flg_s5f = false;
                                            flg_s5r = false;
                                            flg_s6f = false;
                                            flg_s6r = false;
                                        }
                                        else if (xIndex == 0x2033)
                                        {
                                            flg_s1 = false;
                                            flg_s2 = false;
                                            flg_s3 = false;
                                            flg_s4 = false;
                                            flg_s5 = false;
                                            flg_s6 = false;

                                        }
                                        else if (xIndex == 0x2034)
                                        {
                                            flg_msr = false;
                                            flg_msv = false;
                                            flg_psr = false;
                                            flg_psv = false;
                                        }
                                        else if (xIndex == 0x2035)
                                        {
                                            flg_pud = false;
                                        }
                                        else if (xIndex == 0x2036)
                                        {
                                            flg_sml = false;
                                        }
                                        else if (xIndex == 0x2037)
                                        {
                                            flg_spl = false;
                                        }
                                        else if (xIndex == 0x2038)
                                        {
                                            flg_res = false;
                                        }
                                        else if (xIndex == 0x2039)
                                        {
                                            flg_pae = false;
                                        }
                                        else if (xIndex == 0x2040)
                                        {
                                            flg_zmd = false;
                                        }
                                        else if (xIndex == 0x2041)
                                        {
                                            flg_zar = false;
                                        }
                                        else if (xIndex == 0x2042)
                                        {
                                            flg_osv = false;
                                        }
                                        else if (xIndex == 0x2043)
                                        {
                                            flg_snr = false;
                                        }
                                        else if (xIndex == 0x2044)
                                        {
                                            flg_zsd = false;

                                        }
                                        else if (xIndex == 0x2045)
                                        {
                                            flg_zsp = false;
                                        }
                                        else if (xIndex == 0x2046)
                                        {
                                            flg_zcr = false;
                                        }
                                        else if (xIndex == 0x2047)
                                        {
                                            flg_sds = false;
                                        }
                                        else if (xIndex == 0x2050)
                                        {
                                            flg_emod = false;
                                        }
                                        else if (xIndex == 0x2051)
                                        {
                                            flg_elns = false;
                                        }
                                        else if (xIndex == 0x2052)
                                        {
                                            flg_estp = false;
                                        }
                                        else if (xIndex == 0x2053)
                                        {
                                            flg_erty = false;
                                        }
                                        else if (xIndex == 0x2054)
                                        {
                                            flg_edir = false;
                                        }
                                        else if (xIndex == 0x2055)
                                        {
                                            flg_ez = false;
                                        }
                                        else if (xIndex == 0x2056)
                                        {
                                            flg_ewr = false;
                                        }
                                        else if (xIndex == 0x2057)
                                        {
                                            flg_eratio = false;
                                        }
                                        else if (xIndex == 0x2058)
                                        {
                                            flg_esds = false;
                                        }

                                    }
                                    break;
                            }
                        }

                    } 
                    break;
                     
            }
        }

        // process message from the com port
        public static void on_message(byte[] res, int size)
        {
            // A frame needs at least the check byte; empty dispatches from com_data_parse stop
            // here.
            if (size < 1)
            {
                return;
            }

            #region CHECK BCC
            // Checks the bytes before the last one against the trailing check byte, using
            // CanData.bcc_checksum. Any nonzero result drops the frame silently, before resString
            // is updated.
            byte bcc = CanData.bcc_checksum(res, 0, size - 1, res[size - 1]);
            if (bcc != 0)
            {
                return;
            }
            #endregion

            resString = BitConverter.ToString(res, 0, size);

            // First byte 0x00 or 0x01 marks a CAN frame; 0x10 marks a reply about the CAN link
            // itself. Other values are only recorded in resString.
            if (res[0] == 0x00 || res[0] == 0x01)
            {
                CanData cd = new CanData();
                // Until a 0x10 reply opens the link, the CanData object stays unparsed, so routing
                // below works on its default contents.
                if (isCanOpened)
                {
                    cd.parse(res, size);
                }

                if (cd != null)
                {

                    // Ids outside 1 to 64 are dropped, which keeps the table index in range.
                    if (cd.getNodeId() > 0 && cd.getNodeId() <= DEV_SIZE)
                    {
                        infos[cd.getNodeId()].parse(cd);
                    }

                }
                
            }
            else if (res[0] == 0x10)
            {
                if (res[1] == 1)
                {

                    isCanOpened = true;
                }
             
            }
        }

        /// <summary>
        /// Must run before frames arrive or send_commands_process starts, since both dereference
        /// table entries. It creates all 65 slots, including slot 0.
        /// </summary>
        public static void create_infos() {
            for (int i = 0; i <= DEV_SIZE; ++i)
            {
                infos[i] = new vsmd_information();
                infos[i].init_demo();
            }
        }

        /// <summary>
        /// No range check is done: an index outside 0 to 64 throws, and the entry is null if
        /// create_infos has not run.
        /// </summary>
        public static vsmd_information get_info(int index)
        {
            return infos[index]; 
        }

        /**********************************a heart beat process*************/
        VsmdTimer status_timer = new VsmdTimer(50000L);
        /// <summary>
        /// 0 means waiting to start a poll and 1 means waiting for status_timer; status_index picks
        /// which live value the next poll reads.
        /// </summary>
        private int status_state_step = 0;
        private ushort status_index = 0;
        public void heart_beat_process()
        {
            // Marks the node absent once heartbeats stop for a full timer period; this also halts
            // polling and loading.
            if (devInfo != null)
            {
                if (timer.isTimeout())
                {
                    devInfo = null;
                }
            }

            switch (status_state_step)
            {
                case 0:
                    {
                        // A poll cycle starts only while cmdMode is 0 and the node is present.
                        if (cmdMode == 0 && devInfo!=null)
                        {
                            status_timer.restart();

                            status_state_step++;

                        }
                    }
                    break;
                case 1:
                    {
                        if (status_timer.isTimeout())
                        {
                            // Reads 0x2000, 0x2001 and 0x2002 in turn, one per cycle, then wraps;
                            // status_index 2 reads 0x2002 and resets to 0. Returning to step 0
                            // allows at most one read per status_timer period.
                            sdo_read((ushort)(0x2000 + status_index), 0x00);
                            status_index++;
                            if (status_index >= 3)
                            {
                                status_index = 0;
                            }
                            status_state_step--;
                        }
                    }
                    break;
                
            }
        }

        /***********************
         * load config process**
         * *********************/
        private byte lp_index = 0;
     
        /// <summary>
        /// Starts a full parameter load; lp_index 0xff means no load is in progress.
        /// </summary>
        public void load_params()
        {
            lp_index = 0;
        }

        public void load_params_process()
        {
            // The 39 indices read by one load, one per call. 0x2020 comes last, so isCfg becomes
            // true only when the last reply arrives.
            ushort[] load_indexs = {
                                       0x1009, 0x100A, 0x200F, 0x2021, 0x2022, 0x2023, 0x2024, 0x2025, 0x2026, 0x2027, 0x2028, 0x2030, 0x2031,
                                       0x2032, 0x2033, 0x2034, 0x2035, 0x2036, 0x2037, 0x2038, 0x2039, 0x2040, 0x2041, 0x2042, 0x2043, 0x2044,
                                       0x2045, 0x2046, 0x2047,0x2050,0x2051,0x2052,0x2053,0x2054,0x2055,0x2056,0x2057,0x2058, 0x2020,
                                   };


            if (devInfo == null)
            {
                // If the node is not present, a pending load is cancelled, not kept waiting;
                // load_params must be called again after heartbeats resume.
                lp_index = 0xff;
            }
            else
            {
                if (lp_index != 0xff)
                {
                    sdo_read(load_indexs[lp_index], 0x00);
                    lp_index++;

                    // 0xff stays above the 39 positions, so it cannot be confused with a real
                    // index.
                    if (lp_index >= load_indexs.Length)
                    {
                        lp_index = 0xff;
                    }
                }
            }
        }

        public static void send_commands_process()
        {
            if (comPort.IsOpen)
            {
                byte[] cmd = null;
                CanData cd = null;

                // Broadcasts take priority: while any are queued, each call sends exactly one of
                // them and no node commands.
                if (broadcastList.Count > 0)
                {
                    lock (broadcastList)
                    {
                        cmd = broadcastList[0];
                        broadcastList.RemoveAt(0);
                        if (cmd != null)
                        {
                            _sendCmd(cmd);
                        }
                    }
                }
                else
                {
                    // With no broadcasts waiting, each node gives up at most one queued frame per
                    // call, in node-id order. Entries must already exist, since this loop does not
                    // check for null.
                    foreach (vsmd_information per in infos)
                    {

                        cd = per.getCommand();
                        if (cd != null)
                        {
                            cmd = cd.getCmd();
                            if (cmd != null)
                            {
                                _sendCmd(cmd);
                            }
                        }

                    }
                }
                
            }
            else
            {
                // With the port closed, nothing is dequeued; queued frames wait until the port is
                // open.
                cmdString = null;
                resString = "";
            }

            // Runs after sending, so frames that polling and loading queue now go out on a later
            // call.
            foreach (vsmd_information vs in infos) {
                if (vs != null)
                {
                    vs.heart_beat_process();
                    vs.load_params_process();
                }

            }
        }

        /// <summary>
        /// Per-node FIFO of frames waiting to be sent, shared between the callers of sendCommand
        /// and send_commands_process under its own lock.
        /// </summary>
        List<CanData> cmdList = new List<CanData>();
        public bool sendCommand(CanData cmd)
        {
            // Returns false only for a null frame, which is not queued; otherwise the frame joins
            // the end of the queue.
            bool retB = false;
             
            if (cmd != null)
            { 
                lock (cmdList)
                {
                    cmdList.Add(cmd);
                }
                retB = true;
            }

            return retB;
             
        }

        public CanData getCommand()
        {
            CanData cmd = null;
            // Removes and returns the oldest queued frame under the lock, or returns null when the
            // queue is empty.
            lock(cmdList){
                if (cmdList.Count > 0)
                {
                    if (cmdList.Count > 0)
                    {
                        cmd = cmdList[0];
                        cmdList.RemoveAt(0);
                    }
                }
            }

            return cmd;
        }

    }
}
