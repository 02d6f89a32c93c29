using System.Collections.Generic;
using System.Threading.Tasks;

namespace DataAccessLibrary
{
    /// <summary>
    /// Data access handed in by the caller of PeopleData and CorporateActionRepository.
    /// </summary>
    public interface ISqlDataAccess
    {
        Task<List<T>> LoadDataAsync<T, U>(string sql, U parameters);

        Task SaveDataAsync<T>(string sql, T parameters);
    }
}
