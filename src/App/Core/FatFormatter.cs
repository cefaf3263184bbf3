using System;
using System.Collections.Generic;
using System.IO;

namespace App.Core
{
    /// <summary>
    /// Builds a FAT32 layout in memory from pool sectors. sectorDictionary finds any sector by LBA,
    /// and fatSectors keeps the FAT sectors in order, so index i is FAT sector i. WriteImage runs
    /// the builders in turn.
    /// </summary>
    class FatFormatter
    {
        public const int SectorSize = 512;
        public const long MaxImageBytes = 0x400000000L;
        public const long SmallImageBytes = 0x2000000L;
        public const long UnitLength = 0x01L;
        public const int ClusterSectors = 64;

        Frame mbrSector;
        Frame bootRecordSector;
        Frame rootDirSector;

        List<FileEntry> files;
        int totalFiles;
        int totalDirs;

        Dictionary<int, Frame> sectorDictionary;
        List<Frame> fatSectors;

        SectorPool sectorPool;

        public FatFormatter()
        {
            sectorPool = new SectorPool();
            sectorDictionary = new Dictionary<int, Frame>();
            fatSectors = new List<Frame>();
        }

        /// <summary>
        /// Lays out the volume for folder (MBR, boot record, FAT, directories and file data) and
        /// writes it to imagePath as a card image as long as the partition.
        /// </summary>
        public void WriteImage(string folder, string imagePath)
        {
            files = ListFolder(folder);
            WriteMasterBootRecord();
            CreateRootDirectory();
            using (FileStream image = File.Create(imagePath))
            {
                // A sector's LBA is its allocation order, so the chunks in turn are the image.
                foreach (byte[] chunk in sectorPool.Chunks)
                {
                    image.Write(chunk, 0, chunk.Length);
                }
                image.SetLength((bootRecordSector.Lba + 0x02000000L) * SectorSize);
            }
        }

        /// <summary>
        /// A file or folder of the host tree being laid out.
        /// </summary>
        class FileEntry
        {
            public string fileName;
            public fattribute attribute;
            public List<FileEntry> files;
            public long fileSize;
            public FileAttributes hostAttributes;

            public FileEntry(string name, fattribute attribute)
            {
                this.fileName = name;
                this.attribute = attribute;
            }
        }

        /// <summary>
        /// Builds the FAT and returns the LBA of its first sector. The pool hands out sectors in
        /// sequence, so the whole FAT occupies consecutive LBAs.
        /// </summary>
        int CreateFat()
        {
            Int64 fatSectorCount = 256 * 1024; // 128 MiB of FAT

            Frame nsd = sectorPool.AllocateSector(true);
            sectorDictionary.Add(nsd.Lba, nsd);
            fatSectors.Add(nsd);
            byte[] data = nsd.Chunk;
            int s = nsd.Offset;
            // These fill the first two 32-bit FAT entries, which are reserved.
            data[s] = 0xF8;
            data[s + 1] = 0xff;
            data[s + 2] = 0xff;
            data[s + 3] = 0x0f;
            data[s + 4] = 0xff;
            data[s + 5] = 0xff;
            data[s + 6] = 0xff;
            data[s + 7] = 0x0f;

            // One sector is already allocated, so 262143 more make 262144, matching the
            // sectors-per-FAT value written in CreateBootRecord. At 512 bytes each, that is 128 MiB
            // of pool memory.
            fatSectorCount--;
            for (int i = 0; i < fatSectorCount; i++)
            {
                Frame nsd1 = sectorPool.AllocateSector(true);
                sectorDictionary.Add(nsd1.Lba, nsd1);
                fatSectors.Add(nsd1);
            }
            return nsd.Lba;
        }

