/*
 * Hands out a fixed table of text fragments as strings, each decoded on demand from one shared
 * UTF-8 byte array and then cached. Each TextN accessor first reads slot N of CachedStrings. Only
 * when that slot is still null does it call DecodeString with N, its byte offset and its byte
 * length. DecodeString decodes that slice, stores the string in slot N and returns it, so later
 * calls to the same accessor skip the decode. Both arrays are static and shared by all callers,
 * and both must be assigned before the first accessor runs. The 356 slices lie end to end,
 * covering bytes 0 through 3709 with no gaps or overlaps.
 */
namespace Decoding
{
    internal partial class StringDecryptor
    {
        /// <summary>
        /// Shared block of UTF-8 bytes that every fragment is read from. It must be assigned before
        /// any accessor runs, and it must reach the end of the last slice (the GetString part's
        /// static constructor sizes it). A shorter array makes Encoding.GetString throw
        /// ArgumentOutOfRangeException for any fragment that reaches past its end.
        /// </summary>
        internal static byte[] EncodedData;
        /// <summary>
        /// One cache slot per fragment, indexed by the fragment number. It must be assigned before
        /// first use with one entry per accessor, all starting as null. A null
        /// slot means "not read yet". Any non-null value, including the empty string, is returned
        /// as is and never read again.
        /// </summary>
        internal static string[] CachedStrings;
        /// <summary>
        /// Decodes one slice and fills cache slot index with the result. All three arguments come
        /// from the calling accessor: its own slot number, the slice start and the byte count. This
        /// method does not check the cache, so every call decodes again. The accessors' null test
        /// is what skips the work once a slot is filled. For example, Text2 passes offset 36 and
        /// length 10, so bytes 36 through 45 are read.
        /// </summary>
        private static string DecodeString(int index, int offset, int length)
        {
            // Offset and length count bytes, not characters. A slice that holds multi-byte UTF-8
            // sequences yields a string shorter than length. Bytes that do not form valid UTF-8
            // come back as U+FFFD replacement characters instead of raising an error. A null
            // EncodedData throws ArgumentNullException. An offset plus length past the array's end
            // throws ArgumentOutOfRangeException. Both failures happen before the cache is
            // written.
            string value = System.Text.Encoding.UTF8.GetString(EncodedData, offset, length);
            // The store runs only after GetString has returned. A failed decode therefore leaves
            // the slot null, and the next call to the same accessor tries again. No lock guards
            // this write. If two threads miss the cache at once, both decode and both store equal
            // strings, and the later store replaces the earlier one. Those two callers may then
            // hold different string instances with equal contents.
            CachedStrings[index] = value;
            // Returns the local variable rather than reading the slot back. The caller gets the
            // string this call produced even if another thread stored into the same slot in
            // between.
            return value;
        }

        /// <summary>
        /// The ?? operator returns slot 0 when it is non-null and otherwise returns whatever
        /// DecodeString produces. On the first call slot 0 is null, so bytes 0 through 10 are
        /// decoded, stored in slot 0 and returned. Later calls return that stored string without
        /// touching EncodedData. Reading CachedStrings[0] throws NullReferenceException if the
        /// array is unassigned, and IndexOutOfRangeException if it is empty, before any decoding
        /// happens.
        /// </summary>
        public static string Text0() => CachedStrings[0] ?? DecodeString(0, 0, 11);

        /// <summary>
        /// Slices sit end to end. Text0 covers 11 bytes from 0, so Text1 starts at 11, and its 25
        /// bytes end at 35, leaving 36 for Text2. Each accessor's offset equals the previous offset
        /// plus the previous length. Changing one slice's length therefore shifts every later
        /// offset by the same amount.
        /// </summary>
        public static string Text1() => CachedStrings[1] ?? DecodeString(1, 11, 25);

        /// <summary>
        /// The slot read by the ?? test and the first DecodeString argument must be the same
        /// number. If they differed, the null test would check one slot while the store filled
        /// another. This accessor would then decode on every call and would also fill a slot that
        /// another accessor returns.
        /// </summary>
        public static string Text2() => CachedStrings[2] ?? DecodeString(2, 36, 10);

        /// <summary>
        /// Once slot 3 is filled, replacing or editing EncodedData no longer changes what Text3
        /// returns. It decodes again only if slot 3 is set back to null or a new CachedStrings
        /// array is assigned.
        /// </summary>
        public static string Text3() => CachedStrings[3] ?? DecodeString(3, 46, 11);

        public static string Text4() => CachedStrings[4] ?? DecodeString(4, 57, 11);

        public static string Text5() => CachedStrings[5] ?? DecodeString(5, 68, 10);

        public static string Text6() => CachedStrings[6] ?? DecodeString(6, 78, 4);

        public static string Text7() => CachedStrings[7] ?? DecodeString(7, 82, 4);

        /// <summary>
        /// A 29-byte slice: 86 + 29 = 115, which is exactly where Text9 begins.
        /// </summary>
        public static string Text8() => CachedStrings[8] ?? DecodeString(8, 86, 29);

        public static string Text9() => CachedStrings[9] ?? DecodeString(9, 115, 35);

        public static string Text10() => CachedStrings[10] ?? DecodeString(10, 150, 29);

