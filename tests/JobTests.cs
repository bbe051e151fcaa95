using System;
using System.Collections.Generic;
using System.Linq;
using AttendeTrack.Models;
using AttendeTrack.Services;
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
            Assert.Contains("ALERT Unable to connect to server", Tap("Log in"));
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
            Assert.Contains("ALERT Invalid License Key", Tap("Log in"));
            string screen = Run("answer Ok");
            Assert.Contains("== Log into Attend-eTrack ==", screen);
            Assert.Contains("2. button: Log in\n", screen);
            Assert.Equal(key, phone.App.licenseKey);
        }
    }

    public class EventTests : PhoneTest
    {
        [Fact]
        public void TheHomeScreenShowsALeadRetrievalEvent()
        {
            Assert.Contains("1. label: Spring Trade Expo\n2. label: Hall B, Booth 214\n3. label: \n4. label: 0 scans stored", Home());
        }

        [Fact]
        public void TheHomeScreenShowsASessionWithItsDateAndTime()
        {
            string dateAndTime = new DateTime(2027, 4, 20, 14, 30, 0).ToString();
            Assert.Contains($"1. label: Spring Trade Expo\n2. label: {dateAndTime}\n3. label: Keynote: Logistics in 2027\n4. label: 0 scans stored", Home("session.json"));
        }

        [Fact]
        public void LoadQualifiersReplacesTheServerOptionsButKeepsThoseInUse()
        {
            StartServer();
            Start();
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
            Assert.Equal(new[] { "BUDGET", "CALL", "DEMO", "MINE", "USED" }, qualifiers.Select(q => q.code).OrderBy(c => c));
            TradeShowEvent theEvent = Read(phone.App.priviLinService.loadEventInfoAsync);
            Assert.Equal("Hall B, Booth 214", theEvent.name);
            Assert.Equal("Spring Trade Expo", theEvent.tradeShowProgram.name);
        }
    }
}
