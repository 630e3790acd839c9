using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Xml;
using De.DorraRo;
using Xunit;

namespace De.Lantavo.Tests.Contract
{
    /// <summary>
    /// The service endpoint's binding as the server builds it (<see cref="LantavoCallbackReplyBindingElement.ForRuntime"/>):
    /// two-way callbacks of one session sent at the same time each get the reply to their own request, whatever order the
    /// client answers them in.
    /// </summary>
    public class CallbackReplyBindingElementTests
    {
        private const string Namespace = "http://tempuri.org/";

        [ServiceContract(CallbackContract = typeof(IEchoCallback), SessionMode = SessionMode.Required)]
        public interface IEchoService
        {
            [OperationContract]
            string EchoBoth();
        }

        public interface IEchoCallback
        {
            [OperationContract]
            int Echo(int value);
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
        public sealed class EchoService : IEchoService
        {
            /// <summary>
            /// Sends Echo(1), and Echo(2) while the first callback still waits for its reply.
            /// </summary>
            public string EchoBoth()
            {
                var callback = OperationContext.Current.GetCallbackChannel<IEchoCallback>();
                var first = Task.Run(() => callback.Echo(1));
                Thread.Sleep(300);
                var second = Task.Run(() => callback.Echo(2));
                return first.Result + "," + second.Result;
            }
        }

        [Fact]
        public void OverlappingCallbacksGetTheirOwnRepliesThoughTheClientAnswersTheLaterOneFirst()
        {
            var port = FreePort();
            var address = "net.tcp://localhost:" + port + "/Echo";
            var host = new ServiceHost(typeof(EchoService));
            host.AddServiceEndpoint(typeof(IEchoService), LantavoCallbackReplyBindingElement.ForRuntime(new NetTcpBinding(SecurityMode.None)), address);
            host.Open();
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = binding.BuildChannelFactory<IDuplexSessionChannel>();
            factory.Open();
            var channel = factory.CreateChannel(new EndpointAddress(address));
            try
            {
                channel.Open();
                var request = CreateMessage(binding, "IEchoService/EchoBoth", "<EchoBoth xmlns=\"" + Namespace + "\"/>");
                request.Headers.MessageId = new UniqueId();
                request.Headers.ReplyTo = new EndpointAddress(EndpointAddress.AnonymousUri);
                channel.Send(request);

                // The client (a raw channel, answering as it likes) takes both callbacks, then answers the second one first.
                var timeout = TimeSpan.FromSeconds(30);
                var callbacks = new[] { channel.Receive(timeout), channel.Receive(timeout) };
                foreach (var callback in new[] { callbacks[1], callbacks[0] })
                {
                    var value = ReadElement(callback, "value");
                    var reply = CreateMessage(binding, "IEchoService/EchoResponse",
                        "<EchoResponse xmlns=\"" + Namespace + "\"><EchoResult>" + int.Parse(value) * 10 + "</EchoResult></EchoResponse>");
                    reply.Headers.RelatesTo = callback.Headers.MessageId;
                    channel.Send(reply);
                }

                Assert.Equal("10,20", ReadElement(channel.Receive(timeout), "EchoBothResult"));
            }
            finally
            {
                channel.Abort();
                factory.Abort();
                host.Abort();
                // Mono's transaction flow opens the listener and the factory inside a transaction of its own and leaves it as this
                // thread's ambient transaction: later database work on this pool thread would enlist in it and lock its database.
                Transaction.Current = null;
            }
        }

        private static Message CreateMessage(Binding binding, string action, string body)
        {
            return Message.CreateMessage(binding.MessageVersion, Namespace + action, XmlReader.Create(new StringReader(body)));
        }

        private static string ReadElement(Message message, string name)
        {
            var reader = message.GetReaderAtBodyContents();
            reader.ReadToFollowing(name, Namespace);
            return reader.ReadElementContentAsString();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