        int CreateBootRecord()
        {
            Frame nsd = sectorPool.AllocateSector(true);
            sectorDictionary.Add(nsd.Lba, nsd);
            bootRecordSector = nsd;
            byte[] data = nsd.Chunk;
            int s = nsd.Offset;
            // Called right after this sector is allocated, so the FAT takes the LBAs just after
            // the boot sector.
            int fatLba = CreateFat();
            // bootsector and bpb
            data[s + 0] = 0xEB;
            data[s + 1] = 0x00;
            data[s + 2] = 0x90;
            data[s + 3] = 0x20;     // O E M N a m e
            data[s + 4] = 0x20;
            data[s + 5] = 0x20;
            data[s + 6] = 0x20;
            data[s + 7] = 0x20;
            data[s + 8] = 0x20;
            data[s + 9] = 0x20;
            data[s + 10] = 0x20;
            // Little-endian 0x0200 = 512.
            data[s + 11] = 0x00;     //  bytes per sec.
            data[s + 12] = 0x02;
            // 64 × 512 = 32 KiB per cluster.
            data[s + 13] = 0x40;     //  sec per clust.
            // The boot sector is the only reserved sector: the FAT follows it.
            data[s + 14] = 0x01;     //  reserved sec.
            data[s + 15] = 0x00;
            data[s + 16] = 0x01;     //  fat's
            data[s + 17] = 0x00;     //  root dirs.
            data[s + 17] = 0x00;

            data[s + 21] = 0xF8;     //  media type.

            data[s + 22] = 0x00;
            data[s + 23] = 0x00;
            data[s + 24] = 0x3F;
            data[s + 25] = 0x00;
            data[s + 26] = 0xFF;
            data[s + 27] = 0x00;
            data[s + 28] = 0x00;    //   hidden.
            data[s + 29] = 0x20;    //   hidden.
            data[s + 30] = 0x00;
            data[s + 31] = 0x00;
            // Total sectors, little-endian 0x02000000 = 33554432, which is 16 GiB at 512 bytes
            // each.
            data[s + 32] = 0x00;
            data[s + 33] = 0x00;
            data[s + 34] = 0x00;
            data[s + 35] = 0x02;
            // At 128 four-byte entries per sector, 262144 FAT sectors cover 33554432 clusters.
            long sectorsPerFat = 262144;
            data[s + 36] = (byte)((sectorsPerFat & 0xff));     //  sects per FAT
            data[s + 37] = (byte)((sectorsPerFat >> 8) & 0xff);
            data[s + 38] = (byte)((sectorsPerFat >> 16) & 0xff);
            data[s + 39] = (byte)((sectorsPerFat >> 24) & 0xff);
            data[s + 44] = (byte)((sectorsPerFat & 0xff));
            data[s + 45] = (byte)((sectorsPerFat >> 8) & 0xff);
            data[s + 46] = (byte)((sectorsPerFat >> 16) & 0xff);
            data[s + 47] = (byte)((sectorsPerFat >> 24) & 0xff);
            data[s + 44] = (byte)((sectorsPerFat & 0xff));
            data[s + 45] = (byte)((sectorsPerFat >> 8) & 0xff);
            data[s + 46] = (byte)((sectorsPerFat >> 16) & 0xff);
            data[s + 47] = (byte)((sectorsPerFat >> 24) & 0xff);

            // FAT32 extended fields: drive number 0x80, a reserved byte, signature 0x29 and four
            // serial bytes, then 11 label bytes and 8 type bytes.
            data[s + 64 + 0] = 0x80;
            data[s + 64 + 1] = 0x00;
            data[s + 64 + 2] = 0x29;
            data[s + 64 + 3] = 0x01;
            data[s + 64 + 4] = 0x23;
            data[s + 64 + 5] = 0x45;
            data[s + 64 + 6] = 0x67;
            data[s + 64 + 7] = 0x43;
            data[s + 64 + 8] = 0x53;
            data[s + 64 + 9] = 0x70;
            data[s + 64 + 10] = 0x65;
            data[s + 64 + 11] = 0x63;
            data[s + 64 + 12] = 0x74;
            data[s + 64 + 13] = 0x20;
            data[s + 64 + 14] = 0x43;
            data[s + 64 + 15] = 0x41;
            data[s + 64 + 16] = 0x52;
            data[s + 64 + 17] = 0x44;
            data[s + 64 + 18] = 0x46;
            data[s + 64 + 19] = 0x41;
            data[s + 64 + 20] = 0x54;
            data[s + 64 + 21] = 0x33;
            data[s + 64 + 22] = 0x32;
            data[s + 64 + 23] = 0x20;
            data[s + 64 + 24] = 0x20;
            data[s + 64 + 25] = 0x20;

            // The boot sector signature is required at offsets 510 and 511.
            data[s + 510] = 0x55;
            data[s + 511] = 0xAA;
            return nsd.Lba;
        }

