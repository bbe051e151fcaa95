/*
 * Posts form-encoded requests to one endpoint, with a method field naming the operation, and
 * deserializes each JSON reply. A login stores a token that later requests send; RefreshSession
 * logs in again when there is no token or the server rejects it. Sync sends stored qualifiers,
 * then each scan with its options under a fresh transaction id, deleting each locally once sent.
 * Login-time loading replaces server-supplied qualifiers and fetches the event with its program.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AttendeTrack.Models;
using Newtonsoft.Json;

namespace AttendeTrack.Services
{
    public class PriviLinService
    {

        string endpoint;
        HttpClient httpClient;
        /// <summary>
        /// Set only by AppLoginAsync and sent by every other request; it is null until the first
        /// login, which IsAuthenticatedAsync treats as not authenticated.
        /// </summary>
        string authenticationToken;
        /// <summary>
        /// Codes and badge values are cut to this many characters before sending, matching the
        /// MaxLength(25) on the stored code and barcode columns.
        /// </summary>
        const int maxbarcodelength = 25;

        App app;

        public PriviLinService(string endpoint, App app)
        {
            this.endpoint = endpoint;
            this.app = app;
            this.httpClient = new HttpClient();
        }

        FormUrlEncodedContent GetPostRequest(string method, Dictionary<string, string> args)
        {
            // Writes into the caller's dictionary, so reusing one dictionary for two calls
            // replaces the method entry instead of adding a second one.
            args["method"] = method;
            args["returnFormat"] = "json";
            return new FormUrlEncodedContent(args);
        }

        public async Task<string> AppLoginAsync()
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("appKey", app.licenseKey);
            args.Add("deviceId", app.deviceId);

            var response = await this.httpClient.PostAsync(endpoint, GetPostRequest("login", args));
            string content = await response.Content.ReadAsStringAsync();
            // The reply is a JSON string that can be a refusal word such as "AppNotEnabled"
            // instead of a token, which the login page checks; it is stored here either way.
            this.authenticationToken = JsonConvert.DeserializeObject<string>(content);

            return this.authenticationToken;
        }


        async Task<Boolean> IsAuthenticatedAsync()
        {
            if (this.authenticationToken == null)
            {
                return false;
            }

            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("authenticationToken", authenticationToken);

            var response = await httpClient.PostAsync(endpoint, GetPostRequest("isAuthenticated", args));
            string content = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<Boolean>(content);
        }

        /// <summary>
        /// Run before each server operation so the token sent by the following requests is current.
        /// </summary>
        async Task RefreshSession()
        {
            if (!await IsAuthenticatedAsync())
            {
                await AppLoginAsync();
            }

        }

        public async Task<int> syncScansAsync()
        {
            int syncCount = 0;

            await RefreshSession();

            // Scans are read with their options attached before anything is sent, so the loop
            // works from this snapshot.
            List<Scan> scans = await ScanService.GetAllAsync();

            // Check Qualifiers
            List<Qualifier> qualifiers = await QualifierService.ReadAllAsync();
            // Every stored qualifier, whatever its userCreated flag, is sent before any scan; a
            // failed reply throws and ends the sync before any scan is touched.
            foreach (Qualifier q in qualifiers)
            {
                await this.createQualifier(q);
            }

            // Send scans
            foreach (Scan scan in scans)
            {
                // One transaction id per scan, shared by the visit and all of that scan's option
                // rows.
                string transId = await GetTransId();
                await this.writeScan(transId, scan);
                foreach (ScanQualifier sq in scan.scanQualifiers)
                {
                    await this.writeQualifierScan(transId, sq);
                    // Each option row is deleted locally as soon as it is sent; if a later send
                    // throws, scans already finished stay deleted and the rest remain stored for
                    // the next sync.
                    await ScanService.removeAsync(sq);
                }
                await ScanService.removeAsync(scan);
                syncCount += 1;
            }

            return syncCount;
        }

        private async Task createQualifier(Qualifier q)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("authenticationToken", authenticationToken);
            // A 30-character code is sent as its first 25 characters; shorter codes go unchanged.
            args.Add("qualifierCode", q.code.Substring(0, Math.Min(q.code.Length, maxbarcodelength)));
            args.Add("description", q.description);

            var response = await httpClient.PostAsync(endpoint, GetPostRequest("createQualifier", args));
            string content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("Unable to create Qualifier.");
            }
        }

        private async Task<string> GetTransId()
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("authenticationToken", authenticationToken);

            var response = await httpClient.PostAsync(endpoint, GetPostRequest("getTransId", args));
            string content = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<string>(content);
        }

        private async Task writeScan(string transId, Scan scan)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("authenticationToken", authenticationToken);
            args.Add("transId", transId);
            args.Add("appKey", scan.appKey);
            args.Add("badgeCode", scan.barcode.Substring(0, Math.Min(scan.barcode.Length, maxbarcodelength)));
            // Sent month-first with a 24-hour clock, so a scan at 2:05:09 pm carries 14:05:09
            // after the date.
            args.Add("scanned", scan.scanned.ToString("MM/dd/yyyy HH:mm:ss"));
            args.Add("note", scan.notes);

            var response = await httpClient.PostAsync(endpoint, GetPostRequest("saveVisit", args));
            string content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("Unable to write visit scan");
            }

        }

        private async Task writeQualifierScan(string transId, ScanQualifier sq)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("authenticationToken", authenticationToken);
            args.Add("transId", transId);
            args.Add("appKey", sq.appKey);
            args.Add("badgeCode", sq.scanCode.Substring(0, Math.Min(sq.scanCode.Length, maxbarcodelength)));
            args.Add("qualifierCode", sq.qualifierCode.Substring(0, Math.Min(sq.qualifierCode.Length, maxbarcodelength)));
            args.Add("scanned", sq.added.ToString("MM/dd/yyyy HH:mm:ss"));

            var response = await httpClient.PostAsync(endpoint, GetPostRequest("saveQualifier", args));
            string content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception("Unable to write scan Qualifier");
            }
        }

        public async Task<TradeShowEvent> loadEventInfoAsync()
        {
            await RefreshSession();

            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("authenticationToken", authenticationToken);

            var response = await httpClient.PostAsync(endpoint, GetPostRequest("getEvent", args));
            string content = await response.Content.ReadAsStringAsync();
            TradeShowEvent theEvent = JsonConvert.DeserializeObject<TradeShowEvent>(content);

            // Reuses args; GetPostRequest overwrites its method entry with getProgram, so both
            // requests carry the same token.
            var programResponse = await httpClient.PostAsync(endpoint, GetPostRequest("getProgram", args));
            content = await programResponse.Content.ReadAsStringAsync();
            TradeShowProgram program = JsonConvert.DeserializeObject<TradeShowProgram>(content);

            // The program arrives in a separate reply and is joined to the event here;
            // HomeScreenViewModel reads its name.
            theEvent.tradeShowProgram = program;

            return theEvent;
        }

        /// <summary>
        /// Returns a task, so the caller's try catches a network or server failure here.
        /// </summary>
        public async Task LoadQualifiers()
        {

            await RefreshSession();

            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("authenticationToken", authenticationToken);

            var response = await httpClient.PostAsync(endpoint, GetPostRequest("getQualifiers", args));
            string content = await response.Content.ReadAsStringAsync();
            List<Qualifier> qualifiers = JsonConvert.DeserializeObject<List<Qualifier>>(content);

            // Stored server-supplied qualifiers that no scan uses are deleted first, then the
            // fresh list is upserted; user-created and in-use codes remain even when the server no
            // longer lists them.
            await QualifierService.cleanUp();
            await QualifierService.AddAsync(qualifiers);

        }
    }
}
