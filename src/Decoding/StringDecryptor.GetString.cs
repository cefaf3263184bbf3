/*
 * Maps fixed indices to strings taken from one shared byte store. Each accessor first reads its
 * own slot in CachedStrings and, only when that slot is null, calls DecodeString with the same
 * index and two more numbers. Read as a start and a length, those numbers form an unbroken chain:
 * each start equals the previous start plus its length, running from 3710 up to 6473. The static
 * constructor sizes EncodedData to exactly 6473 bytes and CachedStrings to 725 slots, so the last
 * slice and the highest index, 724, both fit. Adding, removing or resizing a slice means shifting
 * every later start and keeping both array sizes in step.
 */
namespace Decoding
{
	internal partial class StringDecryptor
	{
		/// <summary>
		/// Reads slot 356 first. If the slot is null, it passes 356, start 3710 and length 30 to
		/// DecodeString, a slice that covers bytes 3710 through 3739.
		/// </summary>
		public static string GetString356()
		{
			// The ?? operator falls through only on null. A slot that already holds an empty
			// string is returned as is, without calling DecodeString again.
			return StringDecryptor.CachedStrings[356] ?? StringDecryptor.DecodeString(356, 3710, 30);
		}

		/// <summary>
		/// Starts at 3740, which is 3710 + 30 from GetString356. Its 31 bytes end at 3770, so the
		/// next slice begins at 3771.
		/// </summary>
		public static string GetString357()
		{
			// The first argument must match the slot read on the left of ??, here 357 on both
			// sides. A mismatch would pair this slot with another index's call.
			return StringDecryptor.CachedStrings[357] ?? StringDecryptor.DecodeString(357, 3740, 31);
		}

		/// <summary>
		/// Three bytes, 3771 through 3773. GetString359 starts at 3774, so a different length here
		/// would break the chain for every later accessor.
		/// </summary>
		public static string GetString358()
		{
			return StringDecryptor.CachedStrings[358] ?? StringDecryptor.DecodeString(358, 3771, 3);
		}

		/// <summary>
		/// Slot 359 takes 29 bytes from 3774, ending at 3802, just before GetString360's start of
		/// 3803.
		/// </summary>
		public static string GetString359()
		{
			return StringDecryptor.CachedStrings[359] ?? StringDecryptor.DecodeString(359, 3774, 29);
		}

		/// <summary>
		/// 3803 + 30 = 3833, the start that GetString361 uses.
		/// </summary>
		public static string GetString360()
		{
			return StringDecryptor.CachedStrings[360] ?? StringDecryptor.DecodeString(360, 3803, 30);
		}

		/// <summary>
		/// Another three-byte slice, 3833 through 3835. Short and long slices alternate freely, so
		/// each start has to be read from the one before it.
		/// </summary>
		public static string GetString361()
		{
			return StringDecryptor.CachedStrings[361] ?? StringDecryptor.DecodeString(361, 3833, 3);
		}

		/// <summary>
		/// 43 bytes from 3836 end at 3878. Only GetString369's 56 bytes is longer among these
		/// slices.
		/// </summary>
		public static string GetString362()
		{
			return StringDecryptor.CachedStrings[362] ?? StringDecryptor.DecodeString(362, 3836, 43);
		}

		/// <summary>
		/// Two bytes, 3879 and 3880. Even a very short slice gets its own cache slot, here 363.
		/// </summary>
		public static string GetString363()
		{
			return StringDecryptor.CachedStrings[363] ?? StringDecryptor.DecodeString(363, 3879, 2);
		}

		/// <summary>
		/// 42 bytes from 3881 run through 3922, so GetString365 starts at 3923.
		/// </summary>
		public static string GetString364()
		{
			return StringDecryptor.CachedStrings[364] ?? StringDecryptor.DecodeString(364, 3881, 42);
		}

		/// <summary>
		/// 3923 + 32 = 3955, the start of the 36-byte slice that follows.
		/// </summary>
		public static string GetString365()
		{
			return StringDecryptor.CachedStrings[365] ?? StringDecryptor.DecodeString(365, 3923, 32);
		}

		/// <summary>
		/// Bytes 3955 through 3990. 3955 + 36 = 3991 is where GetString367's three bytes begin.
		/// </summary>
		public static string GetString366()
		{
			return StringDecryptor.CachedStrings[366] ?? StringDecryptor.DecodeString(366, 3955, 36);
		}

		/// <summary>
		/// 3991 + 3 = 3994, the start that GetString368 picks up.
		/// </summary>
		public static string GetString367()
		{
			return StringDecryptor.CachedStrings[367] ?? StringDecryptor.DecodeString(367, 3991, 3);
		}

		/// <summary>
		/// 28 bytes from 3994 end at 4021. The next start, 4022, opens the longest slice in this
		/// file.
		/// </summary>
		public static string GetString368()
		{
			return StringDecryptor.CachedStrings[368] ?? StringDecryptor.DecodeString(368, 3994, 28);
		}

		/// <summary>
		/// At 56 bytes this is the longest slice shown: 4022 through 4077, so GetString370 starts
		/// at 4078.
		/// </summary>
		public static string GetString369()
		{
			return StringDecryptor.CachedStrings[369] ?? StringDecryptor.DecodeString(369, 4022, 56);
		}

		/// <summary>
		/// 4078 + 41 = 4119. The same length, 41, comes back at GetString375 with a different
		/// start.
		/// </summary>
		public static string GetString370()
		{
			return StringDecryptor.CachedStrings[370] ?? StringDecryptor.DecodeString(370, 4078, 41);
		}

		/// <summary>
		/// Bytes 4119 through 4155, 37 long, like GetString376 later on.
		/// </summary>
		public static string GetString371()
		{
			return StringDecryptor.CachedStrings[371] ?? StringDecryptor.DecodeString(371, 4119, 37);
		}

		/// <summary>
		/// 4156 + 35 = 4191, the start of a three-byte slice.
		/// </summary>
		public static string GetString372()
		{
			return StringDecryptor.CachedStrings[372] ?? StringDecryptor.DecodeString(372, 4156, 35);
		}

		/// <summary>
		/// Bytes 4191 through 4193. This is the fourth three-byte slice, after GetString358,
		/// GetString361 and GetString367.
		/// </summary>
		public static string GetString373()
		{
			return StringDecryptor.CachedStrings[373] ?? StringDecryptor.DecodeString(373, 4191, 3);
		}

		/// <summary>
		/// 28 bytes from 4194, matching GetString368's length. Because the start differs, 4194
		/// against 3994, the two calls read different bytes.
		/// </summary>
		public static string GetString374()
		{
			return StringDecryptor.CachedStrings[374] ?? StringDecryptor.DecodeString(374, 4194, 28);
		}

		/// <summary>
		/// Lengths 41, 37 and 35 repeat here from GetString370 through GetString372. The starts,
		/// 4222, 4263 and 4300, keep the slices apart.
		/// </summary>
		public static string GetString375()
		{
			return StringDecryptor.CachedStrings[375] ?? StringDecryptor.DecodeString(375, 4222, 41);
		}

		/// <summary>
		/// 4263 + 37 = 4300.
		/// </summary>
		public static string GetString376()
		{
			return StringDecryptor.CachedStrings[376] ?? StringDecryptor.DecodeString(376, 4263, 37);
		}

		/// <summary>
		/// 35 bytes from 4300 end at 4334, so the short run that follows starts at 4335.
		/// </summary>
		public static string GetString377()
		{
			return StringDecryptor.CachedStrings[377] ?? StringDecryptor.DecodeString(377, 4300, 35);
		}

		/// <summary>
		/// Starts a run of one- and two-byte slices from 4335. Lengths stay at 1 or 2 through
		/// GetString397, except GetString383, which takes 3.
		/// </summary>
		public static string GetString378()
		{
			// One byte at 4335. 4335 + 1 = 4336 is GetString379's start.
			return StringDecryptor.CachedStrings[378] ?? StringDecryptor.DecodeString(378, 4335, 1);
		}

		/// <summary>
		/// Two bytes, 4336 and 4337.
		/// </summary>
		public static string GetString379()
		{
			return StringDecryptor.CachedStrings[379] ?? StringDecryptor.DecodeString(379, 4336, 2);
		}

		/// <summary>
		/// A single byte at 4338. The lengths here alternate, 1, 2, 1, 2, so the starts rise by 1
		/// and 2 in turn.
		/// </summary>
		public static string GetString380()
		{
			return StringDecryptor.CachedStrings[380] ?? StringDecryptor.DecodeString(380, 4338, 1);
		}

		/// <summary>
		/// 4339 + 2 = 4341.
		/// </summary>
		public static string GetString381()
		{
			return StringDecryptor.CachedStrings[381] ?? StringDecryptor.DecodeString(381, 4339, 2);
		}

		/// <summary>
		/// Two bytes again, 4341 and 4342. This breaks the alternation, so GetString383 starts at
		/// 4343.
		/// </summary>
		public static string GetString382()
		{
			return StringDecryptor.CachedStrings[382] ?? StringDecryptor.DecodeString(382, 4341, 2);
		}

		/// <summary>
		/// The only three-byte slice in the short run: 4343 through 4345.
		/// </summary>
		public static string GetString383()
		{
			return StringDecryptor.CachedStrings[383] ?? StringDecryptor.DecodeString(383, 4343, 3);
		}

