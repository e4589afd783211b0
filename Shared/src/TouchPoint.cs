/*
 * One touch sample: a down, move or up event plus its X/Y position.
 */
namespace Shared
{
    public enum TouchEvent { Down, Move, Up };

    public class TouchPoint
    {
        public TouchEvent Event;
        public int X;
        public int Y;
    }
}
