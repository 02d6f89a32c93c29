/*
 * Reads and inserts rows of dbo.People through the injected ISqlDataAccess and maps them to
 * PersonModel; the class keeps no state besides that accessor.
 */
using DataAccessLibrary;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessBaseCore.Models;

public class PeopleData: IPeopleData
{
    private readonly ISqlDataAccess _db;

    public PeopleData(ISqlDataAccess db)
    {
        _db = db;
    }
    public Task<List<PersonModel>> GetPeople()
    {
        string sql = "select * from dbo.People";

        // An empty anonymous object is passed because the query has no parameters.
        return _db.LoadDataAsync<PersonModel, dynamic>(sql, new { });
    }

    public Task InsertPerson(PersonModel person)
    {
       // The @ placeholders match PersonModel property names, so the person object itself is
       // passed as the parameter source.
       string sql = @"insert into dbo.People (FirstName, LastName, EmailAddress)
                           values (@FirstName, @LastName, @EmailAddress);";

        return _db.SaveDataAsync(sql, person);
    }
}
