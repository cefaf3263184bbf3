/*
 * Hands out 512-byte sectors cut one after another from 4 MiB chunks and numbers each from
 * SectorCounter, so a sector's LBA is its allocation order and the Chunks list read in order is
 * the whole layout. Each chunk holds 4194304 / 512 = 8192 sectors. A new chunk is started as soon
 * as the current one is full, so CurrentChunk always has room for the next sector.
 */
using System.Collections.Generic;

namespace App.Core
{
	public class SectorPool
    {
        public const int SectorBytes = 512;
        public const int ChunkSize = 4* 1024 * 1024;
        
        public int SectorCounter;
        public List<byte[]> Chunks;
        public byte[] CurrentChunk;
        public int ChunkOffset;

        // auto create sectors,
        // work out lba on the fly
        // block 0 lba 0
        public SectorPool()
        {
            Chunks = new List<byte[]>();
            CurrentChunk = new byte[ChunkSize];
            Chunks.Add(CurrentChunk);
            ChunkOffset = 0;
        }
        /// <summary>
        /// Advances the same counter AllocateSector uses, so each call consumes an LBA that no
        /// sector in Chunks receives.
        /// </summary>
        public int NextSectorNumber() // working out the lba sector
        {
            return SectorCounter++;
        }
        // lba sector
        public Frame AllocateSector(bool fill = true)
        {
            Frame ns = new Frame();
            ns.Chunk = CurrentChunk;
            ns.Offset = ChunkOffset;
            ns.Lba = SectorCounter++;
            ChunkOffset += SectorBytes;
            if (ChunkOffset >= ChunkSize) // 4.*1024*1024
            {
                ChunkOffset = 0;
                CurrentChunk = new byte[ChunkSize];// 4.*1024*1024
                Chunks.Add(CurrentChunk);
            }
            if (fill)
            {
                int o = ns.Offset;
                byte[] s = ns.Chunk;
                for (int i = 0; i < SectorBytes; i++)
                {
                    s[i + o] = 0;
                }
            }
            return ns;
        }
    }
}