        public static string Text11() => CachedStrings[11] ?? DecodeString(11, 179, 11);

        public static string Text12() => CachedStrings[12] ?? DecodeString(12, 190, 9);

        public static string Text13() => CachedStrings[13] ?? DecodeString(13, 199, 5);

        public static string Text14() => CachedStrings[14] ?? DecodeString(14, 204, 29);

        public static string Text15() => CachedStrings[15] ?? DecodeString(15, 233, 12);

        public static string Text16() => CachedStrings[16] ?? DecodeString(16, 245, 21);

        public static string Text17() => CachedStrings[17] ?? DecodeString(17, 266, 19);

        public static string Text18() => CachedStrings[18] ?? DecodeString(18, 285, 4);

        public static string Text19() => CachedStrings[19] ?? DecodeString(19, 289, 5);

        public static string Text20() => CachedStrings[20] ?? DecodeString(20, 294, 5);

        public static string Text21() => CachedStrings[21] ?? DecodeString(21, 299, 8);

        public static string Text22() => CachedStrings[22] ?? DecodeString(22, 307, 8);

        public static string Text23() => CachedStrings[23] ?? DecodeString(23, 315, 4);

        public static string Text24() => CachedStrings[24] ?? DecodeString(24, 319, 5);

        public static string Text25() => CachedStrings[25] ?? DecodeString(25, 324, 7);

        public static string Text26() => CachedStrings[26] ?? DecodeString(26, 331, 8);

        public static string Text27() => CachedStrings[27] ?? DecodeString(27, 339, 16);

        public static string Text28() => CachedStrings[28] ?? DecodeString(28, 355, 5);

        public static string Text29() => CachedStrings[29] ?? DecodeString(29, 360, 6);

        public static string Text30() => CachedStrings[30] ?? DecodeString(30, 366, 7);

        public static string Text31() => CachedStrings[31] ?? DecodeString(31, 373, 4);

        public static string Text32() => CachedStrings[32] ?? DecodeString(32, 377, 7);

        public static string Text33() => CachedStrings[33] ?? DecodeString(33, 384, 8);

        public static string Text34() => CachedStrings[34] ?? DecodeString(34, 392, 8);

        public static string Text35() => CachedStrings[35] ?? DecodeString(35, 400, 7);

        public static string Text36() => CachedStrings[36] ?? DecodeString(36, 407, 6);

        public static string Text37() => CachedStrings[37] ?? DecodeString(37, 413, 3);

        public static string Text38() => CachedStrings[38] ?? DecodeString(38, 416, 6);

        public static string Text39() => CachedStrings[39] ?? DecodeString(39, 422, 11);

        public static string Text40() => CachedStrings[40] ?? DecodeString(40, 433, 4);

        public static string Text41() => CachedStrings[41] ?? DecodeString(41, 437, 4);

        public static string Text42() => CachedStrings[42] ?? DecodeString(42, 441, 5);

        public static string Text43() => CachedStrings[43] ?? DecodeString(43, 446, 7);

        public static string Text44() => CachedStrings[44] ?? DecodeString(44, 453, 6);

        public static string Text45() => CachedStrings[45] ?? DecodeString(45, 459, 6);

        public static string Text46() => CachedStrings[46] ?? DecodeString(46, 465, 3);

        public static string Text47() => CachedStrings[47] ?? DecodeString(47, 468, 4);

        public static string Text48() => CachedStrings[48] ?? DecodeString(48, 472, 4);

        public static string Text49() => CachedStrings[49] ?? DecodeString(49, 476, 3);

        /// <summary>
        /// Text49 through Text57 form a run of nine 3-byte slices at 476, 479, 482 and so on up to
        /// 500. The run ends at byte 502, and Text58 starts at 503.
        /// </summary>
        public static string Text50() => CachedStrings[50] ?? DecodeString(50, 479, 3);

        public static string Text51() => CachedStrings[51] ?? DecodeString(51, 482, 3);

        public static string Text52() => CachedStrings[52] ?? DecodeString(52, 485, 3);

        public static string Text53() => CachedStrings[53] ?? DecodeString(53, 488, 3);

        public static string Text54() => CachedStrings[54] ?? DecodeString(54, 491, 3);

        public static string Text55() => CachedStrings[55] ?? DecodeString(55, 494, 3);

        public static string Text56() => CachedStrings[56] ?? DecodeString(56, 497, 3);

        public static string Text57() => CachedStrings[57] ?? DecodeString(57, 500, 3);

        public static string Text58() => CachedStrings[58] ?? DecodeString(58, 503, 4);

        public static string Text59() => CachedStrings[59] ?? DecodeString(59, 507, 6);

        public static string Text60() => CachedStrings[60] ?? DecodeString(60, 513, 6);

        public static string Text61() => CachedStrings[61] ?? DecodeString(61, 519, 4);

        public static string Text62() => CachedStrings[62] ?? DecodeString(62, 523, 4);

        /// <summary>
        /// A 2-byte slice from 527 decodes to one character if the two bytes form a single two-byte
        /// UTF-8 sequence. Otherwise it decodes to two characters.
        /// </summary>
        public static string Text63() => CachedStrings[63] ?? DecodeString(63, 527, 2);

