/*
 * Holds a table of strings packed into one byte array, which is unscrambled once when the class is
 * first touched, and hands out each string on demand. The static constructor XORs every byte with
 * its own position and 170, so the array holds UTF-8 bytes before any accessor runs. Each numbered
 * accessor names a fixed cache slot, byte offset and byte length. On first use Decode turns that
 * slice into a string and stores it in the slot, and later calls return the stored string without
 * touching the bytes again. The slices sit end to end, each starting where the previous one stops.
 */
using System.Runtime.InteropServices;
using System.Text;
namespace Strings
{
    [StructLayoutAttribute(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class ErrorMessages
    {
        /// <summary>
        /// Scrambled bytes as written in the static constructor, unscrambled in place by its loop;
        /// Decode reads slices of it by offset and length, so any change to the bytes must keep
        /// every accessor's offset and length pointing at the right slice.
        /// </summary>
        internal static byte[] EncryptedData;
        /// <summary>
        /// One slot per accessor, 100 in all, created empty by the static constructor; a null slot
        /// means that string has not been decoded yet, and a filled slot is returned as is.
        /// </summary>
        internal static string[] StringCache;
        /// <summary>
        /// Turns one slice of the unscrambled bytes into a string, stores it in the given slot and
        /// returns it; the caller supplies the slot together with the slice, so the slot number and
        /// slice stay paired only by the accessor's own arguments.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // Offset and length count bytes, not characters, so a character that takes several
            // UTF-8 bytes yields a string shorter than the length given; a slice that runs past
            // the end of the array makes GetString throw ArgumentOutOfRangeException and nothing
            // is cached.
            string value = Encoding.UTF8.GetString(EncryptedData, offset, length);
            // Caching here is what lets the accessors' null-coalescing check skip decoding next
            // time; concurrent first calls may each decode and store the same slice, one after the
            // other.
            StringCache[index] = value;

            return value;
        }
        /// <summary>
        /// Reads slot 0 and decodes only when it is still null; for example, the first call decodes
        /// bytes 0 through 11 (offset 0, length 12) and stores the result, and every later call
        /// returns slot 0 directly.
        /// </summary>
        public static string StringAt0() { return StringCache[0] ?? Decode(0, 0, 12); }
        /// <summary>
        /// Offset 12 is where slot 0's slice ends (0 + 12), and this slice of 6 bytes ends at 18,
        /// which is where slot 2 begins; every accessor below keeps this chaining, so changing one
        /// length means shifting every later offset.
        /// </summary>
        public static string StringAt1() { return StringCache[1] ?? Decode(1, 12, 6); }
        /// <summary>
        /// Slices differ widely in size; this one spans 187 bytes, from 18 up to 205.
        /// </summary>
        public static string StringAt2() { return StringCache[2] ?? Decode(2, 18, 187); }
        public static string StringAt3() { return StringCache[3] ?? Decode(3, 205, 17); }
        public static string StringAt4() { return StringCache[4] ?? Decode(4, 222, 10); }
        public static string StringAt5() { return StringCache[5] ?? Decode(5, 232, 3); }
        public static string StringAt6() { return StringCache[6] ?? Decode(6, 235, 9); }
        public static string StringAt7() { return StringCache[7] ?? Decode(7, 244, 7); }
        public static string StringAt8() { return StringCache[8] ?? Decode(8, 251, 14); }
        public static string StringAt9() { return StringCache[9] ?? Decode(9, 265, 2); }
        public static string StringAt10() { return StringCache[10] ?? Decode(10, 267, 2); }
        public static string StringAt11() { return StringCache[11] ?? Decode(11, 269, 12); }
        public static string StringAt12() { return StringCache[12] ?? Decode(12, 281, 7); }
        public static string StringAt13() { return StringCache[13] ?? Decode(13, 288, 1); }
        public static string StringAt14() { return StringCache[14] ?? Decode(14, 289, 2); }
        public static string StringAt15() { return StringCache[15] ?? Decode(15, 291, 55); }
        public static string StringAt16() { return StringCache[16] ?? Decode(16, 346, 19); }
        public static string StringAt17() { return StringCache[17] ?? Decode(17, 365, 7); }
        public static string StringAt18() { return StringCache[18] ?? Decode(18, 372, 14); }
        public static string StringAt19() { return StringCache[19] ?? Decode(19, 386, 16); }
        public static string StringAt20() { return StringCache[20] ?? Decode(20, 402, 30); }
        public static string StringAt21() { return StringCache[21] ?? Decode(21, 432, 21); }
        public static string StringAt22() { return StringCache[22] ?? Decode(22, 453, 20); }
        public static string StringAt23() { return StringCache[23] ?? Decode(23, 473, 34); }
        public static string StringAt24() { return StringCache[24] ?? Decode(24, 507, 13); }
        /// <summary>
        /// Reads slot 25 the same way as the numbered accessors, with bytes 520 through 536; only
        /// its name differs.
        /// </summary>
        public static string MarkerAttribute() { return StringCache[25] ?? Decode(25, 520, 17); }
        /// <summary>
        /// Reads slot 26, with bytes 537 through 553, continuing straight on from the slice before.
        /// </summary>
        public static string ConfigAttribute() { return StringCache[26] ?? Decode(26, 537, 17); }
        public static string StringAt27() { return StringCache[27] ?? Decode(27, 554, 16); }
        public static string StringAt28() { return StringCache[28] ?? Decode(28, 570, 34); }
        public static string StringAt29() { return StringCache[29] ?? Decode(29, 604, 37); }
        public static string StringAt30() { return StringCache[30] ?? Decode(30, 641, 28); }
        public static string StringAt31() { return StringCache[31] ?? Decode(31, 669, 8); }
        public static string StringAt32() { return StringCache[32] ?? Decode(32, 677, 32); }
        public static string StringAt33() { return StringCache[33] ?? Decode(33, 709, 16); }
        public static string StringAt34() { return StringCache[34] ?? Decode(34, 725, 9); }
        public static string StringAt35() { return StringCache[35] ?? Decode(35, 734, 6); }
        public static string StringAt36() { return StringCache[36] ?? Decode(36, 740, 3); }
        public static string StringAt37() { return StringCache[37] ?? Decode(37, 743, 9); }
        public static string StringAt38() { return StringCache[38] ?? Decode(38, 752, 5); }
        public static string StringAt39() { return StringCache[39] ?? Decode(39, 757, 19); }
        public static string StringAt40() { return StringCache[40] ?? Decode(40, 776, 22); }
        public static string StringAt41() { return StringCache[41] ?? Decode(41, 798, 35); }
        public static string StringAt42() { return StringCache[42] ?? Decode(42, 833, 37); }
        public static string StringAt43() { return StringCache[43] ?? Decode(43, 870, 38); }
        public static string StringAt44() { return StringCache[44] ?? Decode(44, 908, 21); }
        public static string StringAt45() { return StringCache[45] ?? Decode(45, 929, 15); }
        public static string StringAt46() { return StringCache[46] ?? Decode(46, 944, 31); }
        public static string StringAt47() { return StringCache[47] ?? Decode(47, 975, 7); }
        public static string StringAt48() { return StringCache[48] ?? Decode(48, 982, 4); }
        public static string StringAt49() { return StringCache[49] ?? Decode(49, 986, 9); }
        public static string StringAt50() { return StringCache[50] ?? Decode(50, 995, 11); }
        public static string StringAt51() { return StringCache[51] ?? Decode(51, 1006, 4); }
        public static string StringAt52() { return StringCache[52] ?? Decode(52, 1010, 13); }
        public static string StringAt53() { return StringCache[53] ?? Decode(53, 1023, 6); }
        public static string StringAt54() { return StringCache[54] ?? Decode(54, 1029, 10); }
        public static string StringAt55() { return StringCache[55] ?? Decode(55, 1039, 23); }
        public static string StringAt56() { return StringCache[56] ?? Decode(56, 1062, 9); }
        public static string StringAt57() { return StringCache[57] ?? Decode(57, 1071, 34); }
        public static string StringAt58() { return StringCache[58] ?? Decode(58, 1105, 9); }
        public static string StringAt59() { return StringCache[59] ?? Decode(59, 1114, 7); }
        public static string StringAt60() { return StringCache[60] ?? Decode(60, 1121, 19); }
        public static string StringAt61() { return StringCache[61] ?? Decode(61, 1140, 14); }
        public static string StringAt62() { return StringCache[62] ?? Decode(62, 1154, 17); }
        public static string StringAt63() { return StringCache[63] ?? Decode(63, 1171, 35); }
        public static string StringAt64() { return StringCache[64] ?? Decode(64, 1206, 32); }
        public static string StringAt65() { return StringCache[65] ?? Decode(65, 1238, 12); }
        public static string StringAt66() { return StringCache[66] ?? Decode(66, 1250, 44); }
        public static string StringAt67() { return StringCache[67] ?? Decode(67, 1294, 13); }
        public static string StringAt68() { return StringCache[68] ?? Decode(68, 1307, 17); }
        public static string StringAt69() { return StringCache[69] ?? Decode(69, 1324, 24); }
        public static string StringAt70() { return StringCache[70] ?? Decode(70, 1348, 19); }
        public static string StringAt71() { return StringCache[71] ?? Decode(71, 1367, 3); }
        public static string StringAt72() { return StringCache[72] ?? Decode(72, 1370, 4); }
        public static string StringAt73() { return StringCache[73] ?? Decode(73, 1374, 4); }
        public static string StringAt74() { return StringCache[74] ?? Decode(74, 1378, 10); }
        public static string StringAt75() { return StringCache[75] ?? Decode(75, 1388, 19); }
        public static string StringAt76() { return StringCache[76] ?? Decode(76, 1407, 19); }
        public static string StringAt77() { return StringCache[77] ?? Decode(77, 1426, 1); }
        public static string StringAt78() { return StringCache[78] ?? Decode(78, 1427, 1); }
        public static string StringAt79() { return StringCache[79] ?? Decode(79, 1428, 8); }
        public static string StringAt80() { return StringCache[80] ?? Decode(80, 1436, 16); }
        public static string StringAt81() { return StringCache[81] ?? Decode(81, 1452, 6); }
        public static string StringAt82() { return StringCache[82] ?? Decode(82, 1458, 12); }
        public static string StringAt83() { return StringCache[83] ?? Decode(83, 1470, 21); }
        public static string StringAt84() { return StringCache[84] ?? Decode(84, 1491, 26); }
        public static string StringAt85() { return StringCache[85] ?? Decode(85, 1517, 12); }
        public static string StringAt86() { return StringCache[86] ?? Decode(86, 1529, 5); }
        public static string StringAt87() { return StringCache[87] ?? Decode(87, 1534, 10); }
        public static string StringAt88() { return StringCache[88] ?? Decode(88, 1544, 12); }
        public static string StringAt89() { return StringCache[89] ?? Decode(89, 1556, 13); }
        public static string StringAt90() { return StringCache[90] ?? Decode(90, 1569, 52); }
        public static string StringAt91() { return StringCache[91] ?? Decode(91, 1621, 8); }
        public static string StringAt92() { return StringCache[92] ?? Decode(92, 1629, 16); }
        public static string StringAt93() { return StringCache[93] ?? Decode(93, 1645, 16); }
        public static string StringAt94() { return StringCache[94] ?? Decode(94, 1661, 7); }
        public static string StringAt95() { return StringCache[95] ?? Decode(95, 1668, 6); }
        public static string StringAt96() { return StringCache[96] ?? Decode(96, 1674, 10); }
        public static string StringAt97() { return StringCache[97] ?? Decode(97, 1684, 11); }
        public static string StringAt98() { return StringCache[98] ?? Decode(98, 1695, 3); }
        /// <summary>
        /// A length of 0 gives an empty string, which is not null, so after the first call this
        /// slot is served from the cache like the others; its offset 1698 is where the previous
        /// slice ends.
        /// </summary>
        public static string StringAt99() { return StringCache[99] ?? Decode(99, 1698, 0); }
        /// <summary>
        /// Runs once, before any static member is first used, so both arrays are ready and
        /// unscrambled by the time any accessor calls Decode; the cache is allocated first, with
        /// one slot for each of the 100 accessors.
        /// </summary>
        static ErrorMessages()
        {
            // Size 100 matches slots 0 through 99 used by the accessors; a larger accessor number
            // would throw IndexOutOfRangeException.
            StringCache = new string[100];
            // The bytes are stored scrambled and only become readable after the loop below; the
            // last slice read by the accessors ends at byte 1698.
            EncryptedData = new byte[] { 155, 133, 158, 135, 155, 155, 157, 152, 140, 145, 148, 153, 199, 215, 205, 238, 223, 194, 195, 194, 180, 159, 156, 157, 146, 215, 214, 216, 210, 141, 148, 206, 241, 129, 168, 169, 174, 175, 172, 173, 162, 163, 162, 245, 226, 244, 166, 191, 186, 224, 168, 228, 178, 149, 188, 189, 178, 179, 176, 177, 182, 183, 182, 243, 142, 152, 202, 211, 206, 148, 221, 144, 206, 233, 192, 193, 198, 199, 196, 197, 218, 219, 218, 155, 145, 144, 136, 162, 134, 154, 157, 148, 212, 205, 212, 142, 248, 182, 228, 195, 238, 239, 236, 237, 226, 227, 224, 225, 228, 166, 180, 181, 169, 249, 226, 249, 165, 164, 214, 253, 242, 243, 240, 241, 246, 247, 244, 245, 10, 11, 8, 9, 14, 15, 12, 15, 84, 70, 82, 82, 79, 72, 74, 7, 0, 27, 8, 21, 52, 31, 28, 29, 18, 19, 16, 17, 22, 23, 20, 21, 42, 43, 40, 41, 46, 45, 98, 108, 111, 102, 115, 35, 60, 39, 95, 88, 16, 59, 56, 57, 62, 63, 60, 61, 50, 51, 48, 49, 54, 55, 52, 53, 74, 22, 21, 99, 78, 79, 76, 77, 31, 30, 106, 28, 27, 48, 41, 36, 10, 11, 53, 24, 16, 22, 26, 24, 1, 7, 94, 9, 27, 27, 48, 16, 58, 39, 39, 48, 35, 42, 34, 57, 3, 51, 48, 17, 52, 40, 32, 48, 57, 47, 17, 29, 8, 58, 46, 46, 59, 60, 62, 21, 51, 33, 61, 54, 207, 254, 198, 192, 223, 218, 201, 228, 198, 251, 146, 214, 214, 240, 205, 203, 222, 212, 207, 202, 238, 215, 211, 211, 215, 197, 213, 195, 197, 222, 219, 219, 186, 187, 184, 192, 224, 249, 237, 225, 235, 231, 160, 231, 239, 226, 232, 225, 186, 242, 252, 163, 190, 175, 176, 189, 225, 252, 253, 244, 226, 255, 253, 251, 141, 203, 159, 140, 128, 155, 204, 154, 144, 140, 142, 134, 198, 142, 138, 197, 142, 147, 157, 217, 141, 139, 142, 152, 147, 158, 162, 148, 151, 147, 212, 133, 171, 184, 188, 233, 163, 174, 180, 237, 174, 170, 173, 168, 178, 180, 176, 170, 168, 186, 191, 188, 191, 175, 181, 150, 183, 170, 128, 163, 185, 161, 189, 177, 79, 89, 68, 70, 77, 78, 88, 68, 77, 77, 112, 83, 73, 81, 77, 65, 95, 73, 89, 73, 78, 83, 85, 94, 83, 71, 89, 94, 88, 123, 93, 83, 111, 127, 97, 100, 107, 74, 122, 104, 108, 119, 83, 110, 115, 117, 103, 96, 67, 122, 118, 125, 123, 103, 50, 80, 119, 103, 98, 120, 117, 118, 58, 86, 5, 5, 14, 0, 9, 46, 28, 4, 41, 6, 25, 65, 8, 8, 16, 69, 9, 11, 29, 26, 23, 25, 21, 24, 22, 50, 0, 24, 61, 18, 13, 85, 39, 62, 59, 61, 110, 45, 41, 109, 35, 45, 96, 52, 40, 52, 45, 34, 52, 62, 60, 121, 55, 49, 40, 56, 53, 54, 34, 60, 51, 35, 38, 60, 201, 202, 235, 197, 199, 202, 194, 217, 209, 198, 211, 210, 207, 200, 202, 230, 213, 213, 204, 203, 209, 211, 208, 216, 192, 192, 196, 208, 196, 195, 193, 197, 201, 228, 230, 253, 252, 224, 224, 225, 231, 241, 227, 238, 232, 225, 237, 226, 200, 254, 232, 246, 237, 246, 232, 242, 224, 234, 217, 255, 224, 246, 248, 252, 142, 203, 162, 186, 161, 161, 204, 158, 150, 145, 137, 143, 129, 199, 141, 139, 218, 169, 157, 137, 145, 141, 136, 184, 132, 150, 158, 133, 183, 135, 157, 190, 175, 178, 232, 167, 161, 187, 236, 190, 178, 166, 163, 168, 160, 174, 161, 161, 244, 251, 141, 183, 191, 189, 176, 184, 242, 167, 191, 241, 165, 178, 186, 177, 4, 27, 8, 64, 93, 15, 77, 67, 2, 74, 78, 87, 71, 75, 77, 65, 26, 122, 72, 80, 117, 90, 69, 29, 68, 82, 92, 68, 83, 100, 81, 91, 110, 95, 97, 100, 107, 93, 105, 124, 119, 106, 114, 100, 98, 39, 102, 124, 58, 107, 106, 118, 106, 112, 60, 110, 98, 118, 115, 120, 112, 126, 119, 116, 30, 2, 7, 7, 64, 60, 9, 30, 17, 10, 15, 15, 34, 2, 23, 6, 60, 18, 29, 21, 26, 44, 8, 28, 0, 7, 36, 24, 27, 18, 56, 26, 41, 42, 36, 44, 3, 46, 47, 8, 58, 51, 37, 34, 50, 34, 32, 101, 122, 60, 55, 45, 126, 10, 50, 54, 60, 60, 39, 63, 118, 32, 61, 39, 207, 139, 220, 208, 222, 202, 150, 141, 241, 215, 210, 196, 199, 202, 132, 192, 212, 223, 221, 221, 158, 203, 211, 210, 146, 214, 209, 195, 218, 206, 226, 212, 248, 194, 230, 253, 174, 251, 227, 226, 162, 239, 239, 239, 225, 171, 164, 232, 245, 233, 253, 185, 234, 247, 253, 243, 178, 162, 160, 177, 244, 238, 224, 240, 153, 172, 135, 157, 206, 131, 141, 159, 133, 134, 146, 193, 176, 134, 150, 172, 148, 143, 216, 141, 150, 158, 146, 221, 193, 193, 146, 152, 130, 215, 129, 155, 185, 162, 175, 167, 171, 171, 139, 162, 182, 227, 172, 160, 180, 160, 161, 183, 250, 141, 185, 171, 151, 177, 168, 253, 166, 187, 177, 191, 246, 225, 224, 245, 72, 66, 92, 9, 91, 65, 95, 68, 69, 77, 69, 69, 111, 73, 82, 68, 86, 82, 92, 25, 92, 80, 83, 81, 87, 82, 94, 17, 64, 86, 88, 64, 111, 80, 67, 108, 119, 53, 44, 118, 50, 126, 44, 33, 125, 54, 121, 88, 65, 80, 125, 96, 72, 126, 112, 104, 119, 41, 48, 106, 38, 106, 56, 53, 17, 90, 21, 69, 78, 20, 94, 16, 66, 1, 25, 21, 3, 20, 57, 22, 14, 26, 10, 13, 11, 15, 9, 8, 27, 23, 20, 20, 0, 30, 23, 16, 21, 34, 44, 56, 59, 42, 62, 52, 29, 43, 47, 50, 50, 52, 48, 60, 42, 62, 59, 49, 59, 60, 55, 2, 39, 35, 52, 48, 34, 50, 39, 39, 207, 219, 199, 219, 218, 220, 201, 223, 203, 194, 204, 200, 220, 194, 214, 252, 219, 213, 220, 220, 198, 145, 241, 216, 198, 193, 217, 210, 215, 153, 231, 208, 249, 248, 225, 230, 224, 252, 233, 245, 225, 230, 240, 245, 239, 232, 234, 237, 238, 239, 232, 234, 164, 176, 179, 238, 230, 242, 226, 229, 227, 231, 186, 248, 133, 137, 129, 133, 139, 193, 149, 140, 140, 135, 133, 153, 200, 137, 129, 145, 213, 152, 151, 151, 138, 158, 149, 147, 151, 129, 149, 157, 147, 154, 145, 155, 190, 165, 173, 189, 185, 160, 190, 166, 139, 173, 166, 174, 150, 181, 171, 179, 179, 191, 189, 171, 173, 186, 175, 174, 187, 188, 190, 147, 163, 190, 184, 177, 79, 89, 91, 76, 93, 92, 69, 66, 76, 113, 69, 81, 73, 84, 77, 81, 85, 73, 65, 74, 91, 76, 79, 84, 93, 93, 67, 99, 83, 70, 65, 80, 121, 127, 88, 104, 124, 110, 97, 104, 118, 102, 114, 114, 69, 104, 106, 113, 104, 116, 116, 117, 123, 109, 111, 120, 97, 96, 121, 126, 120, 100, 70, 112, 27, 30, 13, 26, 26, 63, 13, 31, 3, 14, 5, 21, 3, 21, 23, 54, 14, 20, 10, 24, 25, 26, 13, 8, 23, 1, 9, 51, 3, 30, 24, 17, 47, 57, 17, 40, 32, 43, 41, 53, 108, 14, 37, 53, 52, 46, 39, 36, 116, 8, 61, 42, 45, 54, 51, 51, 27, 23, 35, 5, 57, 5, 49, 36, 223, 206, 219, 221, 254, 206, 222, 204, 207, 198, 212, 196, 212, 212, 233, 192, 206, 201, 209, 218, 223, 252, 208, 212, 215, 221, 196, 194, 194, 214, 198, 193, 255, 251, 219, 236, 252, 230, 237, 225, 235, 249, 229, 243, 226, 226, 242, 236, 249, 254, 200, 235, 241, 239, 249, 239, 230, 250, 245, 226, 198, 229, 251, 227, 131, 143, 141, 155, 131, 138, 152, 159, 139, 128, 129, 206, 157, 215, 153, 197, 129, 202, 133, 214, 133, 205, 129, 186, 183, 167, 160, 190, 165, 163, 147, 143, 163, 187, 157, 186, 171, 189, 225, 140, 165, 166, 174, 181, 171, 162, 176, 183, 179, 184, 185, 145, 177, 172, 168, 141, 160, 188, 166, 184, 178, 178, 166, 165, 88, 68, 76, 92, 77, 91, 101, 67, 68, 76, 112, 83, 73, 81, 77, 65, 95, 73, 5, 31, 90, 90, 74, 84, 81, 86, 89, 85, 70, 69, 91, 65, 101, 104, 103, 101, 81, 121, 105, 127, 113, 106, 111, 111, 106, 104, 103, 100, 118, 126, 121, 105, 110, 64, 108, 113, 115, 103, 118, 126, 100, 122, 117, 123, 11, 7, 17, 29, 7, 12, 31, 50, 17, 7, 11, 62, 16, 2, 22, 22, 19, 20, 22, 24, 16, 30, 16, 4, 6, 26, 19, 2, 41, 4, 16, 30, 21, 61, 45, 59, 61, 38, 35, 35, 29, 45, 33, 44, 35, 42, 37, 43, 47, 61, 57, 58, 42, 42, 46, 56, 32, 62, 63, 53, 51, 59, 59, 38, 245, 221, 205, 219, 221, 198, 195, 195, 209, 192, 210, 196, 195, 201, 251, 210, 211, 223, 204, 209, 205, 220, 206, 216, 215, 221, 239, 217, 211, 222, 211, 221, 254, 164, 233, 231, 239, 227, 245, 249, 235, 224, 243, 174, 245, 243, 229, 247, 238, 238, 232, 166, 238, 237, 243, 233, 253, 240, 255, 253, 201, 225, 241, 231, 153, 130, 135, 135, 211, 221, 202, 156, 151, 134, 146, 152, 185, 143, 139, 150, 142, 136, 197, 200, 216, 208, 142, 152, 130, 156, 130, 133, 201, 150, 132, 133, 149, 189, 173, 187, 189, 166, 163, 163, 157, 173, 161, 172, 163, 166, 180, 181, 133, 185, 173, 176, 178, 187, 131, 179, 167, 190, 178, 180, 164, 182, 164, 188, 117, 64, 77, 80, 79, 95, 92, 114, 75, 71, 83, 66, 84, 66, 65, 75, 101, 95, 72, 80, 77, 92, 93, 81, 87, 85, 81, 82, 66, 88, 70, 67, 111, 121 };
            // Covers the whole array once, in place, so the scrambled form no longer exists
            // afterwards and nothing may run this loop a second time.
            for (int i = 0; i < EncryptedData.Length; i++)
            {
                // The key for each byte is its index XOR 170, and XOR with the same key undoes
                // itself. From index 256 on, i ^ 170 is larger than a byte, but the cast keeps
                // only the low eight bits, so the key repeats every 256 positions. For example,
                // indexes 1 and 257 get the same key.
                EncryptedData[i] = (byte)(EncryptedData[i] ^ i ^ 170);
            }
        }
    }
}
