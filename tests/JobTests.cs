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
    }
}