        public static string Text64() => CachedStrings[64] ?? DecodeString(64, 529, 4);

        public static string Text65() => CachedStrings[65] ?? DecodeString(65, 533, 7);

        public static string Text66() => CachedStrings[66] ?? DecodeString(66, 540, 7);

        public static string Text67() => CachedStrings[67] ?? DecodeString(67, 547, 10);

        public static string Text68() => CachedStrings[68] ?? DecodeString(68, 557, 5);

        /// <summary>
        /// A length of 0 makes GetString return the empty string. The call still requires
        /// EncodedData to be at least 562 bytes long, or the offset check throws. The empty string
        /// is non-null, so after the first call the ?? test finds it and DecodeString is not
        /// reached again. Because this slice is empty, it shares offset 562 with Text70 without
        /// overlapping it.
        /// </summary>
        public static string Text69() => CachedStrings[69] ?? DecodeString(69, 562, 0);

        /// <summary>
        /// Starts at 562 because the preceding slice is empty. Text68 gives 557 + 5 = 562, Text69
        /// adds 562 + 0 = 562, and this slice then runs through byte 566.
        /// </summary>
        public static string Text70() => CachedStrings[70] ?? DecodeString(70, 562, 5);

        public static string Text71() => CachedStrings[71] ?? DecodeString(71, 567, 8);

        public static string Text72() => CachedStrings[72] ?? DecodeString(72, 575, 5);

        public static string Text73() => CachedStrings[73] ?? DecodeString(73, 580, 5);

        public static string Text74() => CachedStrings[74] ?? DecodeString(74, 585, 6);

        public static string Text75() => CachedStrings[75] ?? DecodeString(75, 591, 6);

        public static string Text76() => CachedStrings[76] ?? DecodeString(76, 597, 16);

        public static string Text77() => CachedStrings[77] ?? DecodeString(77, 613, 9);

        public static string Text78() => CachedStrings[78] ?? DecodeString(78, 622, 4);

        public static string Text79() => CachedStrings[79] ?? DecodeString(79, 626, 5);

        /// <summary>
        /// A 45-byte slice: 631 + 45 = 676, which is where Text81 begins.
        /// </summary>
        public static string Text80() => CachedStrings[80] ?? DecodeString(80, 631, 45);

        public static string Text81() => CachedStrings[81] ?? DecodeString(81, 676, 5);

        /// <summary>
        /// Text82 and Text83 each take a single byte, at 681 and 682. A one-byte slice decodes to
        /// one character. That character is the byte's own value if the byte is below 0x80, and a
        /// replacement character otherwise, since no multi-byte sequence fits in one byte.
        /// </summary>
        public static string Text82() => CachedStrings[82] ?? DecodeString(82, 681, 1);

        public static string Text83() => CachedStrings[83] ?? DecodeString(83, 682, 1);

        public static string Text84() => CachedStrings[84] ?? DecodeString(84, 683, 14);

        public static string Text85() => CachedStrings[85] ?? DecodeString(85, 697, 7);

        public static string Text86() => CachedStrings[86] ?? DecodeString(86, 704, 6);

        public static string Text87() => CachedStrings[87] ?? DecodeString(87, 710, 3);

        public static string Text88() => CachedStrings[88] ?? DecodeString(88, 713, 3);

        public static string Text89() => CachedStrings[89] ?? DecodeString(89, 716, 3);

        /// <summary>
        /// At 90 bytes, covering 719 through 808, this is the second-longest slice. Only Text118's
        /// 95 bytes is longer.
        /// </summary>
        public static string Text90() => CachedStrings[90] ?? DecodeString(90, 719, 90);

        public static string Text91() => CachedStrings[91] ?? DecodeString(91, 809, 13);

        public static string Text92() => CachedStrings[92] ?? DecodeString(92, 822, 1);

        public static string Text93() => CachedStrings[93] ?? DecodeString(93, 823, 10);

        public static string Text94() => CachedStrings[94] ?? DecodeString(94, 833, 1);

        public static string Text95() => CachedStrings[95] ?? DecodeString(95, 834, 15);

        public static string Text96() => CachedStrings[96] ?? DecodeString(96, 849, 4);

        public static string Text97() => CachedStrings[97] ?? DecodeString(97, 853, 22);

        /// <summary>
        /// A 59-byte slice: 875 + 59 = 934, which is where Text99 begins.
        /// </summary>
        public static string Text98() => CachedStrings[98] ?? DecodeString(98, 875, 59);

        public static string Text99() => CachedStrings[99] ?? DecodeString(99, 934, 38);

        public static string Text100() => CachedStrings[100] ?? DecodeString(100, 972, 34);

        public static string Text101() => CachedStrings[101] ?? DecodeString(101, 1006, 6);

        public static string Text102() => CachedStrings[102] ?? DecodeString(102, 1012, 1);

        public static string Text103() => CachedStrings[103] ?? DecodeString(103, 1013, 32);

        public static string Text104() => CachedStrings[104] ?? DecodeString(104, 1045, 8);

        public static string Text105() => CachedStrings[105] ?? DecodeString(105, 1053, 37);

        public static string Text106() => CachedStrings[106] ?? DecodeString(106, 1090, 35);