		/// <summary>
		/// 4346 + 2 = 4348, a one-byte start.
		/// </summary>
		public static string GetString384()
		{
			return StringDecryptor.CachedStrings[384] ?? StringDecryptor.DecodeString(384, 4346, 2);
		}

		/// <summary>
		/// Byte 4348 alone. The next slice starts one byte later, at 4349.
		/// </summary>
		public static string GetString385()
		{
			return StringDecryptor.CachedStrings[385] ?? StringDecryptor.DecodeString(385, 4348, 1);
		}

		/// <summary>
		/// Bytes 4349 and 4350.
		/// </summary>
		public static string GetString386()
		{
			return StringDecryptor.CachedStrings[386] ?? StringDecryptor.DecodeString(386, 4349, 2);
		}

		/// <summary>
		/// One byte at 4351. The 1-then-2 pattern continues through GetString394.
		/// </summary>
		public static string GetString387()
		{
			return StringDecryptor.CachedStrings[387] ?? StringDecryptor.DecodeString(387, 4351, 1);
		}

		/// <summary>
		/// 4352 + 2 = 4354.
		/// </summary>
		public static string GetString388()
		{
			return StringDecryptor.CachedStrings[388] ?? StringDecryptor.DecodeString(388, 4352, 2);
		}

		/// <summary>
		/// A single byte, 4354.
		/// </summary>
		public static string GetString389()
		{
			return StringDecryptor.CachedStrings[389] ?? StringDecryptor.DecodeString(389, 4354, 1);
		}

		/// <summary>
		/// Bytes 4355 and 4356.
		/// </summary>
		public static string GetString390()
		{
			return StringDecryptor.CachedStrings[390] ?? StringDecryptor.DecodeString(390, 4355, 2);
		}

		/// <summary>
		/// One byte at 4357.
		/// </summary>
		public static string GetString391()
		{
			return StringDecryptor.CachedStrings[391] ?? StringDecryptor.DecodeString(391, 4357, 1);
		}

		/// <summary>
		/// 4358 + 2 = 4360.
		/// </summary>
		public static string GetString392()
		{
			return StringDecryptor.CachedStrings[392] ?? StringDecryptor.DecodeString(392, 4358, 2);
		}

		/// <summary>
		/// The last one-byte slice of this run, at 4360.
		/// </summary>
		public static string GetString393()
		{
			return StringDecryptor.CachedStrings[393] ?? StringDecryptor.DecodeString(393, 4360, 1);
		}

		/// <summary>
		/// From here four two-byte slices follow one another: 4361, 4363, 4365 and 4367.
		/// </summary>
		public static string GetString394()
		{
			return StringDecryptor.CachedStrings[394] ?? StringDecryptor.DecodeString(394, 4361, 2);
		}

		public static string GetString395()
		{
			return StringDecryptor.CachedStrings[395] ?? StringDecryptor.DecodeString(395, 4363, 2);
		}

		public static string GetString396()
		{
			return StringDecryptor.CachedStrings[396] ?? StringDecryptor.DecodeString(396, 4365, 2);
		}

		/// <summary>
		/// Ends the short run. 4367 + 2 = 4369, where an 18-byte slice begins.
		/// </summary>
		public static string GetString397()
		{
			return StringDecryptor.CachedStrings[397] ?? StringDecryptor.DecodeString(397, 4367, 2);
		}

		/// <summary>
		/// Bytes 4369 through 4386. 4369 + 18 = 4387 is GetString399's start.
		/// </summary>
		public static string GetString398()
		{
			return StringDecryptor.CachedStrings[398] ?? StringDecryptor.DecodeString(398, 4369, 18);
		}

		/// <summary>
		/// Seven bytes from 4387 end at 4393.
		/// </summary>
		public static string GetString399()
		{
			return StringDecryptor.CachedStrings[399] ?? StringDecryptor.DecodeString(399, 4387, 7);
		}

		/// <summary>
		/// 4394 + 5 = 4399.
		/// </summary>
		public static string GetString400()
		{
			return StringDecryptor.CachedStrings[400] ?? StringDecryptor.DecodeString(400, 4394, 5);
		}

		/// <summary>
		/// Bytes 4399 through 4405.
		/// </summary>
		public static string GetString401()
		{
			return StringDecryptor.CachedStrings[401] ?? StringDecryptor.DecodeString(401, 4399, 7);
		}

		/// <summary>
		/// Two bytes, 4406 and 4407.
		/// </summary>
		public static string GetString402()
		{
			return StringDecryptor.CachedStrings[402] ?? StringDecryptor.DecodeString(402, 4406, 2);
		}

		/// <summary>
		/// Ten bytes, 4408 through 4417. 4408 + 10 = 4418.
		/// </summary>
		public static string GetString403()
		{
			return StringDecryptor.CachedStrings[403] ?? StringDecryptor.DecodeString(403, 4408, 10);
		}

		/// <summary>
		/// 4418 + 5 = 4423, a one-byte start.
		/// </summary>
		public static string GetString404()
		{
			return StringDecryptor.CachedStrings[404] ?? StringDecryptor.DecodeString(404, 4418, 5);
		}

		/// <summary>
		/// A single byte at 4423. Slot 405 is still checked and filled like any longer slice.
		/// </summary>
		public static string GetString405()
		{
			return StringDecryptor.CachedStrings[405] ?? StringDecryptor.DecodeString(405, 4423, 1);
		}

		/// <summary>
		/// Bytes 4424 through 4428.
		/// </summary>
		public static string GetString406()
		{
			return StringDecryptor.CachedStrings[406] ?? StringDecryptor.DecodeString(406, 4424, 5);
		}

		/// <summary>
		/// 4429 + 4 = 4433, the start of the second 18-byte slice.
		/// </summary>
		public static string GetString407()
		{
			return StringDecryptor.CachedStrings[407] ?? StringDecryptor.DecodeString(407, 4429, 4);
		}

		/// <summary>
		/// 18 bytes again, 4433 through 4450, the same length as GetString398. GetString409 starts
		/// at 4451.
		/// </summary>
		public static string GetString408()
		{
			return StringDecryptor.CachedStrings[408] ?? StringDecryptor.DecodeString(408, 4433, 18);
		}

		/// <summary>
		/// One byte at 4451.
		/// </summary>
		public static string GetString409()
		{
			return StringDecryptor.CachedStrings[409] ?? StringDecryptor.DecodeString(409, 4451, 1);
		}

		/// <summary>
		/// Bytes 4452 through 4458. GetString411 has the same length at 4459.
		/// </summary>
		public static string GetString410()
		{
			return StringDecryptor.CachedStrings[410] ?? StringDecryptor.DecodeString(410, 4452, 7);
		}

		public static string GetString411()
		{
			return StringDecryptor.CachedStrings[411] ?? StringDecryptor.DecodeString(411, 4459, 7);
		}

		/// <summary>
		/// Nine bytes from 4466 end at 4474.
		/// </summary>
		public static string GetString412()
		{
			return StringDecryptor.CachedStrings[412] ?? StringDecryptor.DecodeString(412, 4466, 9);
		}

		/// <summary>
		/// 4475 + 5 = 4480.
		/// </summary>
		public static string GetString413()
		{
			return StringDecryptor.CachedStrings[413] ?? StringDecryptor.DecodeString(413, 4475, 5);
		}

		/// <summary>
		/// Two three-byte slices in a row: 4480 to 4482 here and 4483 to 4485 next.
		/// </summary>
		public static string GetString414()
		{
			return StringDecryptor.CachedStrings[414] ?? StringDecryptor.DecodeString(414, 4480, 3);
		}

		public static string GetString415()
		{
			return StringDecryptor.CachedStrings[415] ?? StringDecryptor.DecodeString(415, 4483, 3);
		}

		/// <summary>
		/// 4486 + 4 = 4490.
		/// </summary>
		public static string GetString416()
		{
			return StringDecryptor.CachedStrings[416] ?? StringDecryptor.DecodeString(416, 4486, 4);
		}

		/// <summary>
		/// Bytes 4490 through 4494.
		/// </summary>
		public static string GetString417()
		{
			return StringDecryptor.CachedStrings[417] ?? StringDecryptor.DecodeString(417, 4490, 5);
		}

		public static string GetString418()
		{
			return StringDecryptor.CachedStrings[418] ?? StringDecryptor.DecodeString(418, 4495, 3);
		}

		/// <summary>
		/// 4498 + 7 = 4505.
		/// </summary>
		public static string GetString419()
		{
			return StringDecryptor.CachedStrings[419] ?? StringDecryptor.DecodeString(419, 4498, 7);
		}

		/// <summary>
		/// Nine bytes, 4505 through 4513.
		/// </summary>
		public static string GetString420()
		{
			return StringDecryptor.CachedStrings[420] ?? StringDecryptor.DecodeString(420, 4505, 9);
		}

		/// <summary>
		/// 4514 + 6 = 4520.
		/// </summary>
		public static string GetString421()
		{
			return StringDecryptor.CachedStrings[421] ?? StringDecryptor.DecodeString(421, 4514, 6);
		}

		/// <summary>
		/// Two five-byte slices follow one another, at 4520 and 4525.
		/// </summary>
		public static string GetString422()
		{
			return StringDecryptor.CachedStrings[422] ?? StringDecryptor.DecodeString(422, 4520, 5);
		}

