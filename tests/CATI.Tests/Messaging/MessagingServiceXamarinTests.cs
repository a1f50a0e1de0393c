using System.Collections.Generic;
using GarmeRia.Messaging.Common;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Messaging.Xamarin;
using Xunit;

namespace CATI.Tests.Messaging
{
    /// <summary>
    /// Pages and services talk through <see cref="MessagingServiceXamarin"/>: a message reaches only
    /// the subscribers of its own type, and none of an owner after it unsubscribes.
    /// </summary>
    public class MessagingServiceXamarinTests
    {
        private class Ping : MessageBase { public int N; }
        private class Pong : MessageBase { }

        [Fact]
        public void MessageReachesSubscribersOfItsTypeUntilOwnerUnsubscribes()
        {
            IMessagingService service = new MessagingServiceXamarin();
            var owner = new object();
            var other = new object();
            var got = new List<string>();
            service.Subscribe<Ping>(owner, (s, m) => got.Add("owner" + m.N));
            service.Subscribe<Ping>(other, (s, m) => got.Add("other" + m.N));
            service.Subscribe<Pong>(owner, (s, m) => got.Add("pong"));

            service.Send(new Ping { N = 1 });
            Assert.Equal(new[] { "owner1", "other1" }, got);

            got.Clear();
            service.Unsubscribe<Ping>(owner);
            service.Send<MessageBase>(new Ping { N = 2 });
            service.Send(new Pong());
            Assert.Equal(new[] { "other2", "pong" }, got);
        }
    }
}