        public static string Text107() => CachedStrings[107] ?? DecodeString(107, 1125, 6);

        public static string Text108() => CachedStrings[108] ?? DecodeString(108, 1131, 7);

        public static string Text109() => CachedStrings[109] ?? DecodeString(109, 1138, 4);

        public static string Text110() => CachedStrings[110] ?? DecodeString(110, 1142, 6);

        public static string Text111() => CachedStrings[111] ?? DecodeString(111, 1148, 2);

        public static string Text112() => CachedStrings[112] ?? DecodeString(112, 1150, 13);

        public static string Text113() => CachedStrings[113] ?? DecodeString(113, 1163, 25);

        public static string Text114() => CachedStrings[114] ?? DecodeString(114, 1188, 22);

        /// <summary>
        /// A 64-byte slice: 1210 + 64 = 1274, which is where Text116 begins.
        /// </summary>
        public static string Text115() => CachedStrings[115] ?? DecodeString(115, 1210, 64);

        public static string Text116() => CachedStrings[116] ?? DecodeString(116, 1274, 15);

        public static string Text117() => CachedStrings[117] ?? DecodeString(117, 1289, 25);

        /// <summary>
        /// The longest slice, 95 bytes from 1314 through 1408. Text119 resumes at 1409.
        /// </summary>
        public static string Text118() => CachedStrings[118] ?? DecodeString(118, 1314, 95);

        public static string Text119() => CachedStrings[119] ?? DecodeString(119, 1409, 12);

        public static string Text120() => CachedStrings[120] ?? DecodeString(120, 1421, 14);

        public static string Text121() => CachedStrings[121] ?? DecodeString(121, 1435, 11);

        public static string Text122() => CachedStrings[122] ?? DecodeString(122, 1446, 11);

        public static string Text123() => CachedStrings[123] ?? DecodeString(123, 1457, 13);

        public static string Text124() => CachedStrings[124] ?? DecodeString(124, 1470, 15);

        public static string Text125() => CachedStrings[125] ?? DecodeString(125, 1485, 13);

        public static string Text126() => CachedStrings[126] ?? DecodeString(126, 1498, 38);

        public static string Text127() => CachedStrings[127] ?? DecodeString(127, 1536, 16);

        public static string Text128() => CachedStrings[128] ?? DecodeString(128, 1552, 12);

        public static string Text129() => CachedStrings[129] ?? DecodeString(129, 1564, 14);

        public static string Text130() => CachedStrings[130] ?? DecodeString(130, 1578, 31);

        public static string Text131() => CachedStrings[131] ?? DecodeString(131, 1609, 17);

        public static string Text132() => CachedStrings[132] ?? DecodeString(132, 1626, 11);

        public static string Text133() => CachedStrings[133] ?? DecodeString(133, 1637, 27);

        public static string Text134() => CachedStrings[134] ?? DecodeString(134, 1664, 18);

        public static string Text135() => CachedStrings[135] ?? DecodeString(135, 1682, 5);

        public static string Text136() => CachedStrings[136] ?? DecodeString(136, 1687, 1);

        public static string Text137() => CachedStrings[137] ?? DecodeString(137, 1688, 2);

        public static string Text138() => CachedStrings[138] ?? DecodeString(138, 1690, 2);

        public static string Text139() => CachedStrings[139] ?? DecodeString(139, 1692, 2);

        public static string Text140() => CachedStrings[140] ?? DecodeString(140, 1694, 38);

        public static string Text141() => CachedStrings[141] ?? DecodeString(141, 1732, 2);

        public static string Text142() => CachedStrings[142] ?? DecodeString(142, 1734, 5);

        public static string Text143() => CachedStrings[143] ?? DecodeString(143, 1739, 4);

        /// <summary>
        /// A 60-byte slice: 1743 + 60 = 1803, which is where Text145 begins.
        /// </summary>
        public static string Text144() => CachedStrings[144] ?? DecodeString(144, 1743, 60);

        public static string Text145() => CachedStrings[145] ?? DecodeString(145, 1803, 5);

        public static string Text146() => CachedStrings[146] ?? DecodeString(146, 1808, 9);

        public static string Text147() => CachedStrings[147] ?? DecodeString(147, 1817, 5);

        public static string Text148() => CachedStrings[148] ?? DecodeString(148, 1822, 18);

        public static string Text149() => CachedStrings[149] ?? DecodeString(149, 1840, 7);

        public static string Text150() => CachedStrings[150] ?? DecodeString(150, 1847, 6);

        public static string Text151() => CachedStrings[151] ?? DecodeString(151, 1853, 11);

        public static string Text152() => CachedStrings[152] ?? DecodeString(152, 1864, 6);

        public static string Text153() => CachedStrings[153] ?? DecodeString(153, 1870, 2);

        public static string Text154() => CachedStrings[154] ?? DecodeString(154, 1872, 4);

        public static string Text155() => CachedStrings[155] ?? DecodeString(155, 1876, 3);

        public static string Text156() => CachedStrings[156] ?? DecodeString(156, 1879, 3);

        public static string Text157() => CachedStrings[157] ?? DecodeString(157, 1882, 2);

