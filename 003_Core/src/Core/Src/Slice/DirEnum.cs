/*
 * Lists slicing directions along three axes, plus None for no direction.
 */
namespace Core.Src.Slice
{
    public enum DirEnum
    {
        None,
        Up2Down,
        Left2Right,
        Right2Left,
        Front2Back,
        Back2Front,
    }
}
