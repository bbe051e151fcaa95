/*
 * Keeps option codes in a local sqlite table through a static connection that must be assigned
 * before any call; each step creates the table first if needed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendeTrack.Models;
using SQLite;

namespace AttendeTrack.Services
{
    public class QualifierService
    {
        public static SQLiteAsyncConnection connection { get; set; }

        static QualifierService()
        {
        }

        internal static async Task<List<Qualifier>> ReadAllAsync()
        {
            await MakeTable();
            return await connection.Table<Qualifier>().ToListAsync();
        }

        internal static async Task AddAsync(List<Qualifier> qualifiers)
        {
            await MakeTable();

            foreach (Qualifier q in qualifiers)
            {
                // UpdateAsync matches on code; zero rows changed means the code is new, so it is
                // inserted instead.
                var updated = await connection.UpdateAsync(q);

                if (updated == 0)
                {
                    await connection.InsertAsync(q);
                }
            }
        }

        private static async Task MakeTable()
        {
            await connection.CreateTableAsync<Qualifier>();
        }

        internal static async Task cleanUp()
        {
            List<Qualifier> qualifiers = await ReadAllAsync();

            foreach (Qualifier q in qualifiers)
            {
                // Only rows with userCreated false are candidates, and of those only the ones no
                // stored scan option refers to are deleted.
                if (!q.userCreated)
                {
                    if (!await ScanService.InUseAsync(q))
                    {
                        // Delete this qualifier
                        await connection.DeleteAsync(q);
                    }
                }
            }
        }
    }
}
