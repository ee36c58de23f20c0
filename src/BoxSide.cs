/*
 * Names the six faces of a box; MAX is 6, one past the last face.
 */
namespace Reptile
{
    public enum BoxSide
    {
        FORWARD, 
        BACK, 
        RIGHT, 
        LEFT, 
        DOWN, 
        UP,
		MAX
    };
}