        public static string Text158() => CachedStrings[158] ?? DecodeString(158, 1884, 3);

        public static string Text159() => CachedStrings[159] ?? DecodeString(159, 1887, 3);

        public static string Text160() => CachedStrings[160] ?? DecodeString(160, 1890, 3);

        public static string Text161() => CachedStrings[161] ?? DecodeString(161, 1893, 3);

        public static string Text162() => CachedStrings[162] ?? DecodeString(162, 1896, 4);

        public static string Text163() => CachedStrings[163] ?? DecodeString(163, 1900, 2);

        public static string Text164() => CachedStrings[164] ?? DecodeString(164, 1902, 2);

        public static string Text165() => CachedStrings[165] ?? DecodeString(165, 1904, 3);

        public static string Text166() => CachedStrings[166] ?? DecodeString(166, 1907, 3);

        public static string Text167() => CachedStrings[167] ?? DecodeString(167, 1910, 3);

        public static string Text168() => CachedStrings[168] ?? DecodeString(168, 1913, 3);

        public static string Text169() => CachedStrings[169] ?? DecodeString(169, 1916, 4);

        public static string Text170() => CachedStrings[170] ?? DecodeString(170, 1920, 3);

        public static string Text171() => CachedStrings[171] ?? DecodeString(171, 1923, 3);

        public static string Text172() => CachedStrings[172] ?? DecodeString(172, 1926, 2);

        public static string Text173() => CachedStrings[173] ?? DecodeString(173, 1928, 2);

        public static string Text174() => CachedStrings[174] ?? DecodeString(174, 1930, 3);

        public static string Text175() => CachedStrings[175] ?? DecodeString(175, 1933, 3);

        public static string Text176() => CachedStrings[176] ?? DecodeString(176, 1936, 4);

        public static string Text177() => CachedStrings[177] ?? DecodeString(177, 1940, 3);

        public static string Text178() => CachedStrings[178] ?? DecodeString(178, 1943, 3);

        public static string Text179() => CachedStrings[179] ?? DecodeString(179, 1946, 2);

        public static string Text180() => CachedStrings[180] ?? DecodeString(180, 1948, 3);

        public static string Text181() => CachedStrings[181] ?? DecodeString(181, 1951, 2);

        public static string Text182() => CachedStrings[182] ?? DecodeString(182, 1953, 2);

        public static string Text183() => CachedStrings[183] ?? DecodeString(183, 1955, 3);

        public static string Text184() => CachedStrings[184] ?? DecodeString(184, 1958, 4);

        public static string Text185() => CachedStrings[185] ?? DecodeString(185, 1962, 3);

        public static string Text186() => CachedStrings[186] ?? DecodeString(186, 1965, 3);

        public static string Text187() => CachedStrings[187] ?? DecodeString(187, 1968, 4);

        public static string Text188() => CachedStrings[188] ?? DecodeString(188, 1972, 3);

        public static string Text189() => CachedStrings[189] ?? DecodeString(189, 1975, 3);

        public static string Text190() => CachedStrings[190] ?? DecodeString(190, 1978, 3);

        /// <summary>
        /// Text191 through Text198 are eight 4-byte slices from 1981 to 2012. Since 1981 + 8 × 4 =
        /// 2013, Text199 starts at 2013.
        /// </summary>
        public static string Text191() => CachedStrings[191] ?? DecodeString(191, 1981, 4);

        public static string Text192() => CachedStrings[192] ?? DecodeString(192, 1985, 4);

        public static string Text193() => CachedStrings[193] ?? DecodeString(193, 1989, 4);

        public static string Text194() => CachedStrings[194] ?? DecodeString(194, 1993, 4);

        public static string Text195() => CachedStrings[195] ?? DecodeString(195, 1997, 4);

        public static string Text196() => CachedStrings[196] ?? DecodeString(196, 2001, 4);

        public static string Text197() => CachedStrings[197] ?? DecodeString(197, 2005, 4);

        public static string Text198() => CachedStrings[198] ?? DecodeString(198, 2009, 4);

        public static string Text199() => CachedStrings[199] ?? DecodeString(199, 2013, 2);

        public static string Text200() => CachedStrings[200] ?? DecodeString(200, 2015, 2);

        public static string Text201() => CachedStrings[201] ?? DecodeString(201, 2017, 3);

        public static string Text202() => CachedStrings[202] ?? DecodeString(202, 2020, 3);

        public static string Text203() => CachedStrings[203] ?? DecodeString(203, 2023, 3);

        public static string Text204() => CachedStrings[204] ?? DecodeString(204, 2026, 3);

        public static string Text205() => CachedStrings[205] ?? DecodeString(205, 2029, 4);

        public static string Text206() => CachedStrings[206] ?? DecodeString(206, 2033, 2);

        public static string Text207() => CachedStrings[207] ?? DecodeString(207, 2035, 4);

        public static string Text208() => CachedStrings[208] ?? DecodeString(208, 2039, 4);

        public static string Text209() => CachedStrings[209] ?? DecodeString(209, 2043, 4);

        public static string Text210() => CachedStrings[210] ?? DecodeString(210, 2047, 3);

        public static string Text211() => CachedStrings[211] ?? DecodeString(211, 2050, 3);

