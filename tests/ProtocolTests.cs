/*
 * Feeds escaped frames byte by byte into the static parser through Receive, then reads back what
 * the program queued for slot NODE through getCommand. AdapterFrame and CanFrame build the byte
 * streams, and the SDO helpers wrap replies from the drive at node NODE. The constructor rebuilds
 * the slots, and Dispose clears the two static flags that tests change. Most tests call OpenCan
 * first, because heartbeats and polls only take effect once the adapter has reported CAN open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace VSMD.Tests
{
    /// <summary>
    /// Feeds what the adapter or a drive sends, byte by byte, to com_data_parse as the serial
    /// thread does, and reads back what the program queues for a node. vsmd_information's state is
    /// static, so every test stays in this one class, where xunit runs them one at a time.
    /// </summary>
    public class ProtocolTests : IDisposable
    {
        /// <summary>
        /// Every CAN ID here is derived from this node: replies use 0x580+5=0x585, requests 0x605,
        /// heartbeats 0x705.
        /// </summary>
        const int NODE = 5;

        public ProtocolTests()
        {
            // This runs before every test, because xunit builds a new instance of the class for
            // each one.
            vsmd_information.create_infos();
            // As Window_Loaded does when it binds a panel to each slot.
            for (int i = 0; i <= vsmd_information.DEV_SIZE; i++)
            {
                // The loop includes DEV_SIZE, so slot i carries NodeId i and Info points at the
                // slot for node 5.
                vsmd_information.get_info(i).NodeId = (byte)i;
            }
        }

        public void Dispose()
        {
            // Without this reset, a later test could start with CAN already open, and
            // DriveDiscovery's first heartbeat would then name the drive.
            vsmd_information.isCanOpened = false;
            vsmd_information.cmdMode = 0;
        }

        static vsmd_information Info
        {
            get { return vsmd_information.get_info(NODE); }
        }

        static void Receive(byte[] stream)
        {
            foreach (byte b in stream)
            {
                // The parser keeps its framing state between calls, so a frame only completes at
                // its 0xFE end byte.
                vsmd_information.com_data_parse(b);
            }
        }

        /// <summary>An adapter frame: payload, its BCC (flipped when badBcc), escaped.</summary>
        static byte[] AdapterFrame(bool badBcc, params byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 1];
            Buffer.BlockCopy(payload, 0, frame, 0, payload.Length);
            // With seed 0, the BCC of payload 10 01 is 0x11, which is the value CommandMode
            // expects in "10-01-11"; seed 1 makes the frame fail its check.
            frame[payload.Length] = CanData.bcc_checksum(payload, 0, payload.Length, (byte)(badBcc ? 1 : 0));
            // The escaping is what keeps inner bytes at or below 0x80, as Framing checks.
            return CanData.toSendData(frame, frame.Length);
        }

        static void OpenCan()
        {
            // An adapter reply 10 01 with a correct BCC is what sets isCanOpened.
            Receive(AdapterFrame(false, 0x10, 0x01));
        }

        static byte[] CanFrame(uint stdId, params byte[] data)
        {
            CanData cd = new CanData();
            cd.std_id = stdId;
            cd.data = data;
            return cd.getCmd();
        }

        static void Heartbeat(int node)
        {
            // Heartbeat COB-ID 0x700+node, with the single data byte 0x05.
            Receive(CanFrame((uint)(0x700 + node), 0x05));
        }

        static void SdoAnswer(byte command, ushort index, uint value)
        {
            // Layout: command byte, index little-endian, subindex 0, then the value little-endian
            // in bytes 4 to 7. For example, index 0x2023 goes out as 23 20.
            Receive(CanFrame(0x580 + NODE, command, (byte)index, (byte)(index >> 8), 0,
                (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24)));
        }

        static void SdoReply(ushort index, uint value)
        {
            // 0x43 is the CANopen expedited upload response that carries four data bytes.
            SdoAnswer(0x43, index, value);
        }

        static uint Bits(float f)
        {
            // Sends the raw IEEE bits, so 2.5f arrives as the uint 0x40200000.
            return BitConverter.ToUInt32(BitConverter.GetBytes(f), 0);
        }

        static List<CanData> Queued()
        {
            List<CanData> list = new List<CanData>();
            CanData cd;
            // Drains the queue, so a second call returns an empty list.
            while ((cd = Info.getCommand()) != null)
            {
                list.Add(cd);
            }
            return list;
        }

        static ushort SdoIndex(CanData cd)
        {
            return (ushort)(cd.data[1] | (cd.data[2] << 8));
        }

        [Fact]
        public void CanBringUp_AdapterReplyOpensCanOnlyWithRightBcc()
        {
            // The BCC is flipped, so the frame is dropped and CAN stays closed.
            Receive(AdapterFrame(true, 0x10, 0x01));
            Assert.False(vsmd_information.isCanOpened);

            OpenCan();
            Assert.True(vsmd_information.isCanOpened);
        }

        [Fact]
        public void DriveDiscovery_HeartbeatNamesTheDriveOnceCanIsOpen()
        {
            Heartbeat(NODE);
            Assert.Null(Info.devInfo);

            OpenCan();
            // Neither node 0 nor node 65 names any slot, as the loop checks across all of them.
            Heartbeat(0);
            Heartbeat(65);
            for (int i = 0; i <= vsmd_information.DEV_SIZE; i++)
            {
                Assert.Null(vsmd_information.get_info(i).devInfo);
            }

            Heartbeat(NODE);
            Assert.Equal("VSMD1X7", Info.devInfo);
        }

        [Fact]
        public void Framing_HighBytesAreEscapedAndArriveIntact()
        {
            OpenCan();
            // COB-ID 0x585 and the float 1234.5 (0x449A5000) both hold bytes of 0x80 and above.
            byte[] stream = CanFrame(0x580 + NODE, 0x43, 0x23, 0x20, 0, 0x00, 0x50, 0x9A, 0x44);
            Assert.Equal(0xFF, stream[0]);
            Assert.Equal(0xFE, stream[stream.Length - 1]);
            for (int i = 1; i < stream.Length - 1; i++)
            {
                // Bytes between the 0xFF start and the 0xFE end must all be escaped down to 0x80
                // or less.
                Assert.True(stream[i] <= 0x80, "unescaped byte " + stream[i].ToString("X2"));
            }

            Receive(stream);
            Assert.True(Info.flg_spd);
            Assert.Equal(1234.5f, Info.spd);
        }

        [Fact]
        public void ParameterLoad_ReadsEveryIndexInOrderAndEndsWithConfigured()
        {
            // The load must request these indexes in this order, with 0x2020 last, because its
            // reply marks the drive configured.
            ushort[] table = {
                0x1009, 0x100A, 0x200F, 0x2021, 0x2022, 0x2023, 0x2024, 0x2025, 0x2026, 0x2027, 0x2028, 0x2030, 0x2031,
                0x2032, 0x2033, 0x2034, 0x2035, 0x2036, 0x2037, 0x2038, 0x2039, 0x2040, 0x2041, 0x2042, 0x2043, 0x2044,
                0x2045, 0x2046, 0x2047, 0x2050, 0x2051, 0x2052, 0x2053, 0x2054, 0x2055, 0x2056, 0x2057, 0x2058, 0x2020,
            };
            OpenCan();
            // No live drive: nothing is read.
            Info.load_params();
            // No heartbeat has been seen yet, so load_params queues nothing.
            Info.load_params_process();
            Assert.Empty(Queued());

            Heartbeat(NODE);
            Info.load_params();
            // The five extra steps show that nothing is read after the last index, since the count
            // still equals the table length.
            for (int i = 0; i < table.Length + 5; i++)
            {
                Info.load_params_process();
            }
            List<CanData> sent = Queued();
            Assert.Equal(table.Length, sent.Count);
            for (int i = 0; i < table.Length; i++)
            {
                Assert.Equal(0x600u + NODE, sent[i].std_id);
                // 0x40 is the SDO upload request.
                Assert.Equal(0x40, sent[i].data[0]);
                Assert.Equal(table[i], SdoIndex(sent[i]));
            }

            Assert.False(Info.isCfg);
            SdoReply(0x2020, NODE);
            Assert.True(Info.isCfg);
        }

        [Fact]
        public void ParameterReplies_FillTheirFields()
        {
            OpenCan();
            SdoReply(0x2021, 24931);
            Assert.True(Info.flg_bdr);
            Assert.Equal(19u, Info.bdr);

            // 0xE9 is 11101001 in binary, and bits 0 to 5 give s1..s6 = 1,0,0,1,0,1.
            SdoReply(0x2033, 0xE9);
            Assert.True(Info.flg_s1);
            Assert.Equal(new uint[] { 1, 0, 0, 1, 0, 1 },
                new uint[] { Info.s1, Info.s2, Info.s3, Info.s4, Info.s5, Info.s6 });

            // Little-endian bytes 01 02 03 23 give v_ctrl 1, v_type 2 and v_mcs 3, and the top
            // byte 0x23 (35) gives CUR_MAX 3.5.
            SdoReply(0x200F, 0x23030201);
            Assert.Equal(1, Info.v_ctrl);
            Assert.Equal(2, Info.v_type);
            Assert.Equal(3, Info.v_mcs);
            Assert.Equal(3.5f, Info.CUR_MAX, 4);

            SdoReply(0x1009, 'E');
            Assert.Equal((byte)'E', Info.v_nmos);

            // Bytes 31 32 30 35 are the characters '1','2','0','5', which the test expects to read
            // as "1.2.05".
            SdoReply(0x100A, 0x35303231);
            Assert.Equal("1.2.05", Info.v_ver);
        }

        [Fact]
        public void ParameterAbort_ClearsTheFlagOnlyForUnsupportedObjectCodes()
        {
            OpenCan();
            SdoReply(0x2023, Bits(2.5f));
            Assert.True(Info.flg_spd);

            // 0x80 is an SDO abort. Abort code 0x08000000 leaves the flag set, and only 0x06020000
            // clears it.
            SdoAnswer(0x80, 0x2023, 0x08000000);
            Assert.True(Info.flg_spd);

            SdoAnswer(0x80, 0x2023, 0x06020000);
            Assert.False(Info.flg_spd);
        }

        [Fact]
        public void LiveStatus_PollsSpeedPositionStatusInTurnEvery50ms()
        {
            OpenCan();
            // With cmdMode 1, 150 ms of heart_beat_process calls must queue no poll.
            vsmd_information.cmdMode = 1;
            Heartbeat(NODE);
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 150)
            {
                Info.heart_beat_process();
                Thread.Sleep(1);
            }
            Assert.Empty(Queued());

            vsmd_information.cmdMode = 0;
            List<ushort> reads = new List<ushort>();
            List<long> times = new List<long>();
            sw.Restart();
            // The 1500 ms bound stops a missing poll from hanging the test.
            while (reads.Count < 3 && sw.ElapsedMilliseconds < 1500)
            {
                Info.heart_beat_process();
                foreach (CanData cd in Queued())
                {
                    reads.Add(SdoIndex(cd));
                    times.Add(sw.ElapsedMilliseconds);
                }
                Thread.Sleep(1);
            }
            Assert.Equal(new ushort[] { 0x2000, 0x2001, 0x2002 }, reads);
            // The 45 ms floor leaves slack under the 50 ms period for timer granularity.
            Assert.True(times[0] >= 45 && times[1] - times[0] >= 45 && times[2] - times[1] >= 45);

            SdoReply(0x2000, Bits(-12.5f));
            // The unchecked cast sends -2000 as its two's-complement bits.
            SdoReply(0x2001, unchecked((uint)-2000));
            SdoReply(0x2002, 0x2010);
            Assert.Equal(-12.5f, Info.curSpd);
            Assert.Equal(-2000, Info.curPos);
            Assert.Equal(0x2010u, Info.status);
        }

        [Fact]
        public void Watchdog_DropsTheDrive2sAfterItsLastHeartbeat()
        {
            OpenCan();
            Heartbeat(NODE);
            Thread.Sleep(1200);
            Heartbeat(NODE);
            // The check falls about 1.3 s after the second heartbeat, so the drive must still be
            // listed.
            Thread.Sleep(1300);
            Info.heart_beat_process();
            Assert.Equal("VSMD1X7", Info.devInfo);

            // By now about 2.2 s have passed since the last heartbeat, so the drive is dropped
            // even though more than 2 s passed since the first.
            Thread.Sleep(900);
            Info.heart_beat_process();
            Assert.Null(Info.devInfo);
        }

        [Fact]
        public void CommandMode_ShowsTheLastFrameThatPassedItsBcc()
        {
            // This works with CAN closed, since Dispose reset isCanOpened; resString shows the
            // frame as dashed hex, including its BCC.
            Receive(AdapterFrame(false, 0x10, 0x01));
            Assert.Equal("10-01-11", vsmd_information.resString);

            Receive(AdapterFrame(true, 0x10, 0x02));
            // The frame with the bad BCC leaves the previous string in place.
            Assert.Equal("10-01-11", vsmd_information.resString);
        }
    }
}
