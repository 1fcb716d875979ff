namespace Jalnovio
{
    /// <summary>
    /// Base of the full-screen panels; the life cycle is BasePanel's.
    /// </summary>
    public class Panel : BasePanel
    {
    }
}