        public static string Text212() => CachedStrings[212] ?? DecodeString(212, 2053, 2);

        public static string Text213() => CachedStrings[213] ?? DecodeString(213, 2055, 2);

        public static string Text214() => CachedStrings[214] ?? DecodeString(214, 2057, 3);

        public static string Text215() => CachedStrings[215] ?? DecodeString(215, 2060, 3);

        public static string Text216() => CachedStrings[216] ?? DecodeString(216, 2063, 3);

        public static string Text217() => CachedStrings[217] ?? DecodeString(217, 2066, 3);

        public static string Text218() => CachedStrings[218] ?? DecodeString(218, 2069, 4);

        public static string Text219() => CachedStrings[219] ?? DecodeString(219, 2073, 3);

        public static string Text220() => CachedStrings[220] ?? DecodeString(220, 2076, 3);

        public static string Text221() => CachedStrings[221] ?? DecodeString(221, 2079, 3);

        public static string Text222() => CachedStrings[222] ?? DecodeString(222, 2082, 3);

        public static string Text223() => CachedStrings[223] ?? DecodeString(223, 2085, 3);

        public static string Text224() => CachedStrings[224] ?? DecodeString(224, 2088, 5);

        public static string Text225() => CachedStrings[225] ?? DecodeString(225, 2093, 4);

        public static string Text226() => CachedStrings[226] ?? DecodeString(226, 2097, 7);

        public static string Text227() => CachedStrings[227] ?? DecodeString(227, 2104, 6);

        /// <summary>
        /// Text228 through Text232 are five 4-byte slices from 2110. Since 2110 + 20 = 2130,
        /// Text233 starts at 2130.
        /// </summary>
        public static string Text228() => CachedStrings[228] ?? DecodeString(228, 2110, 4);

        public static string Text229() => CachedStrings[229] ?? DecodeString(229, 2114, 4);

        public static string Text230() => CachedStrings[230] ?? DecodeString(230, 2118, 4);

        public static string Text231() => CachedStrings[231] ?? DecodeString(231, 2122, 4);

        public static string Text232() => CachedStrings[232] ?? DecodeString(232, 2126, 4);

        public static string Text233() => CachedStrings[233] ?? DecodeString(233, 2130, 3);

        public static string Text234() => CachedStrings[234] ?? DecodeString(234, 2133, 6);

        public static string Text235() => CachedStrings[235] ?? DecodeString(235, 2139, 7);

        public static string Text236() => CachedStrings[236] ?? DecodeString(236, 2146, 7);

        public static string Text237() => CachedStrings[237] ?? DecodeString(237, 2153, 7);

        public static string Text238() => CachedStrings[238] ?? DecodeString(238, 2160, 5);

        public static string Text239() => CachedStrings[239] ?? DecodeString(239, 2165, 4);

        public static string Text240() => CachedStrings[240] ?? DecodeString(240, 2169, 5);

        public static string Text241() => CachedStrings[241] ?? DecodeString(241, 2174, 6);

        public static string Text242() => CachedStrings[242] ?? DecodeString(242, 2180, 4);

        public static string Text243() => CachedStrings[243] ?? DecodeString(243, 2184, 4);

        public static string Text244() => CachedStrings[244] ?? DecodeString(244, 2188, 5);

        /// <summary>
        /// Text245 through Text252 are eight consecutive one-byte slices at 2193 through 2200.
        /// Text253 then takes 3 bytes from 2201.
        /// </summary>
        public static string Text245() => CachedStrings[245] ?? DecodeString(245, 2193, 1);

        public static string Text246() => CachedStrings[246] ?? DecodeString(246, 2194, 1);

        public static string Text247() => CachedStrings[247] ?? DecodeString(247, 2195, 1);

        public static string Text248() => CachedStrings[248] ?? DecodeString(248, 2196, 1);

        public static string Text249() => CachedStrings[249] ?? DecodeString(249, 2197, 1);

        public static string Text250() => CachedStrings[250] ?? DecodeString(250, 2198, 1);

        public static string Text251() => CachedStrings[251] ?? DecodeString(251, 2199, 1);

        public static string Text252() => CachedStrings[252] ?? DecodeString(252, 2200, 1);

        public static string Text253() => CachedStrings[253] ?? DecodeString(253, 2201, 3);

        public static string Text254() => CachedStrings[254] ?? DecodeString(254, 2204, 3);

        public static string Text255() => CachedStrings[255] ?? DecodeString(255, 2207, 3);

        public static string Text256() => CachedStrings[256] ?? DecodeString(256, 2210, 3);

        /// <summary>
        /// Text257 through Text266 are ten 2-byte slices from 2213. Since 2213 + 20 = 2233, Text267
        /// starts at 2233.
        /// </summary>
        public static string Text257() => CachedStrings[257] ?? DecodeString(257, 2213, 2);

        public static string Text258() => CachedStrings[258] ?? DecodeString(258, 2215, 2);

        public static string Text259() => CachedStrings[259] ?? DecodeString(259, 2217, 2);

        public static string Text260() => CachedStrings[260] ?? DecodeString(260, 2219, 2);

        public static string Text261() => CachedStrings[261] ?? DecodeString(261, 2221, 2);

