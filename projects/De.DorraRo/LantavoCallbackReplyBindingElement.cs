namespace De.DorraRo
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;

    /// <summary>
    /// Lets the service's two-way callbacks receive their replies under Mono. Mono's service host reads the next
    /// request of a duplex session while a callback waits for its reply on the same session: the two reads race, the
    /// reply is taken for a request of an unknown operation and the session is lost. This element reads each session
    /// once and hands each reply (a message that relates to a sent message) to the callback that sent that message, all
    /// others to the service host. The .NET Framework routes replies itself: there the binding stays as it is.
    /// </summary>
    public sealed class LantavoCallbackReplyBindingElement : BindingElement
    {
        /// <summary>
        /// The binding for the service endpoint: under Mono with this element on top.
        /// </summary>
        public static Binding ForRuntime(Binding binding)
        {
            if (!LantavoNewTools.IsMono())
            {
                return binding;
            }
            var customBinding = new CustomBinding(binding);
            customBinding.Elements.Insert(0, new LantavoCallbackReplyBindingElement());
            return customBinding;
        }

        public override BindingElement Clone()
        {
            return new LantavoCallbackReplyBindingElement();
        }

        public override T GetProperty<T>(BindingContext context)
        {
            return context.GetInnerProperty<T>();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return typeof(TChannel) == typeof(IDuplexSessionChannel) && context.CanBuildInnerChannelListener<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            return (IChannelListener<TChannel>)(object)new SessionListener(context.BuildInnerChannelListener<IDuplexSessionChannel>());
        }

        private static int ToMilliseconds(TimeSpan timeout)
        {
            return timeout >= TimeSpan.FromMilliseconds(int.MaxValue) ? Timeout.Infinite : (int)timeout.TotalMilliseconds;
        }

        private static Task<T> RunAsync<T>(Func<T> func, AsyncCallback callback, object state)
        {
            var completion = new TaskCompletionSource<T>(state);
            Task.Run(() =>
            {
                try
                {
                    completion.SetResult(func());
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
                callback?.Invoke(completion.Task);
            });
            return completion.Task;
        }

        /// <summary>
        /// The listener of the transport, giving each accepted session channel its reader.
        /// </summary>
        private sealed class SessionListener : ChannelListenerBase<IDuplexSessionChannel>
        {
            private readonly IChannelListener<IDuplexSessionChannel> _inner;

            public SessionListener(IChannelListener<IDuplexSessionChannel> inner)
            {
                _inner = inner;
            }

            public override Uri Uri => _inner.Uri;

            public override T GetProperty<T>() => _inner.GetProperty<T>();

            protected override void OnOpen(TimeSpan timeout) => _inner.Open(timeout);

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => _inner.BeginOpen(timeout, callback, state);

            protected override void OnEndOpen(IAsyncResult result) => _inner.EndOpen(result);

            protected override void OnClose(TimeSpan timeout) => _inner.Close(timeout);

            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) => _inner.BeginClose(timeout, callback, state);

            protected override void OnEndClose(IAsyncResult result) => _inner.EndClose(result);

            protected override void OnAbort() => _inner.Abort();

            protected override IDuplexSessionChannel OnAcceptChannel(TimeSpan timeout) => Wrap(_inner.AcceptChannel(timeout));

            protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state) => _inner.BeginAcceptChannel(timeout, callback, state);

            protected override IDuplexSessionChannel OnEndAcceptChannel(IAsyncResult result) => Wrap(_inner.EndAcceptChannel(result));

            protected override bool OnWaitForChannel(TimeSpan timeout) => _inner.WaitForChannel(timeout);

            protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state) => _inner.BeginWaitForChannel(timeout, callback, state);

            protected override bool OnEndWaitForChannel(IAsyncResult result) => _inner.EndWaitForChannel(result);

            private IDuplexSessionChannel Wrap(IDuplexSessionChannel channel)
            {
                if (channel == null)
                {
                    return null;
                }

                // Mono's TCP listener (under its transaction listener) keeps the channels it accepted and reads each one's
                // peer address when it takes the next client: a channel whose peer is gone throws there and that client is
                // lost, its log-on waits. The readers here end their sessions, so the listener keeps none of them.
                var accepted = Field(_inner, "accepted_channels") ?? Field(Field(_inner, "inner_listener"), "accepted_channels");
                (accepted as ICollection<IDuplexSessionChannel>)?.Remove(channel);
                return new SessionChannel(this, channel);
            }

            private static object Field(object owner, string name) => owner?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(owner);
        }

        /// <summary>
        /// A session channel whose messages are read by one reader: replies go to <see cref="Receive(TimeSpan)"/>
        /// (the callback waiting for its reply), requests to <see cref="TryReceive"/> (the service host).
        /// </summary>
        /// <remarks>Mono's callback proxy sends its request and then receives on the same thread, taking whatever reply
        /// the channel gives: each thread's receive gets the reply to the message that thread sent last, so that callbacks
        /// sent at the same time (a file transfer beside a service operation's callback) do not take each other's replies.</remarks>
        private sealed class SessionChannel : ChannelBase, IDuplexSessionChannel
        {
            private readonly IDuplexSessionChannel _inner;
            private readonly BlockingCollection<Message> _requests = new BlockingCollection<Message>();
            private readonly Dictionary<UniqueId, Message> _replies = new Dictionary<UniqueId, Message>();
            private readonly ThreadLocal<UniqueId> _sentMessageId = new ThreadLocal<UniqueId>();

            public SessionChannel(ChannelManagerBase manager, IDuplexSessionChannel inner) : base(manager)
            {
                _inner = inner;
            }

            public IDuplexSession Session => _inner.Session;

            public EndpointAddress LocalAddress => _inner.LocalAddress;

            public EndpointAddress RemoteAddress => _inner.RemoteAddress;

            public Uri Via => _inner.Via;

            public override T GetProperty<T>() => _inner.GetProperty<T>();

            protected override void OnOpen(TimeSpan timeout)
            {
                _inner.Open(timeout);
                Task.Factory.StartNew(ReadSession, TaskCreationOptions.LongRunning);
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => RunAsync(() => { OnOpen(timeout); return true; }, callback, state);

            protected override void OnEndOpen(IAsyncResult result) => ((Task<bool>)result).Wait();

            protected override void OnClose(TimeSpan timeout) => _inner.Close(timeout);

            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) => _inner.BeginClose(timeout, callback, state);

            protected override void OnEndClose(IAsyncResult result) => _inner.EndClose(result);

            protected override void OnAbort() => _inner.Abort();

            private void ReadSession()
            {
                try
                {
                    Message message;
                    while (_inner.TryReceive(TimeSpan.FromDays(1), out message) && message != null)
                    {
                        // The message is read out before the next one is, since the transport reads both from one stream.
                        var copy = message.CreateBufferedCopy(int.MaxValue).CreateMessage();
                        if (message.Headers.RelatesTo == null)
                        {
                            _requests.Add(copy);
                            continue;
                        }
                        lock (_replies)
                        {
                            _replies[message.Headers.RelatesTo] = copy;
                            Monitor.PulseAll(_replies);
                        }
                    }
                }
                catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException || ex is ObjectDisposedException)
                {
                    LantavoTracer.TraceDebug("The session ended: {0}", ex.Message);
                }
                finally
                {
                    _requests.CompleteAdding();
                    lock (_replies)
                    {
                        Monitor.PulseAll(_replies);
                    }
                }
            }

            public void Send(Message message) => _inner.Send(Sent(message));

            public void Send(Message message, TimeSpan timeout) => _inner.Send(Sent(message), timeout);

            public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state) => _inner.BeginSend(Sent(message), callback, state);

            public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state) => _inner.BeginSend(Sent(message), timeout, callback, state);

            /// <summary>
            /// Notes the id of the message this thread sends, whose reply this thread's <see cref="Receive(TimeSpan)"/> takes.
            /// </summary>
            private Message Sent(Message message)
            {
                _sentMessageId.Value = message.Headers.MessageId;
                return message;
            }

            public void EndSend(IAsyncResult result) => _inner.EndSend(result);

            public Message Receive() => Receive(DefaultReceiveTimeout);

            public Message Receive(TimeSpan timeout)
            {
                var messageId = _sentMessageId.Value;
                var waited = System.Diagnostics.Stopwatch.StartNew();
                lock (_replies)
                {
                    Message message;
                    while (messageId == null || !_replies.TryGetValue(messageId, out message))
                    {
                        var left = ToMilliseconds(timeout - waited.Elapsed);
                        if (_requests.IsAddingCompleted || (left != Timeout.Infinite && left <= 0) || !Monitor.Wait(_replies, left))
                        {
                            throw new TimeoutException("No reply to the callback within " + timeout + ".");
                        }
                    }
                    _replies.Remove(messageId);
                    return message;
                }
            }

            public IAsyncResult BeginReceive(AsyncCallback callback, object state) => BeginReceive(DefaultReceiveTimeout, callback, state);

            public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state) => RunAsync(() => Receive(timeout), callback, state);

            public Message EndReceive(IAsyncResult result) => ((Task<Message>)result).Result;

            public bool TryReceive(TimeSpan timeout, out Message message)
            {
                message = null;
                try
                {
                    // Once the session is read to its end, false lets the service host close the channel.
                    return _requests.TryTake(out message, ToMilliseconds(timeout));
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }

            public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return RunAsync(() =>
                {
                    Message message;
                    var received = TryReceive(timeout, out message);
                    return Tuple.Create(received, message);
                }, callback, state);
            }

            public bool EndTryReceive(IAsyncResult result, out Message message)
            {
                var received = ((Task<Tuple<bool, Message>>)result).Result;
                message = received.Item2;
                return received.Item1;
            }

            public bool WaitForMessage(TimeSpan timeout) => SpinWait.SpinUntil(() => _requests.Count > 0 || _requests.IsCompleted, ToMilliseconds(timeout));

            public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state) => RunAsync(() => WaitForMessage(timeout), callback, state);

            public bool EndWaitForMessage(IAsyncResult result) => ((Task<bool>)result).Result;
        }
    }
}
