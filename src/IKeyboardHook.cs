namespace MS.Internal.Hoolie
{
    /// <summary>
    /// A keyboard hook; KeyboardLLHook is the low-level one.
    /// </summary>
    public interface IKeyboardHook
    {
    }
}
