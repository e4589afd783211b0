namespace Shared
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    class Bluetooth
    {
    }
}
