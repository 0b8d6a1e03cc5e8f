/*
 * Packs an identifier and payload into a delimited serial frame and reads one back. getCmd lays
 * out a zero byte, the big-endian 32-bit std_id, a length byte, the data and an XOR checksum, and
 * toSendData wraps that in 0xFF…0xFE and escapes bytes of 0x80 and above. parse reads std_id and
 * data back by fixed offsets and does no unescaping.
 */
using System;

namespace VSMD
{
    public class CanData
    {
        public UInt32 std_id =0;
        public byte[] data = null;
        public byte getNodeId()
        {
            // Keeps only the low 7 bits, so std_id 0x185 gives 0x05.
            return (byte)(this.std_id & 0x7F);
        }

        public byte[] getCmd() {
            byte[] cmd = new byte[15];
            int cmd_len = 0;

            cmd[0] = 0x00;
            cmd[1] = (byte)((this.std_id >> 24) & 0xFF);
            cmd[2] = (byte)((this.std_id >> 16) & 0xFF);
            cmd[3] = (byte)((this.std_id >> 8) & 0xFF);
            cmd[4] = (byte)((this.std_id) & 0xFF);
            cmd[5] = 0x00;

            if (this.data != null && this.data.Length > 0)
            {
                cmd[5] = (byte)(this.data.Length);
                Buffer.BlockCopy(this.data, 0, cmd, 6, this.data.Length);
            }
            // With 2 data bytes the checksum lands at index 8 and covers indexes 0–7.
            cmd_len = 6 + cmd[5];
            cmd[cmd_len] = CanData.bcc_checksum(cmd, 0, cmd_len, 0);
            cmd_len++;
            return CanData.toSendData(cmd, cmd_len);
        }

        public void parse(byte[] res, int size) {
            int i = 0;
            int len = 0;

            this.std_id = res[1];
            this.std_id <<= 8;
            this.std_id += res[2];
            this.std_id <<= 8;
            this.std_id += res[3];
            this.std_id <<= 8;
            this.std_id += res[4];

            len = res[5];

            // A zero length leaves data holding its previous array.
            if (len > 0) {
                this.data = new byte[len];
                for (i = 0;i<len;i++)
                {
                    this.data[i] = res[6 + i];
                }
            }

        }

        /// <summary>
        /// XOR of size bytes from start, seeded with seek; 0x12 and 0x34 with seek 0 give 0x26.
        /// </summary>
        public static byte bcc_checksum(byte[] data,int start,int size,byte seek)
        {
            byte res = seek;

            for(int i=0;i<size;i++)
            {
                res ^= data[start+i];
            }

            return res;
        }

        public static byte[] toSendData(byte[] sdata, int size)
        {
            byte[] stream = null;
            int size2 = 0;
            int i = 0;

            for (i = 0; i < size; i++)
            {
                if (sdata[i] >= 0x80)
                {
                    size2 += 2;
                }
                else
                {
                    size2++;
                }
            }

            // The counted size plus 2 for the 0xFF and 0xFE delimiters.
            stream = new byte[(size2 + 2)];

            stream[0] = 0xFF;

            size2 = 1;
            for (i = 0; i < size; i++)
            {
                // 0x85 becomes 0x80 0x05, so no escaped byte equals 0xFF or 0xFE.
                if (sdata[i] >= 0x80)
                {
                    stream[size2] = 0x80;
                    size2++;
                    stream[size2] = sdata[i];
                    stream[size2] -= 0x80;
                    size2++;
                }
                else {
                    stream[size2] = sdata[i];
                    size2++;
                }
            }

            stream[size2] = 0xFE;

            return stream;
        }
    }
}