        /// <summary>
        /// Allocated first, so the MBR takes LBA 0 when the pool is fresh. CreateBootRecord then
        /// places the boot sector and the FAT after it.
        /// </summary>
        public void WriteMasterBootRecord()
        {
            Frame nsd = sectorPool.AllocateSector(true);
            sectorDictionary.Add(nsd.Lba, nsd);
            mbrSector = nsd;
            byte[] data = nsd.Chunk;
            int s = nsd.Offset;
            // Partition entry 1 at offset 446: status, start CHS, type, end CHS, then start LBA.
            data[s + 446 + 0] = 0x00;
            data[s + 446 + 1] = 0x82;
            data[s + 446 + 2] = 0x03;
            data[s + 446 + 3] = 0x00;

            data[s + 446 + 4] = 0x0C;  // 0x0c - ibm fat32 lba
            data[s + 446 + 5] = 0xFE;  // high-head
            data[s + 446 + 6] = 0xff;  // high-cyl (6:15)
            data[s + 446 + 7] = 0xff;  // high-sect (0:5)

            int bootRecordLba = CreateBootRecord();
            data[s + 446 + 8] = (byte)((bootRecordLba & 0xff));  // low sector in dword
            data[s + 446 + 9] = (byte)((bootRecordLba >> 8) & 0xff);
            data[s + 446 + 10] = (byte)((bootRecordLba >> 16) & 0xff);
            data[s + 446 + 11] = (byte)((bootRecordLba >> 24) & 0xff);

            data[s + 446 + 12] = 0x00;  // sectors in dword, as the boot record's total
            data[s + 446 + 13] = 0x00;
            data[s + 446 + 14] = 0x00;
            data[s + 446 + 15] = 0x02;
            data[s + 510] = 0x55; // MBR signature
            data[s + 511] = 0xAA; // MBR signature
        }

        /// <summary>
        /// Walks dir recursively, putting subdirectories before files in each list and counting
        /// each into totalDirs or totalFiles. Only files get a size and attributes.
        /// </summary>
        List<FileEntry> ListFolder(string dir)
        {
            List<FileEntry> nf = new List<FileEntry>(32);
            string[] files1 = Directory.GetDirectories(dir);
            foreach (string f in files1)
            {
                FileEntry rd = new FileEntry(f, fattribute.subdirectory);
                rd.files = ListFolder(f);
                nf.Add(rd);
                totalDirs++;
            }
            files1 = Directory.GetFiles(dir);
            foreach (string f in files1)
            {
                FileEntry fi = new FileEntry(f, fattribute.normal);
                FileInfo fdir = new FileInfo(f);
                fi.fileSize = fdir.Length;
                fi.hostAttributes = fdir.Attributes;
                nf.Add(fi);
                totalFiles++;
            }
            return nf;
        }

        /// <summary>
        /// A directory sector holds 512 / 32 = 16 entries. A slot counts as free while its first
        /// byte is 0; a full sector moves the search on to the next sector of the cluster, and a
        /// full cluster to the directory's next cluster.
        /// </summary>
        Frame FindFreeEntry(Frame s, out int index)
        {
            int entriesPerSector = SectorSize / 32;
            int si = s.Lba;
            while (true)
            {
                Frame ns;
                sectorDictionary.TryGetValue(si, out ns);
                byte[] data = ns.Chunk;
                int s1 = ns.Offset;
                for (int i = 0; i < entriesPerSector; i++)
                {
                    if (data[s1 + i * 32] == 0)
                    {
                        index = i;
                        return ns;
                    }
                }
                si++;
                // A full cluster goes on in the directory's next cluster, one chained on here when
                // the FAT ends the chain.
                if ((si - fatSectors[0].Lba - fatSectors.Count) % ClusterSectors == 0)
                {
                    int c = ClusterOf(ns);
                    Frame fat = fatSectors[c / 128];
                    int next = BitConverter.ToInt32(fat.Chunk, fat.Offset + c % 128 * 4);
                    if (next == -1)
                    {
                        next = ClusterOf(AllocateCluster());
                        SetFatEntry(c, next);
                    }
                    si = fatSectors[0].Lba + fatSectors.Count + (next - 2) * ClusterSectors;
                }
            }
        }

