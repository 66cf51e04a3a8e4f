/*
 * Shared integer limits as constants; GameInfo uses MaxCountOfFilter to cap how many filters it
 * accepts when reading text.
 */
namespace AlraRex.CoreLibrary
{
    static class ConstValues
    {
        public const int FilterPosMax = 10000;
        public const int FilterPosMin = -10000;
        public const int MaxSizeOfFilter = 128;
        public const int MaxCountOfFilter = 128;
        public const int MaxWidthOfImage = 640;
        public const int MaxHeightOfImage = 480;
        public const int MaxCountOfSubmitAnswer = 10;
    }
}
