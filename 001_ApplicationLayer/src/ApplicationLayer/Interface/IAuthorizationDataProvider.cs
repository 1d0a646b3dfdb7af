namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    /// <summary>
    /// Uzupełnia dane autoryzujące wysyłkę pliku (np. okno wyboru).
    /// </summary>
    public interface IAuthorizationDataProvider
    {
        /// <returns>true - uzupełniono, false - pominąć plik, null - przerwano</returns>
        bool? CompleteAuthorizationData(string fileName, IAuthorizationData authorizationData);
    }
}