        /// <summary>
        /// Blanking the 11 name bytes to spaces also marks the slot as used for FindFreeEntry,
        /// since its first byte is no longer 0. The other 21 bytes are zero apart from entry byte
        /// 13.
        /// </summary>
        void BlankEntry(Frame sm, int index)
        {
            byte[] mdata = sm.Chunk;
            int s = sm.Offset;

            int dirOff = index * 32;
            for (int i = 0; i < 11; i++)
                mdata[s + dirOff + i] = (byte)' ';
            mdata[s + dirOff + 11 + 0] = 0;
            mdata[s + dirOff + 11 + 1] = 0;
            mdata[s + dirOff + 11 + 2] = 32;
            mdata[s + dirOff + 11 + 3] = 0;
            mdata[s + dirOff + 11 + 4] = 0;
            mdata[s + dirOff + 11 + 5] = 0;
            mdata[s + dirOff + 11 + 6] = 0;
            mdata[s + dirOff + 11 + 7] = 0;
            mdata[s + dirOff + 11 + 8] = 0;
            mdata[s + dirOff + 11 + 9] = 0;
            mdata[s + dirOff + 11 + 10] = 0;
            mdata[s + dirOff + 11 + 11] = 0;
            mdata[s + dirOff + 11 + 12] = 0;
            mdata[s + dirOff + 11 + 13] = 0;
            mdata[s + dirOff + 11 + 14] = 0;
            mdata[s + dirOff + 11 + 15] = 0;
            mdata[s + dirOff + 11 + 16] = 0;
            mdata[s + dirOff + 11 + 17] = 0;
            mdata[s + dirOff + 11 + 18] = 0;
            mdata[s + dirOff + 11 + 19] = 0;
            mdata[s + dirOff + 11 + 20] = 0;
        }

        void AddFilesIntoDirectorySectors(Frame s, List<FileEntry> flist)
        {
            foreach (FileEntry f in flist)
            {
                string name = f.fileName;
                int index = -1;
                Frame ns = FindFreeEntry(s, out index);
                string n = Path.GetFileNameWithoutExtension(name).ToUpperInvariant();
                string ext = Path.GetExtension(name).TrimStart('.').ToUpperInvariant();
                BlankEntry(ns, index);
                byte[] sdata = ns.Chunk;
                int s1 = ns.Offset;
                int dirOff = index * 32;
                // Base names over 8 characters keep the blank name rather than being shortened.
                // Each character is cut to its low byte.
                int l = n.Length;
                if (l > 8)
                    l = 0;
                for (int i = 0; i < l; i++)
                    sdata[s1 + dirOff + i] = (byte)(n[i]);
                l = ext.Length;
                if (l > 3)
                    l = 0;
                for (int i = 0; i < l; i++)
                    sdata[s1 + dirOff + 8 + i] = (byte)(ext[i]);

                int cluster = 0;
                if (f.attribute == fattribute.subdirectory)
                {
                    Frame sub = AllocateCluster();
                    cluster = ClusterOf(sub);
                    BlankEntry(sub, 0);
                    sub.Chunk[sub.Offset] = (byte)'.';
                    SetEntry(sub, 0, fattribute.subdirectory, cluster, 0);
                    BlankEntry(sub, 1);
                    sub.Chunk[sub.Offset + 32] = sub.Chunk[sub.Offset + 33] = (byte)'.';
                    // The root directory is cluster 0 to "..".
                    SetEntry(sub, 1, fattribute.subdirectory, s == rootDirSector ? 0 : ClusterOf(s), 0);
                    AddFilesIntoDirectorySectors(sub, f.files);
                }
                else
                {
                    cluster = AddFileData(f.fileName);
                }
                SetEntry(ns, index, f.attribute, cluster, f.fileSize);
            }
        }

        /// <summary>
        /// Sets an entry's attribute, first cluster (high word at 20, low word at 26) and size.
        /// </summary>
        void SetEntry(Frame ns, int index, fattribute attribute, int cluster, long size)
        {
            byte[] sdata = ns.Chunk;
            int e = ns.Offset + index * 32;
            sdata[e + 11] = (byte)attribute;
            sdata[e + 20] = (byte)((cluster >> 16) & 0xff);
            sdata[e + 21] = (byte)((cluster >> 24) & 0xff);
            sdata[e + 26] = (byte)(cluster & 0xff);
            sdata[e + 27] = (byte)((cluster >> 8) & 0xff);
            sdata[e + 28] = (byte)(size & 0xff);
            sdata[e + 29] = (byte)((size >> 8) & 0xff);
            sdata[e + 30] = (byte)((size >> 16) & 0xff);
            sdata[e + 31] = (byte)((size >> 24) & 0xff);
        }

