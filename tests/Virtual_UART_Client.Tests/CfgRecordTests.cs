/*
 * Checks that tCFG decodes raw little-endian bytes: known values are placed at set offsets in a
 * buffer, copied into the struct, and compared field by field.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace Virtual_UART_Client.Tests
{
    public class CfgRecordTests
    {
        /// <summary>
        /// The 65 bytes behind the device's 0xAD 0x7F header, decoded as ReceiveIndication does.
        /// </summary>
        [Fact]
        public void RecordBytesLandInTheirFields()
        {
            // Only the first 65 bytes are read into the struct; unset bytes stay zero.
            byte[] rxbuf = new byte[80];
            rxbuf[1] = 0x34; rxbuf[2] = 0x12;      // tadj
            // Bytes FE FF read as 0xFFFE, which the test expects back as -2.
            rxbuf[44] = 0xFE; rxbuf[45] = 0xFF;    // bb45.th
            rxbuf[61] = 0xA3; rxbuf[62] = 0x00;    // sn.sno
            rxbuf[63] = 0x07;                      // sn.lot
            rxbuf[64] = 0x5A;                      // flag

            // Pinning stops the array from moving while its address is read.
            GCHandle pinnedPacket = GCHandle.Alloc(rxbuf, GCHandleType.Pinned);
            tCFG CFG = (tCFG)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(tCFG));
            pinnedPacket.Free();

            Assert.Equal(65, Marshal.SizeOf(CFG));
            Assert.Equal(0x1234, CFG.tadj);
            Assert.Equal(-2, CFG.bb45.th);
            Assert.Equal(0x00A3, CFG.sn.sno);
            Assert.Equal(0x07, CFG.sn.lot);
            Assert.Equal(0x5A, CFG.flag);
        }
    }
}
