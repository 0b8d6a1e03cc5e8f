using System.Reflection;
using System.Threading;
using Xunit;

namespace VSMD.Tests
{
    /// <summary>
    /// VsmdInfo's serial path: replies go to dataParse as the port's event does, and the
    /// background thread or sendCommandsProcess takes the queued commands. Its state is static,
    /// so these tests stay in one class.
    /// </summary>
    public class VsmdInfoTests
    {
        /// <summary>0xFF, cid, type, payload, the BCC as high bit and low seven bits, 0xFE.</summary>
        static void Receive(byte cid, byte type, params byte[] payload)
        {
            byte bcc = (byte)(cid ^ type);
            foreach (byte b in payload)
            {
                bcc ^= b;
            }
            VsmdInfo.dataParse(0xFF);
            VsmdInfo.dataParse(cid);
            VsmdInfo.dataParse(type);
            foreach (byte b in payload)
            {
                VsmdInfo.dataParse(b);
            }
            VsmdInfo.dataParse((byte)(bcc >> 7));
            VsmdInfo.dataParse((byte)(bcc & 0x7F));
            VsmdInfo.dataParse(0xFE);
        }

        [Fact]
        public void SerialThread_ParsesTheRepliesThatArrive()
        {
            VsmdInfo drive = new VsmdInfo(9);
            VsmdInfo.addVsmdInfo(drive);
            VsmdInfo.initSerialPort();
            try
            {
                Receive(9, 0x01, (byte)'V', (byte)'S');
                for (int i = 0; i < 100 && drive.devInfo == null; i++)
                {
                    Thread.Sleep(10);
                }
                Assert.Equal("VS", drive.devInfo);
            }
            finally
            {
                // The class has no stop; the test ends its spinning thread itself.
                typeof(VsmdInfo).GetProperty("isSerialPortThreadRunning", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                ((Thread)typeof(VsmdInfo).GetField("serialPortThread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Join();
            }
        }

        [Fact]
        public void SetCid_GoesOutUnderTheOldCid()
        {
            VsmdInfo drive = new VsmdInfo(3);
            VsmdInfo.addVsmdInfo(drive);
            drive.setCid(7);

            // Until the change is sent, the controller still answers as 3.
            Receive(3, 0x01, (byte)'A');
            VsmdInfo.responseProcess();
            Assert.Equal("A", drive.devInfo);

            for (int i = 0; i < 8; i++)
            {
                VsmdInfo.sendCommandsProcess();
            }
            Assert.Equal(7u, drive.cid);
        }
    }
}