		public static string GetString423()
		{
			return StringDecryptor.CachedStrings[423] ?? StringDecryptor.DecodeString(423, 4525, 5);
		}

		/// <summary>
		/// Bytes 4530 through 4535.
		/// </summary>
		public static string GetString424()
		{
			return StringDecryptor.CachedStrings[424] ?? StringDecryptor.DecodeString(424, 4530, 6);
		}

		/// <summary>
		/// 4536 + 4 = 4540, the first of three nine-byte slices.
		/// </summary>
		public static string GetString425()
		{
			return StringDecryptor.CachedStrings[425] ?? StringDecryptor.DecodeString(425, 4536, 4);
		}

		/// <summary>
		/// Three nine-byte slices run back to back: 4540, 4549 and 4558. Each start is 9 more than
		/// the one before.
		/// </summary>
		public static string GetString426()
		{
			return StringDecryptor.CachedStrings[426] ?? StringDecryptor.DecodeString(426, 4540, 9);
		}

		public static string GetString427()
		{
			return StringDecryptor.CachedStrings[427] ?? StringDecryptor.DecodeString(427, 4549, 9);
		}

		/// <summary>
		/// The third of those, 4558 through 4566.
		/// </summary>
		public static string GetString428()
		{
			return StringDecryptor.CachedStrings[428] ?? StringDecryptor.DecodeString(428, 4558, 9);
		}

		/// <summary>
		/// 4567 + 6 = 4573.
		/// </summary>
		public static string GetString429()
		{
			return StringDecryptor.CachedStrings[429] ?? StringDecryptor.DecodeString(429, 4567, 6);
		}

		public static string GetString430()
		{
			return StringDecryptor.CachedStrings[430] ?? StringDecryptor.DecodeString(430, 4573, 5);
		}

		public static string GetString431()
		{
			return StringDecryptor.CachedStrings[431] ?? StringDecryptor.DecodeString(431, 4578, 5);
		}

		public static string GetString432()
		{
			return StringDecryptor.CachedStrings[432] ?? StringDecryptor.DecodeString(432, 4583, 6);
		}

		/// <summary>
		/// A four-byte slice, 4589 through 4592.
		/// </summary>
		public static string GetString433()
		{
			return StringDecryptor.CachedStrings[433] ?? StringDecryptor.DecodeString(433, 4589, 4);
		}

		public static string GetString434()
		{
			return StringDecryptor.CachedStrings[434] ?? StringDecryptor.DecodeString(434, 4593, 6);
		}

		public static string GetString435()
		{
			return StringDecryptor.CachedStrings[435] ?? StringDecryptor.DecodeString(435, 4599, 7);
		}

		/// <summary>
		/// Nine bytes from 4606 end at 4614.
		/// </summary>
		public static string GetString436()
		{
			return StringDecryptor.CachedStrings[436] ?? StringDecryptor.DecodeString(436, 4606, 9);
		}

		public static string GetString437()
		{
			return StringDecryptor.CachedStrings[437] ?? StringDecryptor.DecodeString(437, 4615, 6);
		}

		public static string GetString438()
		{
			return StringDecryptor.CachedStrings[438] ?? StringDecryptor.DecodeString(438, 4621, 5);
		}

		public static string GetString439()
		{
			return StringDecryptor.CachedStrings[439] ?? StringDecryptor.DecodeString(439, 4626, 5);
		}

		public static string GetString440()
		{
			return StringDecryptor.CachedStrings[440] ?? StringDecryptor.DecodeString(440, 4631, 6);
		}

		/// <summary>
		/// Three bytes, 4637 through 4639.
		/// </summary>
		public static string GetString441()
		{
			return StringDecryptor.CachedStrings[441] ?? StringDecryptor.DecodeString(441, 4637, 3);
		}

		public static string GetString442()
		{
			return StringDecryptor.CachedStrings[442] ?? StringDecryptor.DecodeString(442, 4640, 4);
		}

		/// <summary>
		/// Two more back-to-back nine-byte slices: 4644 here and 4653 next.
		/// </summary>
		public static string GetString443()
		{
			return StringDecryptor.CachedStrings[443] ?? StringDecryptor.DecodeString(443, 4644, 9);
		}

		public static string GetString444()
		{
			return StringDecryptor.CachedStrings[444] ?? StringDecryptor.DecodeString(444, 4653, 9);
		}

		/// <summary>
		/// The lengths 6, 5, 5, 6 seen from GetString429 come back here from 4662.
		/// </summary>
		public static string GetString445()
		{
			return StringDecryptor.CachedStrings[445] ?? StringDecryptor.DecodeString(445, 4662, 6);
		}

		public static string GetString446()
		{
			return StringDecryptor.CachedStrings[446] ?? StringDecryptor.DecodeString(446, 4668, 5);
		}

		public static string GetString447()
		{
			return StringDecryptor.CachedStrings[447] ?? StringDecryptor.DecodeString(447, 4673, 5);
		}

		public static string GetString448()
		{
			return StringDecryptor.CachedStrings[448] ?? StringDecryptor.DecodeString(448, 4678, 6);
		}

		/// <summary>
		/// 4684 + 3 = 4687.
		/// </summary>
		public static string GetString449()
		{
			return StringDecryptor.CachedStrings[449] ?? StringDecryptor.DecodeString(449, 4684, 3);
		}

		public static string GetString450()
		{
			return StringDecryptor.CachedStrings[450] ?? StringDecryptor.DecodeString(450, 4687, 7);
		}

		public static string GetString451()
		{
			return StringDecryptor.CachedStrings[451] ?? StringDecryptor.DecodeString(451, 4694, 7);
		}

		/// <summary>
		/// 4701 + 9 = 4710.
		/// </summary>
		public static string GetString452()
		{
			return StringDecryptor.CachedStrings[452] ?? StringDecryptor.DecodeString(452, 4701, 9);
		}

		public static string GetString453()
		{
			return StringDecryptor.CachedStrings[453] ?? StringDecryptor.DecodeString(453, 4710, 6);
		}

		public static string GetString454()
		{
			return StringDecryptor.CachedStrings[454] ?? StringDecryptor.DecodeString(454, 4716, 5);
		}

		public static string GetString455()
		{
			return StringDecryptor.CachedStrings[455] ?? StringDecryptor.DecodeString(455, 4721, 5);
		}

		public static string GetString456()
		{
			return StringDecryptor.CachedStrings[456] ?? StringDecryptor.DecodeString(456, 4726, 6);
		}

		/// <summary>
		/// Bytes 4732 through 4734.
		/// </summary>
		public static string GetString457()
		{
			return StringDecryptor.CachedStrings[457] ?? StringDecryptor.DecodeString(457, 4732, 3);
		}

		public static string GetString458()
		{
			return StringDecryptor.CachedStrings[458] ?? StringDecryptor.DecodeString(458, 4735, 6);
		}

		public static string GetString459()
		{
			return StringDecryptor.CachedStrings[459] ?? StringDecryptor.DecodeString(459, 4741, 9);
		}

		public static string GetString460()
		{
			return StringDecryptor.CachedStrings[460] ?? StringDecryptor.DecodeString(460, 4750, 9);
		}

		public static string GetString461()
		{
			return StringDecryptor.CachedStrings[461] ?? StringDecryptor.DecodeString(461, 4759, 6);
		}

		public static string GetString462()
		{
			return StringDecryptor.CachedStrings[462] ?? StringDecryptor.DecodeString(462, 4765, 5);
		}

		public static string GetString463()
		{
			return StringDecryptor.CachedStrings[463] ?? StringDecryptor.DecodeString(463, 4770, 5);
		}

		public static string GetString464()
		{
			return StringDecryptor.CachedStrings[464] ?? StringDecryptor.DecodeString(464, 4775, 6);
		}

		public static string GetString465()
		{
			return StringDecryptor.CachedStrings[465] ?? StringDecryptor.DecodeString(465, 4781, 3);
		}

		public static string GetString466()
		{
			return StringDecryptor.CachedStrings[466] ?? StringDecryptor.DecodeString(466, 4784, 7);
		}

		public static string GetString467()
		{
			return StringDecryptor.CachedStrings[467] ?? StringDecryptor.DecodeString(467, 4791, 7);
		}

		/// <summary>
		/// Eight bytes from 4798 end at 4805.
		/// </summary>
		public static string GetString468()
		{
			return StringDecryptor.CachedStrings[468] ?? StringDecryptor.DecodeString(468, 4798, 8);
		}

		public static string GetString469()
		{
			return StringDecryptor.CachedStrings[469] ?? StringDecryptor.DecodeString(469, 4806, 6);
		}

		/// <summary>
		/// Bytes 4812 through 4819. GetString471 has the same length at 4820.
		/// </summary>
		public static string GetString470()
		{
			return StringDecryptor.CachedStrings[470] ?? StringDecryptor.DecodeString(470, 4812, 8);
		}

		public static string GetString471()
		{
			return StringDecryptor.CachedStrings[471] ?? StringDecryptor.DecodeString(471, 4820, 8);
		}

		/// <summary>
		/// 4828 + 9 = 4837.
		/// </summary>
		public static string GetString472()
		{
			return StringDecryptor.CachedStrings[472] ?? StringDecryptor.DecodeString(472, 4828, 9);
		}

