/*
 * Serves an SD card from an image file, or from a host folder first turned into a FAT image. Each
 * command runs in two steps. DispatchCommand calls the matching Exchange method with tick true,
 * which sets Command and queues a reply in response. Each later ReadNextByte calls the same method
 * with tick false to hand out the next queued byte. Only block writes also take host bytes,
 * through ReceiveByte. Without an open file, every entry point returns 0xFF or does nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using App.Core;
using Decoding;

namespace Devices
{
    class ImageDevice : ISdCard
    {
        const int sectorSize = 512;
        /// <summary>
        /// Backs Command. It marks the exchange in progress and selects the Exchange method in
        /// ReadNextByte.
        /// </summary>
        SdCommand state;

        private byte[] csd = new byte[16];
        private byte[] OCR = new byte[4];
        /// <summary>
        /// One-sector buffer shared by block reads, which fill it from the file, and block writes,
        /// which fill it from host bytes.
        /// </summary>
        private byte[] data = new byte[sectorSize];

        string vhdpath;
        FileStream fs;
        /// <summary>
        /// Starts at 512 and is replaced by ExchangeSetBlockLength with the value the header packs
        /// to.
        /// </summary>
        int readLength;
        /// <summary>
        /// Next index to hand out from response. During a block write it counts received bytes
        /// instead.
        /// </summary>
        int readPointer;
        int writeSector;
        byte[] response;
        int lenOut;
        /// <summary>
        /// Set to 1 once a received sector has been handled. From then on, reads drain the status
        /// reply.
        /// </summary>
        int blockWritten;

        public SdCommand Command
        {
            get { return state; }
            set { state = value; }
        }
        public string ImagePath
        {
            get { return vhdpath; }
        }

        void BuildOcr()
        {
            // Ends with all four bytes 0xFF; ExchangeSendOcr sends them after a 0 byte.
            OCR = new byte[4];
            OCR[0] = 0xC0;
            OCR[0] = 0xFF;
            OCR[1] = 0xFF;
            OCR[2] = 0xFF;
            OCR[3] = 0xFF;
        }
        void BuildLegacyCsd()
        {
            // make cmd 9
            csd = new byte[16];
            csd[5] = 0x09;
            csd[4] = 0x50;
            csd[3] = 0x5B;
            if (fs != null)
            {
                int blocksize = sectorSize;
                int m = 4096;
                int sizemult = -1;
                long fsize = new FileInfo(vhdpath).Length;
                long mult;
                do
                {
                    mult = fsize / (blocksize);
                    mult /= (m * 1024);
                    if (mult != 0)
                    {
                        sizemult = (byte)mult;
                        break;
                    }
                    m >>= 1;
                } while (m >= 256);
                if (sizemult == -1)
                {
                    sizemult = 1;
                }
                int size = m << 6;
                csd[6] = (byte)((size >> 16) & 0x3);
                csd[7] = (byte)((size >> 8) & 0xFF);
                csd[8] = (byte)((size >> 0) & 0xC0);

                int size1 = (sizemult << 7);
                csd[9] = (byte)((size1 & 0x300) >> 8);
                csd[10] = (byte)((size1 & 0x080) >> 0);
                csd[15] = 0xFF;
            }
        }
        /// <summary>
        /// Only the capacity bytes depend on the image. They hold its length in whole 512-byte
        /// sectors, low byte first in csd[10..12], and only 22 bits are kept. For example, a 64 MiB
        /// image is 131072 sectors, giving 0x00, 0x00, 0x02. Without an open image those bytes stay
        /// 0.
        /// </summary>
        void BuildCsd()
        {
            csd = new byte[16];
            csd[0] = 0x40;
            csd[5] = 0x09;
            csd[4] = 0x50;
            csd[3] = 0x5B;
            if (fs != null)
            {
                long fsize = new FileInfo(vhdpath).Length;
                int size = (int)(fsize / sectorSize) ; // length in 512-sectors
                csd[10] = (byte)((size) & 0xFF);
                csd[11] = (byte)((size >> 8) & 0xFF);
                csd[12] = (byte)((size >> 16) & 0x3F);
                csd[15] = 0xFF;
            }
        }

        /// <summary>
        /// Afterwards fs is null, so every entry point stops. A folder-built image is deleted here
        /// because it was opened with DeleteOnClose.
        /// </summary>
        public void Close()
        {
            if (fs != null)
            {
                fs.Close();
                fs = null;
            }
        }

        /// <summary>
        /// If opening fails, a message box is shown and fs stays null. The object still exists, so
        /// SessionChannel counts it as attached, but it only ever answers 0xFF.
        /// </summary>
        public ImageDevice(string path)
        {
            // SdCommand.A is the value that sends SessionChannel back to reading headers.
            Command = SdCommand.A;
            vhdpath = path;
            fs = null;
            try
            {
                FileOptions options = FileOptions.None;
                if (Directory.Exists(path))
                {
                    // A host folder is served as the FAT volume built from it, in a temporary
                    // image that goes when the card closes.
                    vhdpath = Path.GetTempFileName();
                    new FatFormatter().WriteImage(path, vhdpath);
                    options = FileOptions.DeleteOnClose;
                }
                // The image is opened read-write so block writes reach the file, and
                // FileShare.ReadWrite lets other handles open it at the same time.
                fs = new FileStream(vhdpath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, options);
            }
            catch (Exception ee)
            {
                fs = null;
                MessageBox.Show(StringDecryptor.ImageOpenErrorMessage() + ee.Message);
                return;
            }
            // This runs after the open because BuildCsd reads the file length only when fs is set.
            BuildCsd();
            BuildOcr();
            data = new byte[sectorSize];
            // This must fit the longest reply: a block read queues 2 + 1 + 3 + 1 + 512 + 2 = 521
            // bytes.
            response = new byte[1536];
            readLength = sectorSize;
        }

        /// <summary>
        /// Each overload appends at lenOut. A tick path calls ResetResponse first so that each
        /// reply starts at index 0.
        /// </summary>
        void Respond(byte[] bytes, int count)
        {
            int i = 0;
            while (i < count)
            {
                response[lenOut++] = bytes[i++];
            }
        }
        void Respond(byte b0)
        {
            response[lenOut++] = b0;
        }
        void Respond(byte b0, byte b1)
        {
            response[lenOut++] = b0;
            response[lenOut++] = b1;
        }
        void Respond(byte b0, byte b1, byte b2)
        {
            response[lenOut++] = b0;
            response[lenOut++] = b1;
            response[lenOut++] = b2;
        }
        void Respond(byte b0, byte b1, byte b2, byte b3)
        {
            response[lenOut++] = b0;
            response[lenOut++] = b1;
            response[lenOut++] = b2;
            response[lenOut++] = b3;
        }
        void ResetResponse()
        {
            readPointer = 0;
            lenOut = 0;
        }
        /// <summary>
        /// Handing out the last queued byte sets Command back to SdCommand.A, which ends the exchange for
        /// SessionChannel.
        /// </summary>
        byte NextResponseByte()
        {
            // Once Command is SdCommand.A, ReadNextByte stops calling here, so readPointer does
            // not pass lenOut.
            byte b = response[readPointer++];
            if (readPointer == lenOut)
            {
                Command = SdCommand.A;
            }
            return b;
        }

        public byte ExchangeGoIdle(bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            // With tick true, this queues the reply and returns a byte that is not part of it.
            // Here eight FF then 01 are queued, and the ninth read ends the exchange. The other
            // Exchange methods follow this same pattern.
            if (tick)
            {
                Command = SdCommand.a;
                ResetResponse();
                for (int i = 0; i < 8; i++)
                {
                    Respond(0xff);
                }
                Respond(1);
                return 0xFF;
            }
            return NextResponseByte();
        }
        public byte ExchangeInit(bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.B;
                ResetResponse();
                for (int i = 0; i < 8; i++)
                {
                    Respond(0xff);
                }
                Respond(0);
                return 0xFF;
            }
            return NextResponseByte();
        }
        public byte ExchangeSendIfCond(PacketHeader header, bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.b;
                ResetResponse();
                for (int i = 0; i < 2; i++)
                {
                    Respond(0xff);
                }
                // When header.Pack() returns 426, five bytes 01 00 00 01 AA follow the two FF. Any
                // other argument gets the single byte 05.
                if (header.Pack() == 426)
                {
                    Respond(1);
                    Respond(0);
                    Respond(0);
                    Respond(1);
                    Respond(0xaa);
                }
                else
                {
                    Respond(5);
                }
                return 0xFF;
            }
            return NextResponseByte();
        }
        public byte ExchangeReadCsd(bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.C;
                ResetResponse();
                for (int i = 0; i < 8; i++)
                {
                    Respond(0xff);
                }
                // The 28-byte reply is eight FF, 00, FE, the 16 CSD bytes and two FF.
                Respond(0);
                Respond(0xfe);
                Respond(csd, 16);
                Respond(0xff);
                Respond(0xff);
                return 0xff;
            }
            return NextResponseByte();
        }
        public byte ExchangeStopTransmission(bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.D;
                ResetResponse();
                for (int i = 0; i < 8; i++)
                {
                    Respond(0xff);
                }
                Respond(0xfe);
                return 0;
            }
            return NextResponseByte();
        }
        public byte ExchangeAppCommand(bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.d;
                ResetResponse();
                for (int i = 0; i < 8; i++)
                {
                    Respond(0xff);
                }
                Respond(0);
                Respond(0);
                return 0;
            }
            return NextResponseByte();
        }
        public byte ExchangeSetBlockLength(PacketHeader header, bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.E;
                // The packed header argument is stored, and the reply is FF FF 00.
                readLength = (int)header.Pack();
                ResetResponse();
                for (int i = 0; i < 2; i++)
                {
                    Respond(0xff);
                }
                Respond(0);
                return 0xff;
            }
            return NextResponseByte();
        }
        public byte ExchangeReadBlock(PacketHeader header, bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.e;
                // The packed argument is a sector number: sector 3 reads file bytes 1536 to 2047.
                // The reply is FF FF 00 FF FF FF FE, the 512 bytes, then FF FF.
                fs.Seek(header.Pack() * (long)sectorSize, SeekOrigin.Begin);
                fs.Read(data, 0, sectorSize);
                ResetResponse();
                for (int i = 0; i < 2; i++)
                {
                    Respond(0xff);
                }
                Respond(0);
                Respond(0xff);
                Respond(0xff);
                Respond(0xff);
                Respond(0xfe);
                Respond(data, sectorSize);
                Respond(0xff);
                Respond(0xff);
                return 0;
            }
            return NextResponseByte();
        }
        /// <summary>
        /// A block write runs in three phases. The tick call stores the target sector and queues FF
        /// FF 00. Reading those out ends in SdCommand.A, which the tail of this method turns back into SdCommand.f
        /// with readPointer at 0, so SessionChannel keeps forwarding host bytes. Received bytes
        /// then fill data. Once the sector is written, blockWritten routes reads to the 05 (0D on a
        /// failed seek) FF FF FE reply, whose last byte ends the exchange.
        /// </summary>
        public byte ExchangeWriteBlock(PacketHeader header, bool tick, bool write, byte dat)
        {
            if (fs == null)
            {
                return 0xFF;
            }

            int i;
            if (tick)
            {
                Command = SdCommand.f;
                writeSector = (int)header.Pack();
                blockWritten = 0;
                ResetResponse();
                for (i = 0; i < 2; i++)
                {
                    Respond(0xff);
                }
                Respond(0);
                return 0;
            }

            if (blockWritten == 1)
            {
                return NextResponseByte();
            }

            if (write)
            {
                // The first received byte is not stored. The next 512 fill data[0..511], and the
                // two after that are only counted. The 515th byte, when readPointer reaches
                // sectorSize + 3, triggers the write.
                if (readPointer == 0)
                {
                    readPointer++;
                }
                else if (readPointer < sectorSize + 1)
                {
                    data[readPointer - 1] = dat;
                    readPointer++;
                }
                else
                {
                    readPointer++;
                    if (readPointer >= sectorSize + 3)
                    {
                        bool seekFailed = false;
                        try
                        {
                            // The long cast keeps the offset from overflowing: sector 4194304
                            // times 512 is 2^31, which does not fit in an int.
                            fs.Seek(writeSector * (long)sectorSize, SeekOrigin.Begin);
                        }
                        catch (Exception ee)
                        {
                            Console.WriteLine(StringDecryptor.ImageSeekErrorLog() + ee.Message);
                            seekFailed = true;
                        }

                        // Flushing before queuing the reply puts the sector in the file before the
                        // host sees 0x05. A read-only card takes the block and drops it; a failed
                        // seek writes nothing and answers 0x0D, the write error token.
                        if (!Emulator.sdCardReadOnly && !seekFailed)
                        {
                            fs.Write(data, 0, sectorSize);
                            fs.Flush();
                        }
                        ResetResponse();
                        Respond(seekFailed ? (byte)0x0D : (byte)0x05);
                        Respond(0xff);
                        Respond(0xff);
                        Respond(0xfe);
                        blockWritten = 1;
                        // Keeps ReadNextByte routed here so the blockWritten branch serves the
                        // four status bytes. The last of them sets SdCommand.A.
                        Command = SdCommand.f;
                    }
                }
                return 0;
            }

            byte b = NextResponseByte();
            if (Command == SdCommand.A)
            {
                readPointer = 0;
                Command = SdCommand.f;
            }
            return b;
        }
        public byte ExchangeReadOcr(bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.H;
                ResetResponse();
                for (int i = 0; i < 8; i++)
                {
                    Respond(0xff);
                }
                // Only 01 follows the eight FF. The OCR bytes themselves are sent by
                // ExchangeSendOcr.
                Respond(0x01);
                return 0xFF;
            }
            return NextResponseByte();
        }
        public byte ExchangeSendOcr(bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.h;
                ResetResponse();
                for (int i = 0; i < 8; i++)
                {
                    Respond(0xff);
                }
                Respond(0);
                Respond(OCR, 4);
                return 0;
            }
            return NextResponseByte();
        }
        public byte ExchangeSendStatus(bool tick)
        {
            if (fs == null)
            {
                return 0xFF;
            }
            if (tick)
            {
                Command = SdCommand.g;
                ResetResponse();
                for (int i = 0; i < 8; i++)
                {
                    Respond(0xff);
                }
                Respond(0x00);
                return 0xFF;
            }
            return NextResponseByte();
        }
        /// <summary>
        /// Starts the reply for one complete six-byte header. Commands not listed leave Command
        /// and any queued reply as they were.
        /// </summary>
        public void DispatchCommand(PacketHeader header)
        {
            // With no image, Command stays SdCommand.A from the constructor, so SessionChannel's
            // next NextByte gets 0xFF and goes back to reading headers.
            if (fs == null)
            {
                return;
            }

            switch (header.Command)
            {
                case SdCommand.a:
                    ExchangeGoIdle(true);
                    return;
                case SdCommand.B:
                    ExchangeInit(true);
                    return;
                case SdCommand.b:
                    ExchangeSendIfCond(header, true);
                    return;
                case SdCommand.C:
                    ExchangeReadCsd(true);
                    return;
                case SdCommand.D:
                    ExchangeStopTransmission(true);
                    return;
                case SdCommand.d:
                    ExchangeAppCommand(true);
                    return;
                case SdCommand.E:
                    ExchangeSetBlockLength(header, true);
                    return;
                case SdCommand.e:
                    ExchangeReadBlock(header, true);
                    return;
                case SdCommand.f:
                    ExchangeWriteBlock(header, true, false, 0);
                    break;
                case SdCommand.H:
                    ExchangeReadOcr(true);
                    break;
                case SdCommand.h:
                    ExchangeSendOcr(true);
                    break;
                case SdCommand.g:
                    ExchangeSendStatus(true);
                    break;
            }
        }
        public byte ReadNextByte()
        {
            if (fs == null)
            {
                return 0xFF;
            }

            switch (Command)
            {
                case SdCommand.a:
                    return ExchangeGoIdle(false);
                case SdCommand.B:
                    return ExchangeInit(false);
                case SdCommand.b:
                    // A null header is passed because the Exchange methods read header only when
                    // tick is true.
                    return ExchangeSendIfCond(null, false);
                case SdCommand.C:
                    return ExchangeReadCsd(false);
                case SdCommand.D:
                    return ExchangeStopTransmission(false);
                case SdCommand.d:
                    return ExchangeAppCommand(false);

                case SdCommand.E:
                    return ExchangeSetBlockLength(null, false);
                case SdCommand.e:
                    return ExchangeReadBlock(null, false);
                case SdCommand.f:
                    return ExchangeWriteBlock(null, false, false, 0);
                case SdCommand.H:
                    return ExchangeReadOcr(false);
                case SdCommand.h:
                    return ExchangeSendOcr(false);
                case SdCommand.g:
                    return ExchangeSendStatus(false);
            }
            // Any other Command, including SdCommand.A, yields 0xFF.
            return 0xff;
        }

        public void ReceiveByte(byte value)
        {

            if (fs == null)
            {
                return;
            }

            // Bytes that arrive outside a block write are dropped.
            if (Command == SdCommand.f)
                ExchangeWriteBlock(null, false, true, value);
        }
    }
}