        public static string Text262() => CachedStrings[262] ?? DecodeString(262, 2223, 2);

        public static string Text263() => CachedStrings[263] ?? DecodeString(263, 2225, 2);

        public static string Text264() => CachedStrings[264] ?? DecodeString(264, 2227, 2);

        public static string Text265() => CachedStrings[265] ?? DecodeString(265, 2229, 2);

        public static string Text266() => CachedStrings[266] ?? DecodeString(266, 2231, 2);

        public static string Text267() => CachedStrings[267] ?? DecodeString(267, 2233, 3);

        public static string Text268() => CachedStrings[268] ?? DecodeString(268, 2236, 7);

        /// <summary>
        /// A single byte at 2243, between Text268's 7 bytes ending at 2242 and Text270 starting at
        /// 2244.
        /// </summary>
        public static string Text269() => CachedStrings[269] ?? DecodeString(269, 2243, 1);

        public static string Text270() => CachedStrings[270] ?? DecodeString(270, 2244, 6);

        public static string Text271() => CachedStrings[271] ?? DecodeString(271, 2250, 6);

        public static string Text272() => CachedStrings[272] ?? DecodeString(272, 2256, 7);

        public static string Text273() => CachedStrings[273] ?? DecodeString(273, 2263, 13);

        public static string Text274() => CachedStrings[274] ?? DecodeString(274, 2276, 20);

        public static string Text275() => CachedStrings[275] ?? DecodeString(275, 2296, 27);

        public static string Text276() => CachedStrings[276] ?? DecodeString(276, 2323, 11);

        public static string Text277() => CachedStrings[277] ?? DecodeString(277, 2334, 19);

        /// <summary>
        /// A single byte at 2353, sitting between Text277's 19 bytes and the run of 19-byte slices
        /// that follows.
        /// </summary>
        public static string Text278() => CachedStrings[278] ?? DecodeString(278, 2353, 1);

        /// <summary>
        /// Text279 through Text284 are six 19-byte slices in a row, at 2354, 2373, 2392, 2411, 2430
        /// and 2449. The last one ends at 2467, so Text285 starts at 2468.
        /// </summary>
        public static string Text279() => CachedStrings[279] ?? DecodeString(279, 2354, 19);

        public static string Text280() => CachedStrings[280] ?? DecodeString(280, 2373, 19);

        public static string Text281() => CachedStrings[281] ?? DecodeString(281, 2392, 19);

        public static string Text282() => CachedStrings[282] ?? DecodeString(282, 2411, 19);

        public static string Text283() => CachedStrings[283] ?? DecodeString(283, 2430, 19);

        public static string Text284() => CachedStrings[284] ?? DecodeString(284, 2449, 19);

        public static string Text285() => CachedStrings[285] ?? DecodeString(285, 2468, 9);

        public static string Text286() => CachedStrings[286] ?? DecodeString(286, 2477, 13);

        public static string Text287() => CachedStrings[287] ?? DecodeString(287, 2490, 25);

        public static string Text288() => CachedStrings[288] ?? DecodeString(288, 2515, 13);

        public static string Text289() => CachedStrings[289] ?? DecodeString(289, 2528, 17);

        public static string Text290() => CachedStrings[290] ?? DecodeString(290, 2545, 51);

        public static string Text291() => CachedStrings[291] ?? DecodeString(291, 2596, 21);

        public static string Text292() => CachedStrings[292] ?? DecodeString(292, 2617, 19);

        public static string Text293() => CachedStrings[293] ?? DecodeString(293, 2636, 7);

        public static string Text294() => CachedStrings[294] ?? DecodeString(294, 2643, 55);

        public static string Text295() => CachedStrings[295] ?? DecodeString(295, 2698, 48);

        /// <summary>
        /// Text295 and Text296 are both 48 bytes, at 2698 and 2746. Since 2746 + 48 = 2794, Text297
        /// starts at 2794.
        /// </summary>
        public static string Text296() => CachedStrings[296] ?? DecodeString(296, 2746, 48);

        public static string Text297() => CachedStrings[297] ?? DecodeString(297, 2794, 9);

        public static string Text298() => CachedStrings[298] ?? DecodeString(298, 2803, 7);

        public static string Text299() => CachedStrings[299] ?? DecodeString(299, 2810, 3);

        public static string Text300() => CachedStrings[300] ?? DecodeString(300, 2813, 29);

        /// <summary>
        /// Text301 through Text305 are five 2-byte slices from 2842 to 2851. Text306 through
        /// Text308 then take 3 bytes each, at 2852, 2855 and 2858.
        /// </summary>
        public static string Text301() => CachedStrings[301] ?? DecodeString(301, 2842, 2);

        public static string Text302() => CachedStrings[302] ?? DecodeString(302, 2844, 2);

        public static string Text303() => CachedStrings[303] ?? DecodeString(303, 2846, 2);

        public static string Text304() => CachedStrings[304] ?? DecodeString(304, 2848, 2);

        public static string Text305() => CachedStrings[305] ?? DecodeString(305, 2850, 2);

        public static string Text306() => CachedStrings[306] ?? DecodeString(306, 2852, 3);

        public static string Text307() => CachedStrings[307] ?? DecodeString(307, 2855, 3);