		public static string GetString473()
		{
			return StringDecryptor.CachedStrings[473] ?? StringDecryptor.DecodeString(473, 4837, 3);
		}

		public static string GetString474()
		{
			return StringDecryptor.CachedStrings[474] ?? StringDecryptor.DecodeString(474, 4840, 6);
		}

		public static string GetString475()
		{
			return StringDecryptor.CachedStrings[475] ?? StringDecryptor.DecodeString(475, 4846, 9);
		}

		public static string GetString476()
		{
			return StringDecryptor.CachedStrings[476] ?? StringDecryptor.DecodeString(476, 4855, 8);
		}

		public static string GetString477()
		{
			return StringDecryptor.CachedStrings[477] ?? StringDecryptor.DecodeString(477, 4863, 6);
		}

		public static string GetString478()
		{
			return StringDecryptor.CachedStrings[478] ?? StringDecryptor.DecodeString(478, 4869, 5);
		}

		public static string GetString479()
		{
			return StringDecryptor.CachedStrings[479] ?? StringDecryptor.DecodeString(479, 4874, 5);
		}

		public static string GetString480()
		{
			return StringDecryptor.CachedStrings[480] ?? StringDecryptor.DecodeString(480, 4879, 6);
		}

		/// <summary>
		/// A three-byte slice at 4885 closes the mixed lengths. From GetString482 on, six-byte
		/// slices dominate.
		/// </summary>
		public static string GetString481()
		{
			return StringDecryptor.CachedStrings[481] ?? StringDecryptor.DecodeString(481, 4885, 3);
		}

		/// <summary>
		/// Six six-byte slices start here, 4888 through 4923, before GetString488's nine bytes.
		/// </summary>
		public static string GetString482()
		{
			return StringDecryptor.CachedStrings[482] ?? StringDecryptor.DecodeString(482, 4888, 6);
		}

		public static string GetString483()
		{
			return StringDecryptor.CachedStrings[483] ?? StringDecryptor.DecodeString(483, 4894, 6);
		}

		public static string GetString484()
		{
			return StringDecryptor.CachedStrings[484] ?? StringDecryptor.DecodeString(484, 4900, 6);
		}

		public static string GetString485()
		{
			return StringDecryptor.CachedStrings[485] ?? StringDecryptor.DecodeString(485, 4906, 6);
		}

		public static string GetString486()
		{
			return StringDecryptor.CachedStrings[486] ?? StringDecryptor.DecodeString(486, 4912, 6);
		}

		public static string GetString487()
		{
			return StringDecryptor.CachedStrings[487] ?? StringDecryptor.DecodeString(487, 4918, 6);
		}

		/// <summary>
		/// 4924 + 9 = 4933. After this, seven six-byte slices follow before the next nine.
		/// </summary>
		public static string GetString488()
		{
			return StringDecryptor.CachedStrings[488] ?? StringDecryptor.DecodeString(488, 4924, 9);
		}

		/// <summary>
		/// Starts 4933, 4939, 4945 and onward each add 6, through GetString495 at 4969.
		/// </summary>
		public static string GetString489()
		{
			return StringDecryptor.CachedStrings[489] ?? StringDecryptor.DecodeString(489, 4933, 6);
		}

		public static string GetString490()
		{
			return StringDecryptor.CachedStrings[490] ?? StringDecryptor.DecodeString(490, 4939, 6);
		}

		public static string GetString491()
		{
			return StringDecryptor.CachedStrings[491] ?? StringDecryptor.DecodeString(491, 4945, 6);
		}

		public static string GetString492()
		{
			return StringDecryptor.CachedStrings[492] ?? StringDecryptor.DecodeString(492, 4951, 6);
		}

		public static string GetString493()
		{
			return StringDecryptor.CachedStrings[493] ?? StringDecryptor.DecodeString(493, 4957, 6);
		}

		public static string GetString494()
		{
			return StringDecryptor.CachedStrings[494] ?? StringDecryptor.DecodeString(494, 4963, 6);
		}

		public static string GetString495()
		{
			return StringDecryptor.CachedStrings[495] ?? StringDecryptor.DecodeString(495, 4969, 6);
		}

		/// <summary>
		/// The next nine-byte slice, 4975 through 4983. The seven-sixes-then-nine pattern repeats
		/// from here.
		/// </summary>
		public static string GetString496()
		{
			return StringDecryptor.CachedStrings[496] ?? StringDecryptor.DecodeString(496, 4975, 9);
		}

		/// <summary>
		/// 4984 + 6 = 4990.
		/// </summary>
		public static string GetString497()
		{
			return StringDecryptor.CachedStrings[497] ?? StringDecryptor.DecodeString(497, 4984, 6);
		}

		public static string GetString498()
		{
			return StringDecryptor.CachedStrings[498] ?? StringDecryptor.DecodeString(498, 4990, 6);
		}

		public static string GetString499()
		{
			return StringDecryptor.CachedStrings[499] ?? StringDecryptor.DecodeString(499, 4996, 6);
		}

		public static string GetString500()
		{
			return StringDecryptor.CachedStrings[500] ?? StringDecryptor.DecodeString(500, 5002, 6);
		}

		public static string GetString501()
		{
			return StringDecryptor.CachedStrings[501] ?? StringDecryptor.DecodeString(501, 5008, 6);
		}

		public static string GetString502()
		{
			return StringDecryptor.CachedStrings[502] ?? StringDecryptor.DecodeString(502, 5014, 6);
		}

		public static string GetString503()
		{
			return StringDecryptor.CachedStrings[503] ?? StringDecryptor.DecodeString(503, 5020, 6);
		}

		/// <summary>
		/// Nine bytes at 5026, after seven six-byte slices that began at 4984.
		/// </summary>
		public static string GetString504()
		{
			return StringDecryptor.CachedStrings[504] ?? StringDecryptor.DecodeString(504, 5026, 9);
		}

		public static string GetString505()
		{
			return StringDecryptor.CachedStrings[505] ?? StringDecryptor.DecodeString(505, 5035, 6);
		}

		public static string GetString506()
		{
			return StringDecryptor.CachedStrings[506] ?? StringDecryptor.DecodeString(506, 5041, 6);
		}

		public static string GetString507()
		{
			return StringDecryptor.CachedStrings[507] ?? StringDecryptor.DecodeString(507, 5047, 6);
		}

		public static string GetString508()
		{
			return StringDecryptor.CachedStrings[508] ?? StringDecryptor.DecodeString(508, 5053, 6);
		}

		public static string GetString509()
		{
			return StringDecryptor.CachedStrings[509] ?? StringDecryptor.DecodeString(509, 5059, 6);
		}

		public static string GetString510()
		{
			return StringDecryptor.CachedStrings[510] ?? StringDecryptor.DecodeString(510, 5065, 6);
		}

		public static string GetString511()
		{
			return StringDecryptor.CachedStrings[511] ?? StringDecryptor.DecodeString(511, 5071, 6);
		}

		/// <summary>
		/// The nine at 5077 ends at 5085, and GetString513 resumes at 5086.
		/// </summary>
		public static string GetString512()
		{
			return StringDecryptor.CachedStrings[512] ?? StringDecryptor.DecodeString(512, 5077, 9);
		}

		public static string GetString513()
		{
			return StringDecryptor.CachedStrings[513] ?? StringDecryptor.DecodeString(513, 5086, 6);
		}

		public static string GetString514()
		{
			return StringDecryptor.CachedStrings[514] ?? StringDecryptor.DecodeString(514, 5092, 6);
		}

		public static string GetString515()
		{
			return StringDecryptor.CachedStrings[515] ?? StringDecryptor.DecodeString(515, 5098, 6);
		}

		public static string GetString516()
		{
			return StringDecryptor.CachedStrings[516] ?? StringDecryptor.DecodeString(516, 5104, 6);
		}

		public static string GetString517()
		{
			return StringDecryptor.CachedStrings[517] ?? StringDecryptor.DecodeString(517, 5110, 6);
		}

		public static string GetString518()
		{
			return StringDecryptor.CachedStrings[518] ?? StringDecryptor.DecodeString(518, 5116, 6);
		}

		public static string GetString519()
		{
			return StringDecryptor.CachedStrings[519] ?? StringDecryptor.DecodeString(519, 5122, 6);
		}

		/// <summary>
		/// Nine bytes, 5128 through 5136.
		/// </summary>
		public static string GetString520()
		{
			return StringDecryptor.CachedStrings[520] ?? StringDecryptor.DecodeString(520, 5128, 9);
		}

		public static string GetString521()
		{
			return StringDecryptor.CachedStrings[521] ?? StringDecryptor.DecodeString(521, 5137, 6);
		}

		public static string GetString522()
		{
			return StringDecryptor.CachedStrings[522] ?? StringDecryptor.DecodeString(522, 5143, 6);
		}

		public static string GetString523()
		{
			return StringDecryptor.CachedStrings[523] ?? StringDecryptor.DecodeString(523, 5149, 6);
		}

		public static string GetString524()
		{
			return StringDecryptor.CachedStrings[524] ?? StringDecryptor.DecodeString(524, 5155, 6);
		}

		public static string GetString525()
		{
			return StringDecryptor.CachedStrings[525] ?? StringDecryptor.DecodeString(525, 5161, 6);
		}

		public static string GetString526()
		{
			return StringDecryptor.CachedStrings[526] ?? StringDecryptor.DecodeString(526, 5167, 6);
		}

