/*
 * Drives the app end to end through the text phone and, where a test starts it, the in-process
 * event server: logging in, loading the event and options, scanning badges with answers and notes,
 * deleting, logging out and syncing. Each test class derives from PhoneTest, whose helpers find a
 * view by the text on its drawn line, tap or type into it, answer alerts and read data on the
 * phone's main thread. Assertions check the drawn screen and, through the services or the server's
 * recorded forms, what was stored or sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using AttendeTrack.Models;
using AttendeTrack.Services;
using SQLite;
using Xunit;

namespace AttendeTrack.Tests
{
    public class LoginTests : PhoneTest
    {
        [Fact]
        public void WithNoServerTheLoginSaysSoAndCanBeTriedAgain()
        {
            Assert.Contains("== Log into Attend-eTrack ==", Start());
            Type("entry:", "EXPO1234");
            // No server is started, so nothing listens on the port PhoneTest picked and the login
            // request fails into this alert.
            Assert.Contains("ALERT Unable to connect to server", Tap("Log in"));
            // After the alert is dismissed the Login page is drawn again with its button as item
            // 2, so another try is possible.
            Assert.Contains("2. button: Log in\n", Run("answer Ok"));
        }

        [Theory]
        [InlineData("EXPO1234")]
        [InlineData("")]
        public void TheServerRefusesTheKey(string key)
        {
            StartServer();
            Start();
            Type("entry:", key);
            // The server stub answers every login with "AppNotEnabled", so even the empty key ends
            // in this alert.
            Assert.Contains("ALERT Invalid License Key", Tap("Log in"));
            string screen = Run("answer Ok");
            Assert.Contains("== Log into Attend-eTrack ==", screen);
            Assert.Contains("2. button: Log in\n", screen);
            // The typed key is stored even though it was refused, so it stays in the licence key
            // property.
            Assert.Equal(key, phone.App.licenseKey);
        }
    }

    public class EventTests : PhoneTest
    {
        [Fact]
        public void TheHomeScreenShowsALeadRetrievalEvent()
        {
            // The lead event's third label is empty, while the session event in the next test
            // fills it with a title.
            Assert.Contains("1. label: Spring Trade Expo\n2. label: Hall B, Booth 214\n3. label: \n4. label: 0 scans stored", Home());
        }

        [Fact]
        public void TheHomeScreenShowsASessionWithItsDateAndTime()
        {
            // ToString uses the current culture, so this matches only if the app formats the
            // session time the same way.
            string dateAndTime = new DateTime(2027, 4, 20, 14, 30, 0).ToString();
            Assert.Contains($"1. label: Spring Trade Expo\n2. label: {dateAndTime}\n3. label: Keynote: Logistics in 2027\n4. label: 0 scans stored", Home("session.json"));
        }

        [Fact]
        public void LoadQualifiersReplacesTheServerOptionsButKeepsThoseInUse()
        {
            StartServer();
            Start();
            // Seeds the database on the main thread: three options, one built with the true
            // argument, and a stored scan of badge 0042 whose answer uses USED.
            phone.Do(async () =>
            {
                await QualifierService.AddAsync(new List<Qualifier>
                {
                    new Qualifier { code = "OLD", description = "Dropped" },
                    new Qualifier { code = "USED", description = "Answered" },
                    new Qualifier(true) { code = "MINE", description = "Added here" },
                });
                var scan = new Scan("EXPO1234", "0042");
                scan.scanQualifiers.Add(new ScanQualifier("EXPO1234", "0042", "USED"));
                await ScanService.WriteAsync(scan);
            });
            phone.Do(phone.App.priviLinService.LoadQualifiers);
            List<Qualifier> qualifiers = Read(QualifierService.ReadAllAsync);
            // OLD is dropped because the server no longer lists it and no answer uses it; USED
            // stays through the stored answer, MINE stays too, and BUDGET, CALL and DEMO come from
            // the server.
            Assert.Equal(new[] { "BUDGET", "CALL", "DEMO", "MINE", "USED" }, qualifiers.Select(q => q.code).OrderBy(c => c));
            TradeShowEvent theEvent = Read(phone.App.priviLinService.loadEventInfoAsync);
            Assert.Equal("Hall B, Booth 214", theEvent.name);
            Assert.Equal("Spring Trade Expo", theEvent.tradeShowProgram.name);
            server.Dispose();
            // The exception is caught inside the lambda and returned as a value, so the assertion
            // can check its type.
            Exception error = Read(async () =>
            {
                try { await phone.App.priviLinService.LoadQualifiers(); return null; }
                catch (Exception e) { return e; }
            });
            // With the server gone, LoadQualifiers passes the HttpRequestException on instead of
            // swallowing it.
            Assert.IsType<HttpRequestException>(error);
        }
    }

    public class ScanTests : PhoneTest
    {
        [Fact]
        public void ALeadIsQualifiedAndItsAnswersShownAgain()
        {
            Home();
            Tap("SCAN");
            // The badge is drawn as CODE_128 by default; the vibration shows as a printed line on
            // the returned screen.
            string screen = Run("scan 0042");
            Assert.Contains("(vibrate)", screen);
            // Each option is a switch followed by its label, and the note entry comes last as item
            // 7.
            Assert.Contains("1. switch: off\n2. label: Call back\n3. switch: off\n4. label: Has budget\n5. switch: off\n6. label: Wants a demo\n7. entry: \n", screen);
            Tap("Call back");
            Tap("Wants a demo");
            // The note is typed with a leading space, yet it reads back as "Wants pricing" below,
            // so it is trimmed somewhere between Complete and the next scan.
            Type("entry:", " Wants pricing");
            screen = Tap("Complete");
            Assert.Contains("camera: scanning", screen);
            Assert.Contains("label: Last barcode: 0042", screen);
            Assert.Contains("label: 1 scans stored", Tap("Home"));
            Tap("SCAN");
            // Scanning the same badge again brings back its stored answers and note.
            Assert.Contains("1. switch: on\n2. label: Call back\n3. switch: off\n4. label: Has budget\n5. switch: on\n6. label: Wants a demo\n7. entry: Wants pricing\n", Run("scan 0042"));
        }

        [Theory]
        [InlineData("lead.json")]
        [InlineData("session.json")]
        public void WithoutQualifiersTheBadgeIsStoredAtOnce(string eventFile)
        {
            Home(eventFile);
            // For lead.json the options are hidden first through Options; session.json goes
            // straight to scanning, and the same assertions then hold for both.
            if (eventFile == "lead.json")
            {
                Tap("Options");
                Assert.Contains("switch: off", Tap("Show qualifiers"));
                Tap("Done");
            }
            Tap("SCAN");
            // This reads only if the scanner's possible formats include CODE_39 or are unset,
            // since the phone's camera decodes under those formats.
            string screen = Run("scan 0042 CODE_39");
            Assert.Contains("(vibrate)", screen);
            Assert.Contains("label: Last barcode: 0042", screen);
            Assert.Contains("camera: scanning, torch on", Tap("Flash"));
            Assert.Contains("label: 1 scans stored", Tap("Home"));
            // The stored scan has no answers, since no option page was shown.
            Assert.Empty(Read(ScanService.GetAllAsync).Single().scanQualifiers);
        }

        [Fact]
        public void ScansStayWhenTheAnswerTableHasAnEarlierLayout()
        {
            // Writes the database file before Home starts the app, with the answer table in an
            // older layout keyed by option code.
            using (var earlier = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AttendeTrack.db3")))
            {
                earlier.CreateTable<Scan>();
                earlier.Insert(new Scan("EXPO1234", "0042"));
                // Answers keyed by option code alone, with no id column.
                earlier.Execute("create table ScanQualifier(appKey varchar(8), scanCode varchar(25), qualifierCode varchar(25) primary key not null, added bigint)");
                earlier.Execute("insert into ScanQualifier values (?, ?, ?, ?)", "EXPO1234", "0042", "CALL", DateTime.Now.Ticks);
            }
            Assert.Contains("label: 1 scans stored", Home());
            Tap("SCAN");
            // The app opens the older file and still shows the stored scan and its CALL answer, so
            // the old rows survive.
            Assert.Contains("1. switch: on\n2. label: Call back\n3. switch: off\n", Run("scan 0042"));
        }

        [Fact]
        public void NotesAreCutTo255Characters()
        {
            Home();
            Tap("SCAN");
            Run("scan 0042");
            Type("entry:", new string('n', 300));
            Tap("Complete");
            // A 300 character note is stored as 255.
            Assert.Equal(255, Read(ScanService.GetAllAsync).Single().notes.Length);
        }
    }

    public class OptionTests : PhoneTest
    {
        [Fact]
        public void ScansAreDeletedAndLogOutShowsTheLastKey()
        {
            Home();
            Tap("Options");
            // With nothing stored, Delete Scans only informs and deletes nothing.
            Assert.Contains("ALERT Delete Scans: No scan to be synced.", Tap("Delete Scans"));
            Run("answer Ok");
            Tap("Done");
            Tap("SCAN");
            Scan("0042", "Call back");
            Tap("Home");
            Tap("Options");
            Assert.Contains("ALERT Delete Scans: WARNING", Tap("Delete Scans"));
            // Answering Yes confirms the warning; one stored scan is reported deleted.
            Assert.Contains("ALERT Delete Complete: 1 scans deleted", Run("answer Yes"));
            Run("answer Ok");
            // Deleting scans also empties the answer table.
            Assert.Equal(0, Read(() => ScanService.connection.Table<ScanQualifier>().CountAsync()));
            Assert.Contains("label: 0 scans stored", Tap("Done"));
            Tap("Options");
            string screen = Tap("Log Out");
            Assert.Contains("== Log into Attend-eTrack ==", screen);
            // Log Out goes back to Login with the last licence key filled in.
            Assert.Contains("entry: EXPO1234", screen);
        }
    }

    public class SyncTests : PhoneTest
    {
        [Fact]
        public void SyncSendsEachVisitWithItsAnswers()
        {
            Home();
            // With no scans, SYNC only informs.
            Assert.Contains("ALERT Scan Sync: No scan to be synced.", Tap("SYNC"));
            Run("answer Ok");
            Tap("SCAN");
            Scan("0042", "Call back");
            Scan("0043", "Call back", "Has budget");
            Tap("Home");
            Assert.Contains("ALERT Sync Complete: 2 scans synced", Tap("SYNC"));
            Assert.Contains("label: 0 scans stored", Run("answer Ok"));
            Assert.Equal(new[] { "0042", "0043" }, server.Visits.Select(v => v["badgeCode"]).OrderBy(b => b));
            // Two visits and three answers reach the server; 0043 carries both of its answers.
            Assert.Equal(new[] { "0042 CALL", "0043 BUDGET", "0043 CALL" }, server.Answers.Select(a => a["badgeCode"] + " " + a["qualifierCode"]).OrderBy(a => a));
            // Every answer shares its transaction id and badge with a visit, which the server stub
            // also requires before accepting it.
            Assert.All(server.Answers, a => Assert.Contains(server.Visits, v => v["transId"] == a["transId"] && v["badgeCode"] == a["badgeCode"]));
        }

        [Fact]
        public void WithTheServerDownTheScansStay()
        {
            Home();
            Tap("SCAN");
            Scan("0042");
            Tap("Home");
            server.Dispose();
            Assert.Contains("ALERT Sync Issue", Tap("SYNC"));
            // A failed sync keeps the scan, and the home screen shows its count with the SCAN and
            // SYNC buttons as items 5 and 6.
            Assert.Contains("label: 1 scans stored\n5. button: SCAN\n6. button: SYNC\n", Run("answer Ok"));
        }
    }
}
