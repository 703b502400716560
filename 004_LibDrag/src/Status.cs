namespace Lib.Drag
{
    /// <summary>
    /// Drag phase kept by StatusManager.
    /// </summary>
    public enum Status
    {
        Idle,
        ChangingOrder,
        ChangingOrderByInsert,
    }
}