		public static string GetString527()
		{
			return StringDecryptor.CachedStrings[527] ?? StringDecryptor.DecodeString(527, 5173, 6);
		}

		/// <summary>
		/// The last nine of this repeating pattern, 5179 through 5187.
		/// </summary>
		public static string GetString528()
		{
			return StringDecryptor.CachedStrings[528] ?? StringDecryptor.DecodeString(528, 5179, 9);
		}

		/// <summary>
		/// One six-byte slice, 5188 through 5193, sits between two nine-byte slices.
		/// </summary>
		public static string GetString529()
		{
			return StringDecryptor.CachedStrings[529] ?? StringDecryptor.DecodeString(529, 5188, 6);
		}

		/// <summary>
		/// Six nine-byte slices follow one another from 5194. Starts rise by 9 each: 5194, 5203,
		/// 5212, 5221, 5230, 5239.
		/// </summary>
		public static string GetString530()
		{
			return StringDecryptor.CachedStrings[530] ?? StringDecryptor.DecodeString(530, 5194, 9);
		}

		public static string GetString531()
		{
			return StringDecryptor.CachedStrings[531] ?? StringDecryptor.DecodeString(531, 5203, 9);
		}

		public static string GetString532()
		{
			return StringDecryptor.CachedStrings[532] ?? StringDecryptor.DecodeString(532, 5212, 9);
		}

		public static string GetString533()
		{
			return StringDecryptor.CachedStrings[533] ?? StringDecryptor.DecodeString(533, 5221, 9);
		}

		public static string GetString534()
		{
			return StringDecryptor.CachedStrings[534] ?? StringDecryptor.DecodeString(534, 5230, 9);
		}

		/// <summary>
		/// The last of those, 5239 through 5247.
		/// </summary>
		public static string GetString535()
		{
			return StringDecryptor.CachedStrings[535] ?? StringDecryptor.DecodeString(535, 5239, 9);
		}

		/// <summary>
		/// Four bytes, 5248 through 5251, break the run of nines.
		/// </summary>
		public static string GetString536()
		{
			return StringDecryptor.CachedStrings[536] ?? StringDecryptor.DecodeString(536, 5248, 4);
		}

		/// <summary>
		/// 5252 + 9 = 5261.
		/// </summary>
		public static string GetString537()
		{
			return StringDecryptor.CachedStrings[537] ?? StringDecryptor.DecodeString(537, 5252, 9);
		}

		/// <summary>
		/// Six six-byte slices from 5261 end at 5296.
		/// </summary>
		public static string GetString538()
		{
			return StringDecryptor.CachedStrings[538] ?? StringDecryptor.DecodeString(538, 5261, 6);
		}

		public static string GetString539()
		{
			return StringDecryptor.CachedStrings[539] ?? StringDecryptor.DecodeString(539, 5267, 6);
		}

		public static string GetString540()
		{
			return StringDecryptor.CachedStrings[540] ?? StringDecryptor.DecodeString(540, 5273, 6);
		}

		public static string GetString541()
		{
			return StringDecryptor.CachedStrings[541] ?? StringDecryptor.DecodeString(541, 5279, 6);
		}

		public static string GetString542()
		{
			return StringDecryptor.CachedStrings[542] ?? StringDecryptor.DecodeString(542, 5285, 6);
		}

		public static string GetString543()
		{
			return StringDecryptor.CachedStrings[543] ?? StringDecryptor.DecodeString(543, 5291, 6);
		}

		/// <summary>
		/// Nine bytes, 5297 through 5305.
		/// </summary>
		public static string GetString544()
		{
			return StringDecryptor.CachedStrings[544] ?? StringDecryptor.DecodeString(544, 5297, 9);
		}

		/// <summary>
		/// 5306 + 6 = 5312, where a block of seven-byte slices begins.
		/// </summary>
		public static string GetString545()
		{
			return StringDecryptor.CachedStrings[545] ?? StringDecryptor.DecodeString(545, 5306, 6);
		}

		/// <summary>
		/// Seven-byte slices run from 5312. GetString552 then takes 10, and the sevens resume.
		/// </summary>
		public static string GetString546()
		{
			return StringDecryptor.CachedStrings[546] ?? StringDecryptor.DecodeString(546, 5312, 7);
		}

		public static string GetString547()
		{
			return StringDecryptor.CachedStrings[547] ?? StringDecryptor.DecodeString(547, 5319, 7);
		}

		public static string GetString548()
		{
			return StringDecryptor.CachedStrings[548] ?? StringDecryptor.DecodeString(548, 5326, 7);
		}

		public static string GetString549()
		{
			return StringDecryptor.CachedStrings[549] ?? StringDecryptor.DecodeString(549, 5333, 7);
		}

		public static string GetString550()
		{
			return StringDecryptor.CachedStrings[550] ?? StringDecryptor.DecodeString(550, 5340, 7);
		}

		public static string GetString551()
		{
			return StringDecryptor.CachedStrings[551] ?? StringDecryptor.DecodeString(551, 5347, 7);
		}

		/// <summary>
		/// Ten bytes, 5354 through 5363.
		/// </summary>
		public static string GetString552()
		{
			return StringDecryptor.CachedStrings[552] ?? StringDecryptor.DecodeString(552, 5354, 10);
		}

		public static string GetString553()
		{
			return StringDecryptor.CachedStrings[553] ?? StringDecryptor.DecodeString(553, 5364, 7);
		}

		public static string GetString554()
		{
			return StringDecryptor.CachedStrings[554] ?? StringDecryptor.DecodeString(554, 5371, 7);
		}

		/// <summary>
		/// 5378 + 7 = 5385.
		/// </summary>
		public static string GetString555()
		{
			return StringDecryptor.CachedStrings[555] ?? StringDecryptor.DecodeString(555, 5378, 7);
		}

		public static string GetString556()
		{
			return StringDecryptor.CachedStrings[556] ?? StringDecryptor.DecodeString(556, 5385, 7);
		}

		public static string GetString557()
		{
			return StringDecryptor.CachedStrings[557] ?? StringDecryptor.DecodeString(557, 5392, 7);
		}

		public static string GetString558()
		{
			return StringDecryptor.CachedStrings[558] ?? StringDecryptor.DecodeString(558, 5399, 7);
		}

		public static string GetString559()
		{
			return StringDecryptor.CachedStrings[559] ?? StringDecryptor.DecodeString(559, 5406, 7);
		}

		/// <summary>
		/// Another ten-byte slice, 5413 through 5422.
		/// </summary>
		public static string GetString560()
		{
			return StringDecryptor.CachedStrings[560] ?? StringDecryptor.DecodeString(560, 5413, 10);
		}

		public static string GetString561()
		{
			return StringDecryptor.CachedStrings[561] ?? StringDecryptor.DecodeString(561, 5423, 7);
		}

		/// <summary>
		/// Six five-byte slices start here at 5430, followed by an eight at 5460.
		/// </summary>
		public static string GetString562()
		{
			return StringDecryptor.CachedStrings[562] ?? StringDecryptor.DecodeString(562, 5430, 5);
		}

		public static string GetString563()
		{
			return StringDecryptor.CachedStrings[563] ?? StringDecryptor.DecodeString(563, 5435, 5);
		}

		public static string GetString564()
		{
			return StringDecryptor.CachedStrings[564] ?? StringDecryptor.DecodeString(564, 5440, 5);
		}

		public static string GetString565()
		{
			return StringDecryptor.CachedStrings[565] ?? StringDecryptor.DecodeString(565, 5445, 5);
		}

		public static string GetString566()
		{
			return StringDecryptor.CachedStrings[566] ?? StringDecryptor.DecodeString(566, 5450, 5);
		}

		public static string GetString567()
		{
			return StringDecryptor.CachedStrings[567] ?? StringDecryptor.DecodeString(567, 5455, 5);
		}

		/// <summary>
		/// Bytes 5460 through 5467. 5460 + 8 = 5468.
		/// </summary>
		public static string GetString568()
		{
			return StringDecryptor.CachedStrings[568] ?? StringDecryptor.DecodeString(568, 5460, 8);
		}

		public static string GetString569()
		{
			return StringDecryptor.CachedStrings[569] ?? StringDecryptor.DecodeString(569, 5468, 5);
		}

		/// <summary>
		/// Seven-byte slices again from 5473, through GetString575 at 5508.
		/// </summary>
		public static string GetString570()
		{
			return StringDecryptor.CachedStrings[570] ?? StringDecryptor.DecodeString(570, 5473, 7);
		}

		public static string GetString571()
		{
			return StringDecryptor.CachedStrings[571] ?? StringDecryptor.DecodeString(571, 5480, 7);
		}

		public static string GetString572()
		{
			return StringDecryptor.CachedStrings[572] ?? StringDecryptor.DecodeString(572, 5487, 7);
		}

		public static string GetString573()
		{
			return StringDecryptor.CachedStrings[573] ?? StringDecryptor.DecodeString(573, 5494, 7);
		}

		public static string GetString574()
		{
			return StringDecryptor.CachedStrings[574] ?? StringDecryptor.DecodeString(574, 5501, 7);
		}

		public static string GetString575()
		{
			return StringDecryptor.CachedStrings[575] ?? StringDecryptor.DecodeString(575, 5508, 7);
		}