        public static string Text308() => CachedStrings[308] ?? DecodeString(308, 2858, 3);

        public static string Text309() => CachedStrings[309] ?? DecodeString(309, 2861, 1);

        public static string Text310() => CachedStrings[310] ?? DecodeString(310, 2862, 14);

        public static string Text311() => CachedStrings[311] ?? DecodeString(311, 2876, 13);

        public static string Text312() => CachedStrings[312] ?? DecodeString(312, 2889, 7);

        public static string Text313() => CachedStrings[313] ?? DecodeString(313, 2896, 38);

        public static string Text314() => CachedStrings[314] ?? DecodeString(314, 2934, 18);

        public static string Text315() => CachedStrings[315] ?? DecodeString(315, 2952, 40);

        public static string Text316() => CachedStrings[316] ?? DecodeString(316, 2992, 23);

        public static string Text317() => CachedStrings[317] ?? DecodeString(317, 3015, 37);

        public static string Text318() => CachedStrings[318] ?? DecodeString(318, 3052, 18);

        public static string Text319() => CachedStrings[319] ?? DecodeString(319, 3070, 17);

        public static string Text320() => CachedStrings[320] ?? DecodeString(320, 3087, 17);

        public static string Text321() => CachedStrings[321] ?? DecodeString(321, 3104, 22);

        public static string Text322() => CachedStrings[322] ?? DecodeString(322, 3126, 26);

        public static string Text323() => CachedStrings[323] ?? DecodeString(323, 3152, 24);

        public static string Text324() => CachedStrings[324] ?? DecodeString(324, 3176, 24);

        public static string Text325() => CachedStrings[325] ?? DecodeString(325, 3200, 19);

        public static string Text326() => CachedStrings[326] ?? DecodeString(326, 3219, 35);

        public static string Text327() => CachedStrings[327] ?? DecodeString(327, 3254, 28);

        public static string Text328() => CachedStrings[328] ?? DecodeString(328, 3282, 35);

        public static string Text329() => CachedStrings[329] ?? DecodeString(329, 3317, 41);

        /// <summary>
        /// A 51-byte slice: 3358 + 51 = 3409, which is where Text331 begins.
        /// </summary>
        public static string Text330() => CachedStrings[330] ?? DecodeString(330, 3358, 51);

        public static string Text331() => CachedStrings[331] ?? DecodeString(331, 3409, 40);

        /// <summary>
        /// Text332 through Text334 are three 4-byte slices at 3449, 3453 and 3457. Text335 starts
        /// at 3461.
        /// </summary>
        public static string Text332() => CachedStrings[332] ?? DecodeString(332, 3449, 4);

        public static string Text333() => CachedStrings[333] ?? DecodeString(333, 3453, 4);

        public static string Text334() => CachedStrings[334] ?? DecodeString(334, 3457, 4);

        public static string Text335() => CachedStrings[335] ?? DecodeString(335, 3461, 14);

        public static string Text336() => CachedStrings[336] ?? DecodeString(336, 3475, 15);

        public static string Text337() => CachedStrings[337] ?? DecodeString(337, 3490, 7);

        public static string Text338() => CachedStrings[338] ?? DecodeString(338, 3497, 30);

        public static string Text339() => CachedStrings[339] ?? DecodeString(339, 3527, 31);

        public static string Text340() => CachedStrings[340] ?? DecodeString(340, 3558, 7);

        public static string Text341() => CachedStrings[341] ?? DecodeString(341, 3565, 6);

        public static string Text342() => CachedStrings[342] ?? DecodeString(342, 3571, 5);

        public static string Text343() => CachedStrings[343] ?? DecodeString(343, 3576, 4);

        public static string Text344() => CachedStrings[344] ?? DecodeString(344, 3580, 2);

        public static string Text345() => CachedStrings[345] ?? DecodeString(345, 3582, 6);

        public static string Text346() => CachedStrings[346] ?? DecodeString(346, 3588, 23);

        public static string Text347() => CachedStrings[347] ?? DecodeString(347, 3611, 24);

        /// <summary>
        /// Text348 and Text349 take one byte each, at 3635 and 3636. Text350 starts at 3637.
        /// </summary>
        public static string Text348() => CachedStrings[348] ?? DecodeString(348, 3635, 1);

        public static string Text349() => CachedStrings[349] ?? DecodeString(349, 3636, 1);

        public static string Text350() => CachedStrings[350] ?? DecodeString(350, 3637, 3);

        public static string Text351() => CachedStrings[351] ?? DecodeString(351, 3640, 29);

        public static string Text352() => CachedStrings[352] ?? DecodeString(352, 3669, 3);

        public static string Text353() => CachedStrings[353] ?? DecodeString(353, 3672, 4);

        /// <summary>
        /// A 30-byte slice: 3676 + 30 = 3706, which is the offset the final accessor uses.
        /// </summary>
        public static string Text354() => CachedStrings[354] ?? DecodeString(354, 3676, 30);

        /// <summary>
        /// The last fragment of this part: 3706 + 4 = 3710, where GetString356 starts.
        /// </summary>
        public static string Text355() => CachedStrings[355] ?? DecodeString(355, 3706, 4);
    }
}
