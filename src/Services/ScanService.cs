/*
 * Persists scans and their options in two sqlite tables over a static connection assigned
 * elsewhere. Options are linked to a scan by appKey and barcode, not by a foreign key, so every
 * read attaches them and every write or delete of a scan also rewrites or deletes its option rows.
 * Public steps first make sure both tables exist.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendeTrack.Models;
using SQLite;

namespace AttendeTrack.Services
{
    public class ScanService
    {

        public static SQLiteAsyncConnection connection { get; set; }

        internal static async Task<int> CountAsync()
        {
            await MakeTables();
            return await connection.Table<Scan>().CountAsync();
        }

        internal static async Task<Scan> GetScanAsync(string appKey, string barcode)
        {
            await MakeTables();
            string scanId = appKey + barcode;
            // Uses the same appKey plus barcode concatenation that the Scan setters keep in id.
            var qScans = connection.Table<Scan>().Where(v => v.id.Equals(scanId));
            int count = await qScans.CountAsync();
            Scan scan;
            if (count > 0)
            {
                scan = await qScans.FirstAsync();
                scan.scanQualifiers = await GetScanQualifiers(scan);
                return scan;
            }
            else
            {
                // When nothing is found, a new empty scan is created and written at once, so a
                // lookup alone leaves a stored row that CountAsync and sync include.
                scan = new Scan(appKey, barcode);
                await WriteAsync(scan);
                return scan;
            }
        }

        internal static async Task<List<Scan>> GetAllAsync()
        {
            await MakeTables();
            List<Scan> scans = await connection.Table<Scan>().ToListAsync();
            foreach (Scan scan in scans)
            {
                scan.scanQualifiers = await GetScanQualifiers(scan);
            }
            return scans;
        }

        internal static async Task<int> DeleteAllAsync()
        {

            await MakeTables();
            // Counts scans only, not option rows, which are removed along with each scan.
            int deleteCount = 0;
            List<Scan> scans = await GetAllAsync();

            foreach (Scan scan in scans)
            {
                foreach (ScanQualifier sq in scan.scanQualifiers)
                {
                    await removeAsync(sq);
                }
                await removeAsync(scan);
                deleteCount += 1;
            }

            return deleteCount;
        }

        internal static async Task<bool> InUseAsync(Qualifier q)
        {
            await MakeTables();

            // Matches the code across all scans; one reference anywhere keeps the qualifier from
            // being cleaned up.
            int count = await connection.Table<ScanQualifier>().Where(v => v.qualifierCode.Equals(q.code)).CountAsync();
            return count > 0;
        }

        internal static async Task WriteAsync(Scan scan)
        {
            await MakeTables();
            // Whether a row with this id exists decides between insert and update; the option rows
            // are rewritten afterwards in both cases.
            var count = await connection.Table<Scan>().Where(v => v.id.Equals(scan.id)).CountAsync();
            if (count == 0)
            {
                await connection.InsertAsync(scan);
            }
            else
            {
                await connection.UpdateAsync(scan);
            }
            await storeScanQualifiersAsync(scan);
        }

        private static async Task storeScanQualifiersAsync(Scan scan)
        {
            // Clearing the stored rows first means options dropped from scan.scanQualifiers also
            // leave the table.
            await deleteScanQualifiersAsync(scan);
            foreach (ScanQualifier sq in scan.scanQualifiers)
            {
                try
                {
                    await connection.InsertAsync(sq);

                }
                catch (System.Exception e)
                {
                    // An insert that throws falls back to update; if that also throws, the row is
                    // logged and skipped, so one bad option does not stop the rest.
                    try
                    {
                        System.Console.WriteLine(e);
                        System.Console.WriteLine(sq);
                        await connection.UpdateAsync(sq);

                    }
                    catch (System.Exception ex)
                    {
                        System.Console.WriteLine(ex);
                        System.Console.WriteLine(sq);
                    }

                }
            }
        }

        /// <summary>
        /// Finds rows by the scan's appKey and barcode as stored in the table, so it removes them
        /// even after scanQualifiers has changed in memory.
        /// </summary>
        private static async Task deleteScanQualifiersAsync(Scan scan)
        {
            List<ScanQualifier> scanQualifiers = await GetScanQualifiers(scan);
            foreach (ScanQualifier sq in scanQualifiers)
            {
                await connection.DeleteAsync(sq);
            }
        }

        internal static async Task removeAsync(ScanQualifier sq)
        {
            await MakeTables();
            await connection.DeleteAsync(sq);
        }

        internal static async Task removeAsync(Scan scan)
        {
            await MakeTables();
            // Option rows are deleted before the scan row so none are left behind without their
            // scan.
            await deleteScanQualifiersAsync(scan);
            await connection.DeleteAsync(scan);
        }

        private static async Task<List<ScanQualifier>> GetScanQualifiers(Scan scan)
        {
            // Has no MakeTables call of its own; every caller here runs it beforehand.
            var qScanQualifiers = connection.Table<ScanQualifier>().Where(v => v.appKey.Equals(scan.appKey) && v.scanCode.Equals(scan.barcode));
            return await qScanQualifiers.ToListAsync();
        }

        /// <summary>
        /// If creating the tables throws, both tables are rebuilt in one transaction with their
        /// rows put back, so no stored scan or answer is lost.
        /// </summary>
        private static async Task MakeTables()
        {
            try
            {
                await connection.CreateTableAsync<Scan>();
                await connection.CreateTableAsync<ScanQualifier>();
            }
            catch (System.Exception)
            {
                await connection.RunInTransactionAsync(c =>
                {
                    // Rows are read inside the transaction before the drop, then reinserted into
                    // tables created from the current model definitions.
                    List<Scan> scans = c.Table<Scan>().ToList();
                    List<ScanQualifier> scanQualifiers = c.Table<ScanQualifier>().ToList();
                    c.DropTable<Scan>();
                    c.DropTable<ScanQualifier>();
                    c.CreateTable<Scan>();
                    c.CreateTable<ScanQualifier>();
                    c.InsertAll(scans);
                    c.InsertAll(scanQualifiers);
                });
            }
        }
    }
}