		/// <summary>
		/// Ten bytes at 5515. The sevens-then-ten grouping from GetString546 repeats here.
		/// </summary>
		public static string GetString576()
		{
			return StringDecryptor.CachedStrings[576] ?? StringDecryptor.DecodeString(576, 5515, 10);
		}

		public static string GetString577()
		{
			return StringDecryptor.CachedStrings[577] ?? StringDecryptor.DecodeString(577, 5525, 7);
		}

		/// <summary>
		/// Five-byte slices from 5532 rise by 5 each, through GetString583 at 5557.
		/// </summary>
		public static string GetString578()
		{
			return StringDecryptor.CachedStrings[578] ?? StringDecryptor.DecodeString(578, 5532, 5);
		}

		public static string GetString579()
		{
			return StringDecryptor.CachedStrings[579] ?? StringDecryptor.DecodeString(579, 5537, 5);
		}

		public static string GetString580()
		{
			return StringDecryptor.CachedStrings[580] ?? StringDecryptor.DecodeString(580, 5542, 5);
		}

		public static string GetString581()
		{
			return StringDecryptor.CachedStrings[581] ?? StringDecryptor.DecodeString(581, 5547, 5);
		}

		public static string GetString582()
		{
			return StringDecryptor.CachedStrings[582] ?? StringDecryptor.DecodeString(582, 5552, 5);
		}

		public static string GetString583()
		{
			return StringDecryptor.CachedStrings[583] ?? StringDecryptor.DecodeString(583, 5557, 5);
		}

		/// <summary>
		/// An eight-byte slice, 5562 through 5569.
		/// </summary>
		public static string GetString584()
		{
			return StringDecryptor.CachedStrings[584] ?? StringDecryptor.DecodeString(584, 5562, 8);
		}

		/// <summary>
		/// Seven five-byte slices from 5570 end at 5604, then GetString592 takes 8.
		/// </summary>
		public static string GetString585()
		{
			return StringDecryptor.CachedStrings[585] ?? StringDecryptor.DecodeString(585, 5570, 5);
		}

		public static string GetString586()
		{
			return StringDecryptor.CachedStrings[586] ?? StringDecryptor.DecodeString(586, 5575, 5);
		}

		public static string GetString587()
		{
			return StringDecryptor.CachedStrings[587] ?? StringDecryptor.DecodeString(587, 5580, 5);
		}

		public static string GetString588()
		{
			return StringDecryptor.CachedStrings[588] ?? StringDecryptor.DecodeString(588, 5585, 5);
		}

		public static string GetString589()
		{
			return StringDecryptor.CachedStrings[589] ?? StringDecryptor.DecodeString(589, 5590, 5);
		}

		public static string GetString590()
		{
			return StringDecryptor.CachedStrings[590] ?? StringDecryptor.DecodeString(590, 5595, 5);
		}

		public static string GetString591()
		{
			return StringDecryptor.CachedStrings[591] ?? StringDecryptor.DecodeString(591, 5600, 5);
		}

		/// <summary>
		/// 5605 + 8 = 5613.
		/// </summary>
		public static string GetString592()
		{
			return StringDecryptor.CachedStrings[592] ?? StringDecryptor.DecodeString(592, 5605, 8);
		}

		public static string GetString593()
		{
			return StringDecryptor.CachedStrings[593] ?? StringDecryptor.DecodeString(593, 5613, 5);
		}

		/// <summary>
		/// Four-byte slices from 5618 step by 4, through GetString599 at 5638.
		/// </summary>
		public static string GetString594()
		{
			return StringDecryptor.CachedStrings[594] ?? StringDecryptor.DecodeString(594, 5618, 4);
		}

		public static string GetString595()
		{
			return StringDecryptor.CachedStrings[595] ?? StringDecryptor.DecodeString(595, 5622, 4);
		}

		public static string GetString596()
		{
			return StringDecryptor.CachedStrings[596] ?? StringDecryptor.DecodeString(596, 5626, 4);
		}

		public static string GetString597()
		{
			return StringDecryptor.CachedStrings[597] ?? StringDecryptor.DecodeString(597, 5630, 4);
		}

		public static string GetString598()
		{
			return StringDecryptor.CachedStrings[598] ?? StringDecryptor.DecodeString(598, 5634, 4);
		}

		public static string GetString599()
		{
			return StringDecryptor.CachedStrings[599] ?? StringDecryptor.DecodeString(599, 5638, 4);
		}

		/// <summary>
		/// Seven bytes, 5642 through 5648, between two runs of fours.
		/// </summary>
		public static string GetString600()
		{
			return StringDecryptor.CachedStrings[600] ?? StringDecryptor.DecodeString(600, 5642, 7);
		}

		public static string GetString601()
		{
			return StringDecryptor.CachedStrings[601] ?? StringDecryptor.DecodeString(601, 5649, 4);
		}

		public static string GetString602()
		{
			return StringDecryptor.CachedStrings[602] ?? StringDecryptor.DecodeString(602, 5653, 4);
		}

		public static string GetString603()
		{
			return StringDecryptor.CachedStrings[603] ?? StringDecryptor.DecodeString(603, 5657, 4);
		}

		public static string GetString604()
		{
			return StringDecryptor.CachedStrings[604] ?? StringDecryptor.DecodeString(604, 5661, 4);
		}

		public static string GetString605()
		{
			return StringDecryptor.CachedStrings[605] ?? StringDecryptor.DecodeString(605, 5665, 4);
		}

		public static string GetString606()
		{
			return StringDecryptor.CachedStrings[606] ?? StringDecryptor.DecodeString(606, 5669, 4);
		}

		public static string GetString607()
		{
			return StringDecryptor.CachedStrings[607] ?? StringDecryptor.DecodeString(607, 5673, 4);
		}

		/// <summary>
		/// Another seven at 5677, after seven four-byte slices from 5649.
		/// </summary>
		public static string GetString608()
		{
			return StringDecryptor.CachedStrings[608] ?? StringDecryptor.DecodeString(608, 5677, 7);
		}

		public static string GetString609()
		{
			return StringDecryptor.CachedStrings[609] ?? StringDecryptor.DecodeString(609, 5684, 4);
		}

		/// <summary>
		/// Two six-byte slices at 5688 and 5694.
		/// </summary>
		public static string GetString610()
		{
			return StringDecryptor.CachedStrings[610] ?? StringDecryptor.DecodeString(610, 5688, 6);
		}

		public static string GetString611()
		{
			return StringDecryptor.CachedStrings[611] ?? StringDecryptor.DecodeString(611, 5694, 6);
		}

		public static string GetString612()
		{
			return StringDecryptor.CachedStrings[612] ?? StringDecryptor.DecodeString(612, 5700, 7);
		}

		public static string GetString613()
		{
			return StringDecryptor.CachedStrings[613] ?? StringDecryptor.DecodeString(613, 5707, 4);
		}

		/// <summary>
		/// Nine bytes, 5711 through 5719.
		/// </summary>
		public static string GetString614()
		{
			return StringDecryptor.CachedStrings[614] ?? StringDecryptor.DecodeString(614, 5711, 9);
		}

		public static string GetString615()
		{
			return StringDecryptor.CachedStrings[615] ?? StringDecryptor.DecodeString(615, 5720, 7);
		}

		public static string GetString616()
		{
			return StringDecryptor.CachedStrings[616] ?? StringDecryptor.DecodeString(616, 5727, 7);
		}

		/// <summary>
		/// 5734 + 8 = 5742.
		/// </summary>
		public static string GetString617()
		{
			return StringDecryptor.CachedStrings[617] ?? StringDecryptor.DecodeString(617, 5734, 8);
		}

		public static string GetString618()
		{
			return StringDecryptor.CachedStrings[618] ?? StringDecryptor.DecodeString(618, 5742, 5);
		}

		/// <summary>
		/// Three bytes, 5747 through 5749.
		/// </summary>
		public static string GetString619()
		{
			return StringDecryptor.CachedStrings[619] ?? StringDecryptor.DecodeString(619, 5747, 3);
		}

		public static string GetString620()
		{
			return StringDecryptor.CachedStrings[620] ?? StringDecryptor.DecodeString(620, 5750, 6);
		}

		public static string GetString621()
		{
			return StringDecryptor.CachedStrings[621] ?? StringDecryptor.DecodeString(621, 5756, 8);
		}

		public static string GetString622()
		{
			return StringDecryptor.CachedStrings[622] ?? StringDecryptor.DecodeString(622, 5764, 8);
		}

		public static string GetString623()
		{
			return StringDecryptor.CachedStrings[623] ?? StringDecryptor.DecodeString(623, 5772, 6);
		}

		public static string GetString624()
		{
			return StringDecryptor.CachedStrings[624] ?? StringDecryptor.DecodeString(624, 5778, 7);
		}

		public static string GetString625()
		{
			return StringDecryptor.CachedStrings[625] ?? StringDecryptor.DecodeString(625, 5785, 8);
		}

		/// <summary>
		/// 5793 + 6 = 5799.
		/// </summary>
		public static string GetString626()
		{
			return StringDecryptor.CachedStrings[626] ?? StringDecryptor.DecodeString(626, 5793, 6);
		}

		public static string GetString627()
		{
			return StringDecryptor.CachedStrings[627] ?? StringDecryptor.DecodeString(627, 5799, 6);
		}

