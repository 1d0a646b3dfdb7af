/*
 * Returns UI name maps: one for a given schema file, and a common one.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;

namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    public interface IJPK_SFSchemaNamesMapRepository
    {
        JPK_SFUINamesMap GetUINamesMap4Schema(string schemaFilePath);

        JPK_SFUINamesMap GetCommonUINamesMap();
    }
}
