// Stand-in for the package EFCore.BulkExtensions (not served here): bulk insert and update on a
// DbContext, done through EF Core itself.
using Microsoft.EntityFrameworkCore;

namespace EFCore.BulkExtensions
{
    public static class DbContextBulkExtensions
    {
        public static async Task BulkInsertAsync<T>(this DbContext context, IEnumerable<T> entities) where T : class
        {
            await context.Set<T>().AddRangeAsync(entities);
            await context.SaveChangesAsync();
            context.ChangeTracker.Clear();
        }

        public static void BulkUpdate<T>(this DbContext context, IEnumerable<T> entities) where T : class
        {
            context.Set<T>().UpdateRange(entities);
            context.SaveChanges();
            context.ChangeTracker.Clear();
        }
    }
}