		public static string GetString628()
		{
			return StringDecryptor.CachedStrings[628] ?? StringDecryptor.DecodeString(628, 5805, 7);
		}

		/// <summary>
		/// Two nine-byte slices, 5812 and 5821.
		/// </summary>
		public static string GetString629()
		{
			return StringDecryptor.CachedStrings[629] ?? StringDecryptor.DecodeString(629, 5812, 9);
		}

		public static string GetString630()
		{
			return StringDecryptor.CachedStrings[630] ?? StringDecryptor.DecodeString(630, 5821, 9);
		}

		public static string GetString631()
		{
			return StringDecryptor.CachedStrings[631] ?? StringDecryptor.DecodeString(631, 5830, 7);
		}

		public static string GetString632()
		{
			return StringDecryptor.CachedStrings[632] ?? StringDecryptor.DecodeString(632, 5837, 5);
		}

		public static string GetString633()
		{
			return StringDecryptor.CachedStrings[633] ?? StringDecryptor.DecodeString(633, 5842, 8);
		}

		public static string GetString634()
		{
			return StringDecryptor.CachedStrings[634] ?? StringDecryptor.DecodeString(634, 5850, 5);
		}

		/// <summary>
		/// Three bytes, 5855 through 5857.
		/// </summary>
		public static string GetString635()
		{
			return StringDecryptor.CachedStrings[635] ?? StringDecryptor.DecodeString(635, 5855, 3);
		}

		public static string GetString636()
		{
			return StringDecryptor.CachedStrings[636] ?? StringDecryptor.DecodeString(636, 5858, 6);
		}

		public static string GetString637()
		{
			return StringDecryptor.CachedStrings[637] ?? StringDecryptor.DecodeString(637, 5864, 8);
		}

		public static string GetString638()
		{
			return StringDecryptor.CachedStrings[638] ?? StringDecryptor.DecodeString(638, 5872, 8);
		}

		public static string GetString639()
		{
			return StringDecryptor.CachedStrings[639] ?? StringDecryptor.DecodeString(639, 5880, 8);
		}

		public static string GetString640()
		{
			return StringDecryptor.CachedStrings[640] ?? StringDecryptor.DecodeString(640, 5888, 7);
		}

		public static string GetString641()
		{
			return StringDecryptor.CachedStrings[641] ?? StringDecryptor.DecodeString(641, 5895, 8);
		}

		public static string GetString642()
		{
			return StringDecryptor.CachedStrings[642] ?? StringDecryptor.DecodeString(642, 5903, 6);
		}

		public static string GetString643()
		{
			return StringDecryptor.CachedStrings[643] ?? StringDecryptor.DecodeString(643, 5909, 6);
		}

		public static string GetString644()
		{
			return StringDecryptor.CachedStrings[644] ?? StringDecryptor.DecodeString(644, 5915, 7);
		}

		/// <summary>
		/// Ten bytes, 5922 through 5931, the longest slice in this stretch.
		/// </summary>
		public static string GetString645()
		{
			return StringDecryptor.CachedStrings[645] ?? StringDecryptor.DecodeString(645, 5922, 10);
		}

		public static string GetString646()
		{
			return StringDecryptor.CachedStrings[646] ?? StringDecryptor.DecodeString(646, 5932, 9);
		}

		public static string GetString647()
		{
			return StringDecryptor.CachedStrings[647] ?? StringDecryptor.DecodeString(647, 5941, 7);
		}

		public static string GetString648()
		{
			return StringDecryptor.CachedStrings[648] ?? StringDecryptor.DecodeString(648, 5948, 5);
		}

		public static string GetString649()
		{
			return StringDecryptor.CachedStrings[649] ?? StringDecryptor.DecodeString(649, 5953, 8);
		}

		public static string GetString650()
		{
			return StringDecryptor.CachedStrings[650] ?? StringDecryptor.DecodeString(650, 5961, 6);
		}

		public static string GetString651()
		{
			return StringDecryptor.CachedStrings[651] ?? StringDecryptor.DecodeString(651, 5967, 7);
		}

		public static string GetString652()
		{
			return StringDecryptor.CachedStrings[652] ?? StringDecryptor.DecodeString(652, 5974, 7);
		}

		public static string GetString653()
		{
			return StringDecryptor.CachedStrings[653] ?? StringDecryptor.DecodeString(653, 5981, 8);
		}

		/// <summary>
		/// 5989 + 9 = 5998.
		/// </summary>
		public static string GetString654()
		{
			return StringDecryptor.CachedStrings[654] ?? StringDecryptor.DecodeString(654, 5989, 9);
		}

		public static string GetString655()
		{
			return StringDecryptor.CachedStrings[655] ?? StringDecryptor.DecodeString(655, 5998, 8);
		}

		public static string GetString656()
		{
			return StringDecryptor.CachedStrings[656] ?? StringDecryptor.DecodeString(656, 6006, 5);
		}

		public static string GetString657()
		{
			return StringDecryptor.CachedStrings[657] ?? StringDecryptor.DecodeString(657, 6011, 8);
		}

		public static string GetString658()
		{
			return StringDecryptor.CachedStrings[658] ?? StringDecryptor.DecodeString(658, 6019, 5);
		}

		public static string GetString659()
		{
			return StringDecryptor.CachedStrings[659] ?? StringDecryptor.DecodeString(659, 6024, 6);
		}

		public static string GetString660()
		{
			return StringDecryptor.CachedStrings[660] ?? StringDecryptor.DecodeString(660, 6030, 6);
		}

		/// <summary>
		/// Two bytes, 6036 and 6037.
		/// </summary>
		public static string GetString661()
		{
			return StringDecryptor.CachedStrings[661] ?? StringDecryptor.DecodeString(661, 6036, 2);
		}

		public static string GetString662()
		{
			return StringDecryptor.CachedStrings[662] ?? StringDecryptor.DecodeString(662, 6038, 8);
		}

		public static string GetString663()
		{
			return StringDecryptor.CachedStrings[663] ?? StringDecryptor.DecodeString(663, 6046, 7);
		}

		/// <summary>
		/// 6053 + 4 = 6057.
		/// </summary>
		public static string GetString664()
		{
			return StringDecryptor.CachedStrings[664] ?? StringDecryptor.DecodeString(664, 6053, 4);
		}

		public static string GetString665()
		{
			return StringDecryptor.CachedStrings[665] ?? StringDecryptor.DecodeString(665, 6057, 8);
		}

		public static string GetString666()
		{
			return StringDecryptor.CachedStrings[666] ?? StringDecryptor.DecodeString(666, 6065, 5);
		}

		public static string GetString667()
		{
			return StringDecryptor.CachedStrings[667] ?? StringDecryptor.DecodeString(667, 6070, 8);
		}

		public static string GetString668()
		{
			return StringDecryptor.CachedStrings[668] ?? StringDecryptor.DecodeString(668, 6078, 6);
		}

		/// <summary>
		/// Two bytes at 6084 and 6085.
		/// </summary>
		public static string GetString669()
		{
			return StringDecryptor.CachedStrings[669] ?? StringDecryptor.DecodeString(669, 6084, 2);
		}

		public static string GetString670()
		{
			return StringDecryptor.CachedStrings[670] ?? StringDecryptor.DecodeString(670, 6086, 8);
		}

		public static string GetString671()
		{
			return StringDecryptor.CachedStrings[671] ?? StringDecryptor.DecodeString(671, 6094, 8);
		}

		public static string GetString672()
		{
			return StringDecryptor.CachedStrings[672] ?? StringDecryptor.DecodeString(672, 6102, 4);
		}

		public static string GetString673()
		{
			return StringDecryptor.CachedStrings[673] ?? StringDecryptor.DecodeString(673, 6106, 8);
		}

		/// <summary>
		/// Six five-byte slices from 6114, then GetString680 takes 8 at 6144.
		/// </summary>
		public static string GetString674()
		{
			return StringDecryptor.CachedStrings[674] ?? StringDecryptor.DecodeString(674, 6114, 5);
		}

		public static string GetString675()
		{
			return StringDecryptor.CachedStrings[675] ?? StringDecryptor.DecodeString(675, 6119, 5);
		}

		public static string GetString676()
		{
			return StringDecryptor.CachedStrings[676] ?? StringDecryptor.DecodeString(676, 6124, 5);
		}

		public static string GetString677()
		{
			return StringDecryptor.CachedStrings[677] ?? StringDecryptor.DecodeString(677, 6129, 5);
		}

		public static string GetString678()
		{
			return StringDecryptor.CachedStrings[678] ?? StringDecryptor.DecodeString(678, 6134, 5);
		}

		public static string GetString679()
		{
			return StringDecryptor.CachedStrings[679] ?? StringDecryptor.DecodeString(679, 6139, 5);
		}

		/// <summary>
		/// Bytes 6144 through 6151.
		/// </summary>
		public static string GetString680()
		{
			return StringDecryptor.CachedStrings[680] ?? StringDecryptor.DecodeString(680, 6144, 8);
		}

		public static string GetString681()
		{
			return StringDecryptor.CachedStrings[681] ?? StringDecryptor.DecodeString(681, 6152, 5);
		}

		public static string GetString682()
		{
			return StringDecryptor.CachedStrings[682] ?? StringDecryptor.DecodeString(682, 6157, 5);
		}

		public static string GetString683()
		{
			return StringDecryptor.CachedStrings[683] ?? StringDecryptor.DecodeString(683, 6162, 5);
		}

