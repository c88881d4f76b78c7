/*
 * Named colors as signed 32-bit ints, the form Android color APIs take; TRANSPARENT is zero and
 * the opaque ones come out negative.
 */
namespace FantomLib
{
    public static class AndroidColor
    {
        public const int BLACK = -16777216;
        public const int BLUE = -16776961;
        public const int CYAN = -16711681;
        public const int DKGRAY = -12303292;
        public const int GRAY = -7829368;
        public const int GREEN = -16711936;
        public const int LTGRAY = -3355444;
        public const int MAGENTA = -65281;
        public const int RED = -65536;
        public const int TRANSPARENT = 0;
        public const int WHITE = -1;
        public const int YELLOW = -256;
    }
}
