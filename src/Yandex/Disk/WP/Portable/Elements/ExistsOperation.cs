namespace Yandex.Disk.WP.Portable.Elements
{
    /// <summary>
    /// What to do with an item that already exists where it is saved: AllToSave keeps both.
    /// </summary>
    public enum ExistsOperation
    {
        Skip,
        Replace,
        Cancel,
        AllToSave
    }
}
