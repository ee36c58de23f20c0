/*
 * Integer category constants; the value 2 is skipped, so Debug is 3.
 */
namespace Reptile {
    public static class Category {
        public const int Default = 0;
        public const int Menu = 1;
        public const int Debug = 3;
        public const int GraffitiGame = 4;
        public const int Remapping = 5;
        public const int Phone = 6;
    }
}
