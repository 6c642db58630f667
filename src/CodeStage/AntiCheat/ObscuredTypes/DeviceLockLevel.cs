/*
 * A byte-backed enum of three ascending levels: None 0, Soft 1, Strict 2.
 */
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public enum DeviceLockLevel : byte
    {
        None = 0,
        Soft = 1,
        Strict = 2
    }
}