        /// <summary>
        /// Takes the next cluster's sectors from the pool and marks it end-of-chain; returns its
        /// first sector.
        /// </summary>
        Frame AllocateCluster()
        {
            Frame first = null;
            for (int i = 0; i < ClusterSectors; i++)
            {
                Frame nsd = sectorPool.AllocateSector(true);
                sectorDictionary.Add(nsd.Lba, nsd);
                if (first == null)
                    first = nsd;
            }
            SetFatEntry(ClusterOf(first), -1);
            return first;
        }

        /// <summary>
        /// Cluster 2 is the first sector after the FAT.
        /// </summary>
        int ClusterOf(Frame ns)
        {
            return (ns.Lba - fatSectors[0].Lba - fatSectors.Count) / ClusterSectors + 2;
        }

        /// <summary>
        /// Copies a host file into consecutive clusters chained in the FAT; returns the first
        /// cluster, 0 for an empty file.
        /// </summary>
        int AddFileData(string name)
        {
            byte[] bytes = File.ReadAllBytes(name);
            int first = 0;
            int lba = 0;
            for (int i = 0; i < bytes.Length; i += SectorSize)
            {
                if (i % (ClusterSectors * SectorSize) == 0)
                {
                    Frame c = AllocateCluster();
                    if (first == 0)
                        first = ClusterOf(c);
                    else
                        SetFatEntry(ClusterOf(c) - 1, ClusterOf(c));
                    lba = c.Lba;
                }
                Frame ns = sectorDictionary[lba++];
                Array.Copy(bytes, i, ns.Chunk, ns.Offset, Math.Min(SectorSize, bytes.Length - i));
            }
            return first;
        }

        /// <summary>
        /// cluster is a FAT entry index, and 128 indexes per sector select the sector in
        /// fatSectors. For example, cluster 300 gives sector 2, entry 44 at bytes 176..179. The
        /// four bytes become FF FF FF FF, an end-of-chain value, or nextCluster when it is above 0.
        /// </summary>
        void SetFatEntry(int cluster, int nextCluster)
        {
            int entriesPerSector = 128;

            // for each sector in the FAT partition we need to update four bytes 
            // with the lba data
            int dsect = cluster / entriesPerSector;
            int doff = (cluster - dsect * entriesPerSector) * 4;
            Frame ns = fatSectors[dsect];
            byte[] sdata = ns.Chunk;
            int s = ns.Offset;
            sdata[s + doff + 0] = 0xff;
            sdata[s + doff + 1] = 0xff;
            sdata[s + doff + 2] = 0xff;
            sdata[s + doff + 3] = 0xff;
            if (nextCluster > 0)
            {
                sdata[s + doff + 0] = (byte)(nextCluster & 0xff);
                sdata[s + doff + 1] = (byte)((nextCluster >> 8) & 0xff);
                sdata[s + doff + 2] = (byte)((nextCluster >> 16) & 0xff);
                sdata[s + doff + 3] = (byte)((nextCluster >> 24) & 0x0F);
            }
        }

        /// <summary>
        /// Needs bootRecordSector from CreateBootRecord and files from ListFolder. The root
        /// directory takes the first cluster after the FAT, which the boot record names as the root
        /// cluster, before the file entries go in.
        /// </summary>
        void CreateRootDirectory()
        {
            Frame nsd = AllocateCluster();
            rootDirSector = nsd;
            int cluster = ClusterOf(nsd);
            int sector = bootRecordSector.Offset;

            byte[] sdata = bootRecordSector.Chunk;

            sdata[sector + 44] = (byte)((cluster) & 0xff);  // root cluster in dword
            sdata[sector + 45] = (byte)((cluster >> 8) & 0xff);
            sdata[sector + 46] = (byte)((cluster >> 16) & 0xff);
            sdata[sector + 47] = (byte)((cluster >> 24) & 0xff);
            AddFilesIntoDirectorySectors(nsd, files);
        }
    }
}