		public static string GetString684()
		{
			return StringDecryptor.CachedStrings[684] ?? StringDecryptor.DecodeString(684, 6167, 5);
		}

		public static string GetString685()
		{
			return StringDecryptor.CachedStrings[685] ?? StringDecryptor.DecodeString(685, 6172, 5);
		}

		public static string GetString686()
		{
			return StringDecryptor.CachedStrings[686] ?? StringDecryptor.DecodeString(686, 6177, 5);
		}

		public static string GetString687()
		{
			return StringDecryptor.CachedStrings[687] ?? StringDecryptor.DecodeString(687, 6182, 5);
		}

		/// <summary>
		/// Eight bytes at 6187, after a second run of six fives from 6152.
		/// </summary>
		public static string GetString688()
		{
			return StringDecryptor.CachedStrings[688] ?? StringDecryptor.DecodeString(688, 6187, 8);
		}

		public static string GetString689()
		{
			return StringDecryptor.CachedStrings[689] ?? StringDecryptor.DecodeString(689, 6195, 5);
		}

		/// <summary>
		/// Four-byte slices from 6200 step by 4 up to GetString695 at 6220.
		/// </summary>
		public static string GetString690()
		{
			return StringDecryptor.CachedStrings[690] ?? StringDecryptor.DecodeString(690, 6200, 4);
		}

		public static string GetString691()
		{
			return StringDecryptor.CachedStrings[691] ?? StringDecryptor.DecodeString(691, 6204, 4);
		}

		public static string GetString692()
		{
			return StringDecryptor.CachedStrings[692] ?? StringDecryptor.DecodeString(692, 6208, 4);
		}

		public static string GetString693()
		{
			return StringDecryptor.CachedStrings[693] ?? StringDecryptor.DecodeString(693, 6212, 4);
		}

		public static string GetString694()
		{
			return StringDecryptor.CachedStrings[694] ?? StringDecryptor.DecodeString(694, 6216, 4);
		}

		public static string GetString695()
		{
			return StringDecryptor.CachedStrings[695] ?? StringDecryptor.DecodeString(695, 6220, 4);
		}

		/// <summary>
		/// Seven bytes, 6224 through 6230.
		/// </summary>
		public static string GetString696()
		{
			return StringDecryptor.CachedStrings[696] ?? StringDecryptor.DecodeString(696, 6224, 7);
		}

		public static string GetString697()
		{
			return StringDecryptor.CachedStrings[697] ?? StringDecryptor.DecodeString(697, 6231, 4);
		}

		public static string GetString698()
		{
			return StringDecryptor.CachedStrings[698] ?? StringDecryptor.DecodeString(698, 6235, 4);
		}

		public static string GetString699()
		{
			return StringDecryptor.CachedStrings[699] ?? StringDecryptor.DecodeString(699, 6239, 4);
		}

		public static string GetString700()
		{
			return StringDecryptor.CachedStrings[700] ?? StringDecryptor.DecodeString(700, 6243, 4);
		}

		public static string GetString701()
		{
			return StringDecryptor.CachedStrings[701] ?? StringDecryptor.DecodeString(701, 6247, 4);
		}

		public static string GetString702()
		{
			return StringDecryptor.CachedStrings[702] ?? StringDecryptor.DecodeString(702, 6251, 4);
		}

		public static string GetString703()
		{
			return StringDecryptor.CachedStrings[703] ?? StringDecryptor.DecodeString(703, 6255, 4);
		}

		/// <summary>
		/// Another seven at 6259, after seven four-byte slices from 6231.
		/// </summary>
		public static string GetString704()
		{
			return StringDecryptor.CachedStrings[704] ?? StringDecryptor.DecodeString(704, 6259, 7);
		}

		public static string GetString705()
		{
			return StringDecryptor.CachedStrings[705] ?? StringDecryptor.DecodeString(705, 6266, 4);
		}

		/// <summary>
		/// Four five-byte slices close the numbered accessors. 6285 + 5 = 6290 is where the named
		/// accessors begin.
		/// </summary>
		public static string GetString706()
		{
			return StringDecryptor.CachedStrings[706] ?? StringDecryptor.DecodeString(706, 6270, 5);
		}

		public static string GetString707()
		{
			return StringDecryptor.CachedStrings[707] ?? StringDecryptor.DecodeString(707, 6275, 5);
		}

		public static string GetString708()
		{
			return StringDecryptor.CachedStrings[708] ?? StringDecryptor.DecodeString(708, 6280, 5);
		}

		public static string GetString709()
		{
			return StringDecryptor.CachedStrings[709] ?? StringDecryptor.DecodeString(709, 6285, 5);
		}
	
		/// <summary>
		/// Named accessors use the same cache-then-decode pattern. This one uses slot 710 and bytes
		/// 6290 through 6301.
		/// </summary>
		public static string SettingsFileName()
		{
			return StringDecryptor.CachedStrings[710] ?? StringDecryptor.DecodeString(710, 6290, 12);
		}

		/// <summary>
		/// Slot 711, 16 bytes from 6302. 6302 + 16 = 6318.
		/// </summary>
		public static string WindowTitle()
		{
			return StringDecryptor.CachedStrings[711] ?? StringDecryptor.DecodeString(711, 6302, 16);
		}

		/// <summary>
		/// Three bytes, 6318 through 6320.
		/// </summary>
		public static string VersionToken()
		{
			return StringDecryptor.CachedStrings[712] ?? StringDecryptor.DecodeString(712, 6318, 3);
		}

		/// <summary>
		/// Three 14-byte slices follow one another: 6321, 6335 and 6349.
		/// </summary>
		public static string CreateWindowLog()
		{
			return StringDecryptor.CachedStrings[713] ?? StringDecryptor.DecodeString(713, 6321, 14);
		}

		public static string WindowCreatedLog()
		{
			return StringDecryptor.CachedStrings[714] ?? StringDecryptor.DecodeString(714, 6335, 14);
		}

		public static string DisplayInfoLog()
		{
			return StringDecryptor.CachedStrings[715] ?? StringDecryptor.DecodeString(715, 6349, 14);
		}

		/// <summary>
		/// 20 bytes from 6363 end at 6382.
		/// </summary>
		public static string RenderThreadStartLog()
		{
			return StringDecryptor.CachedStrings[716] ?? StringDecryptor.DecodeString(716, 6363, 20);
		}

		/// <summary>
		/// 30 bytes, 6383 through 6412.
		/// </summary>
		public static string CurrentDirectoryErrorLog()
		{
			return StringDecryptor.CachedStrings[717] ?? StringDecryptor.DecodeString(717, 6383, 30);
		}

		/// <summary>
		/// 6413 + 10 = 6423.
		/// </summary>
		public static string PluginFilePattern()
		{
			return StringDecryptor.CachedStrings[718] ?? StringDecryptor.DecodeString(718, 6413, 10);
		}

		/// <summary>
		/// Three two-byte slices in a row, at 6423, 6425 and 6427, with slots 719 to 721.
		/// </summary>
		public static string CtrlPrefix()
		{
			return StringDecryptor.CachedStrings[719] ?? StringDecryptor.DecodeString(719, 6423, 2);
		}

		public static string ShiftPrefix()
		{
			return StringDecryptor.CachedStrings[720] ?? StringDecryptor.DecodeString(720, 6425, 2);
		}

		public static string AltPrefix()
		{
			return StringDecryptor.CachedStrings[721] ?? StringDecryptor.DecodeString(721, 6427, 2);
		}

		/// <summary>
		/// Four bytes, 6429 through 6432.
		/// </summary>
		public static string VoidTypeName()
		{
			return StringDecryptor.CachedStrings[722] ?? StringDecryptor.DecodeString(722, 6429, 4);
		}

		/// <summary>
		/// 20 bytes from 6433 end at 6452.
		/// </summary>
		public static string ImageOpenErrorMessage()
		{
			return StringDecryptor.CachedStrings[723] ?? StringDecryptor.DecodeString(723, 6433, 20);
		}

		/// <summary>
		/// The highest index, 724, is the last slot of the 725-slot cache. Its slice, 6453 + 20,
		/// ends exactly at 6473, the size of EncodedData.
		/// </summary>
		public static string ImageSeekErrorLog()
		{
			return StringDecryptor.CachedStrings[724] ?? StringDecryptor.DecodeString(724, 6453, 20);
		}

		/// <summary>
		/// The store itself is not part of the sources: a blank placeholder of underscores, exactly
		/// as long as the slices reach (6473 bytes), with one empty cache slot per accessor.
		/// </summary>
		static StringDecryptor()
		{
			// 6473 equals the end of the last slice, 6453 + 20. A slice running past it would fall
			// outside the array.
			StringDecryptor.EncodedData = new byte[6473];
			// The loop runs over the full length, so every entry is overwritten with the
			// underscore byte, 0x5F.
			for (int i = 0; i < StringDecryptor.EncodedData.Length; i++)
			{
				StringDecryptor.EncodedData[i] = (byte)'_';
			}
			// 725 slots cover indices 0 through 724. A new string array starts with every slot
			// null, so the first call to each accessor goes through DecodeString. Because this
			// static constructor runs before any static member is first used, every accessor sees
			// both arrays already assigned.
			StringDecryptor.CachedStrings = new string[725];
		}
	}
}
