namespace BusinessBaseCore.Models
{
    public class CountryRepository : BaseRepository
    {
    }
}
