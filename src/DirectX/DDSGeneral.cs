namespace Tekken7TextureEditor.DirectX
{
    public static class DDSGeneral
    {
        /// <summary>
        /// Log2 of the smaller side: how often it halves before it reaches 1.
        /// </summary>
        public static int EstimateNumMipMaps(int width, int height)
        {
            int count = 0;
            for (int side = width < height ? width : height; side > 1; side /= 2)
                count++;
            return count;
        }

        public static bool IsPowerOfTwo(int value)
        {
            return value > 0 && (value & (value - 1)) == 0;
        }
    }
}
