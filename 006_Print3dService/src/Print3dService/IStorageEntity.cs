namespace Print3dService
{
    /// <summary>
    /// An object kept in an <see cref="IStorage"/> (device, driver, queue or job); only its storage knows what is inside.
    /// </summary>
    public interface IStorageEntity
    {
    }
}
