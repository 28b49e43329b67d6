/*
 * Classifies a video encoding code by codec: 1, 4 and 5 are H264, 7, 8 and 9 are H265, and 2 is
 * MJPEG. Any other code matches none of the three.
 */
namespace DrameTo.Helpers
{
    public static class HelperMethods
    {

        public static bool IsH265(int vEnc)
        {
            return vEnc == 8 ||
                vEnc == 7 ||
                vEnc == 9;
        }

        public static bool IsH264(int vEnc)
        {
            return vEnc == 4 ||
                vEnc == 1 ||
                vEnc == 5;
        }

        public static bool IsMjpeg(int vEnc)
        {
            return vEnc == 2;
        }
    }
}
