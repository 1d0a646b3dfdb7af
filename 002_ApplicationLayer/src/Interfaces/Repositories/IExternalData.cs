namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    /// <summary>
    /// Źródło danych, któremu dane przekazuje się z zewnątrz (np. z importu CSV)
    /// </summary>
    public interface IExternalData<T>
    {
        void SetData(T data);
    }
}
