/*
 * Runs mailbox module calls one at a time on a single background consumer, and adds retries and
 * interactive authentication around the browse and test calls. Most public methods check disposal,
 * wrap the module call in an unstarted Task, add it to _requestQueue and return that Task, which
 * StartConsumer later starts and waits on in queue order. When a module result carries an
 * authentication Uri, the private Do*Async helpers hand it to _authenticationNeededAction and
 * block on _resetEvent until FinishAuthentication sets it or _mailboxAuthenticationTimer runs out,
 * then call the module once more. Credential and authentication-status changes go out through
 * _updateMailboxCallback, and module transfer events are relayed after a failure clears the
 * status.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;

namespace De.MidaNor
{
	/// <summary>
	/// Owns the queue, the reset event and the consumer task, which Dispose releases; Dispose
	/// leaves the mailbox module itself alone.
	/// </summary>
	public class MidaNorModuleWrapper : INotifyPropertyChanged, IDisposable
	{
		#region Private Fields

		/// <summary>
		/// Synchronous members call this module on the caller's thread, and queued members call it
		/// on the consumer thread.
		/// </summary>
		private readonly ILantavoServerMailboxModule _mailboxModule;

		/// <summary>
		/// Gets the client id, the request and the Uri from a module result whose Uri slot is
		/// non-null; the calling helper then waits on _resetEvent.
		/// </summary>
		private readonly Action<Guid, MidaNorRequest, Uri> _authenticationNeededAction;

		/// <summary>
		/// The flag is true only for credential saves from SaveSecretAndToken and false for status
		/// changes from SaveAuthenticatedStatus.
		/// </summary>
		private readonly Action<MidaNorInfo, bool> _updateMailboxCallback;

		/// <summary>
		/// Holds unstarted tasks; only the consumer starts them, so a Task returned to a caller
		/// does not run until every earlier entry has finished.
		/// </summary>
		private readonly BlockingCollection<Task> _requestQueue;

		/// <summary>
		/// Cancelled in Dispose so the consumer's blocking wait for new items ends.
		/// </summary>
		private readonly CancellationTokenSource _consumerCancellationToken;

		/// <summary>
		/// Runs the consumer loop with TaskCreationOptions.LongRunning, because the loop blocks for
		/// the wrapper's whole lifetime.
		/// </summary>
		private Task _consumerTask;

		/// <summary>
		/// Shared by all helpers, but only the consumer runs them, so at most one helper waits on
		/// it at a time; FinishAuthentication sets it and each helper resets it before waiting.
		/// </summary>
		private readonly ManualResetEventSlim _resetEvent;

		/// <summary>
		/// Milliseconds passed to ManualResetEventSlim.Wait. A value of -1 waits without limit, and
		/// 0 yields a Timeout result unless the event is set between the Reset and the Wait.
		/// </summary>
		private int _mailboxAuthenticationTimer;
		#endregion

		#region Constructor

		public MidaNorModuleWrapper(
			ILantavoServerMailboxModule mailboxModule,
			Action<Guid, MidaNorRequest, Uri> authenticationNeededAction,
			Action<MidaNorInfo, bool> updateMailboxCallback,
			int mailboxAuthenticationTimer)
		{
			if (mailboxModule == null)
			{
				throw new ArgumentNullException("mailboxModule");
			}

			_mailboxModule = mailboxModule;
			_authenticationNeededAction = authenticationNeededAction;
			_updateMailboxCallback = updateMailboxCallback;
			_requestQueue = new BlockingCollection<Task>();
			_resetEvent = new ManualResetEventSlim();
			_mailboxAuthenticationTimer = mailboxAuthenticationTimer;
			// These handlers run on whatever thread the module raises its events on, not on the
			// consumer.
			_mailboxModule.DownloadFinished += MailboxModule_DownloadFinished;
			_mailboxModule.UploadFinished += MailboxModule_UploadFinished;
			_consumerCancellationToken = new CancellationTokenSource();
			// The consumer starts here, so queued calls can run before Initialize has been called.
			StartConsumer();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Runs directly on the caller's thread and is not queued.
		/// </summary>
		public void Initialize()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			_mailboxModule.Initialize();
		}

		public void UpdateMailboxInfo(MidaNorInfo mailbox, bool ignoreId)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			// Writes into the module's own MailboxInfo on the caller's thread, outside the queue,
			// so it can overlap a queued call that is reading that info.
			_mailboxModule.MailboxInfo.CopyContentFrom(mailbox, ignoreId);
		}

		public void SetUseSecureFileShredding(bool useSecureFileShredding)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			_mailboxModule.UseSecureFileShredding = useSecureFileShredding;
		}

		public Task<MidaNorObject> GetRootAsync(Guid clientId)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			// Makes up to 10 attempts (0x0a, counted down while it is above zero), one second
			// apart, but retries only on InvalidOperationException; any other exception faults the
			// returned task. If all 10 attempts fail, the result is null.
			Task<MidaNorObject> newTask =
				new Task<MidaNorObject>(() =>
					{
						MidaNorObject result = null;

						bool exceptionOccurred = false;

						int retryCounter = 0x0a;

						while (retryCounter-- > 0x00)
						{
							try
							{
								result = _mailboxModule.GetRoot(clientId);
							}
							catch (InvalidOperationException ioe)
							{
								exceptionOccurred = true;
								LantavoTracer.TraceExceptionMessageAndType(ioe, "GetRoot process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
								// Blocks the consumer thread for the delay, so every later queued
								// request also waits.
								Task.Delay(1000).Wait();
								continue;
							}
							break;
						}
						// The trace is written only when no attempt failed, so a call that
						// succeeds on its third attempt logs nothing here.
						if (!exceptionOccurred)
						{
							LantavoTracer.TraceInfo("calling GetRoot() succeeded");
						}
						return result;
					});
			// Adding only queues the task; the caller's Task completes once the consumer has run
			// it after all earlier entries.
			_requestQueue.Add(newTask);

			return newTask;
		}

		public Task<Tuple<MidaNorObject, MidaNorException>> GetParentAsync(ILantavoFileInfoBasic sourceFileInfoBasic, Guid clientId, MidaNorRequest request)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			Task<Tuple<MidaNorObject, MidaNorException>> newTask =
				new Task<Tuple<MidaNorObject, MidaNorException>>(() =>
					{
						// The helper is waited synchronously, so the consumer's Wait on this task
						// covers the whole retry and authentication sequence.
						var doAsync = DoGetParentAsync(sourceFileInfoBasic, clientId, request);
						doAsync.Wait();
						return doAsync.Result;
					});
			_requestQueue.Add(newTask);

			return newTask;
		}

		public Task<Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>> GetChildrenAsync(ILantavoFileInfoBasic sourceFileInfoBasic, Guid clientId, MidaNorRequest request)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			Task<Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>> newTask =
				new Task<Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>>(() =>
					{
						var doAsync = DoGetChildrenAsync(sourceFileInfoBasic, clientId, request);
						doAsync.Wait();
						return doAsync.Result;
					});
			_requestQueue.Add(newTask);

			return newTask;
		}

		/// <summary>
		/// Not queued, since a queued call would sit behind the helper that is blocked on
		/// _resetEvent waiting for this very call.
		/// </summary>
		public void FinishAuthentication(Guid requestId, string authorizationCode, bool canceled)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			Tuple<bool, string, string> result = null;
			try
			{
				// Item1 marks success; Item2 and Item3 go to SaveSecretAndToken, which stores them
				// as UserName and Password.
				result = _mailboxModule.FinishAuthentication(requestId, authorizationCode, canceled);
			}
			catch (Exception e)
			{
				LantavoTracer.TraceExceptionMessageAndType(e, "FinishAuthentication process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
			}

			// A thrown exception, a null result or a false Item1 all save empty credentials. Both
			// branches set the event, so the waiting helper wakes at once and makes its second
			// module call instead of waiting out the timer.
			if ((result != null) &&
					result.Item1)
			{
				SaveSecretAndToken(result.Item2, result.Item3);
				_resetEvent.Set();
			}
			else
			{
				SaveSecretAndToken(string.Empty, string.Empty);
				_resetEvent.Set();
			}
		}

		public void DownloadFile(MidaNorRequest mailboxRequest, Guid? interactionId, Action<bool> callbackProcessTransferNeeded)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			// No Task is returned; completion comes through the module's DownloadFinished event,
			// which this wrapper relays.
			Task newTask = new Task(() => _mailboxModule.DownloadFile(mailboxRequest, interactionId, callbackProcessTransferNeeded));

			_requestQueue.Add(newTask);
		}

		public void UploadFile(MidaNorRequest mailboxRequest)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			Task newTask = new Task(() => _mailboxModule.UploadFile(mailboxRequest));

			_requestQueue.Add(newTask);
		}

		public Task<Tuple<bool, MidaNorException>> TestConnectionAsync(Guid clientId, MidaNorRequest request)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			// Checked here, before queuing, so a null request throws to the caller instead of
			// faulting inside the consumer.
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			Task<Tuple<bool, MidaNorException>> newTask =
				new Task<Tuple<bool, MidaNorException>>(() =>
					{
						var doAsync = DoTestTestConnectionAsync(clientId, request);
						doAsync.Wait();
						return doAsync.Result;
					});
			_requestQueue.Add(newTask);

			return newTask;
		}

		public Task<MidaNorUploadHelper> PrepareFileUploadAsync(string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			Task<MidaNorUploadHelper> newTask =
				new Task<MidaNorUploadHelper>(() =>
					{
						try
						{
							// Module exceptions are traced and become a null result instead of
							// faulting the returned task.
							return _mailboxModule.PrepareFileUpload(fileDestinationFolder, fileName, outputFileTypeExtension, doIncrementFileName);
						}
						catch (Exception e)
						{
							LantavoTracer.TraceException(e);
						}
						return null;
					});
			_requestQueue.Add(newTask);

			return newTask;
		}

		/// <summary>
		/// This and the two getters below read module state directly on the caller's thread,
		/// outside the queue.
		/// </summary>
		public string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			return _mailboxModule.GetServerFullPath(sourceFileInfoBasic);
		}

		public int GetMailboxTypeId()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			return _mailboxModule.MailboxInfo.MailboxTypeId;
		}

		public Task EmptyMailboxAsync()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			// Exceptions from the module fault the returned task; the consumer traces them and
			// moves on to the next entry.
			Task newTask = new Task(() => _mailboxModule.EmptyMailbox());

			_requestQueue.Add(newTask);

			return newTask;
		}

		public Task DeleteMailboxAsync()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			Task newTask = new Task(() => _mailboxModule.DeleteMailbox());

			_requestQueue.Add(newTask);

			return newTask;
		}

		public Task<bool> ZipMailboxAsync(string destinationArchiveName)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			Task<bool> newTask = new Task<bool>(() => _mailboxModule.ZipMailbox(destinationArchiveName));

			_requestQueue.Add(newTask);

			return newTask;
		}

		public MidaNorInfo GetMailboxInfo()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			return _mailboxModule.MailboxInfo;
		}

		public Task<Tuple<bool, string, MidaNorException, string, string, int>> TestPathAsync(Guid clientId, MidaNorRequest request)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (request == null)
			{
				throw new ArgumentNullException("request");
			}

			Task<Tuple<bool, String, MidaNorException, string, string, int>> newTask =
				new Task<Tuple<bool, String, MidaNorException, string, string, int>>(() =>
					{
						Task<Tuple<bool, String, MidaNorException, string, string, int>> doAsync = DoTestPathAsync(clientId, request);
						doAsync.Wait();
						return doAsync.Result;
					});
			_requestQueue.Add(newTask);

			return newTask;
		}
		#endregion

		#region Events

		public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

		protected void OnDownloadFinished(MidaNorRequest request, bool successful)
		{
			DownloadFinished.Raise(this, new LantavoDownloadFinishedEventArgs(request, successful));
		}

		public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

		protected void OnUploadFinished(MidaNorRequest request, bool successful)
		{
			UploadFinished.Raise(this, new LantavoUploadFinishedEventArgs(request, successful));
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// A failed upload clears HasValidAuthentication before the event is relayed. Exceptions
		/// thrown here are traced and not passed back to the module.
		/// </summary>
		private void MailboxModule_UploadFinished(object sender, LantavoUploadFinishedEventArgs e)
		{
			try
			{
				if (!e.Successful)
				{
					SaveAuthenticatedStatus(false);
				}
				OnUploadFinished(e.Request, e.Successful);
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		private void MailboxModule_DownloadFinished(object sender, LantavoDownloadFinishedEventArgs e)
		{
			try
			{
				if (!e.Successful)
				{
					SaveAuthenticatedStatus(false);
				}

				OnDownloadFinished(e.Request, e.Successful);
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		/// <summary>
		/// Module results carry an object, an authentication Uri and an error. The loop makes up to
		/// 10 attempts, one second apart, and stops at the first result with no error. Because
		/// exceptionOut is cleared at the start of each attempt, only a throw on the last attempt
		/// ends in a Generic error. For example, if attempts 1–3 throw and attempt 4 is clean, the
		/// method logs success and goes on with that result.
		/// </summary>
		private async Task<Tuple<MidaNorObject, MidaNorException>> DoGetParentAsync(ILantavoFileInfoBasic sourceFileInfoBasic, Guid clientId, MidaNorRequest request)
		{
			Tuple<MidaNorObject, MidaNorException> returnValue = null;

			Tuple<MidaNorObject, Uri, MidaNorException> mailboxResult = null;

			Exception exceptionOut = null;

			bool exceptionOccurred = false;
			int retryCounter = 0x0a;
			while (retryCounter-- > 0x00)
			{
				try
				{
					exceptionOut = null;
					mailboxResult = _mailboxModule.GetParent(sourceFileInfoBasic, request.RequestId);
					// Only the error slot decides a retry; a result with a Uri but no error leaves
					// the loop and goes to the authentication step.
					if (mailboxResult.Item3 == null)
					{
						break;
					}

					exceptionOccurred = true;

					await Task.Delay(1000);
				}
				catch (Exception ex)
				{
					exceptionOut = ex;
					exceptionOccurred = true;
					LantavoTracer.TraceExceptionMessageAndType(ex, "GetParent process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
					await Task.Delay(1000);
				}
			}

			// Non-null only when the final attempt threw; throws on earlier attempts were cleared
			// by the next attempt.
			if (exceptionOut != null)
			{
				return new Tuple<MidaNorObject, MidaNorException>(null, new MidaNorException(MidaNorExceptionType.Generic, exceptionOut.Message, GetMailboxInfo().Id));
			}
			else
			{
				// After 10 error results with no throw, this trace is still written and the last
				// error is returned below.
				if (exceptionOccurred)
				{
					LantavoTracer.TraceInfo("calling DoGetParentAsync() succeeded");
				}

				if (mailboxResult.Item2 != null)
				{
					// The action runs before the Reset, so only a Set that comes after the Reset
					// ends the wait early.
					_authenticationNeededAction.Invoke(clientId, request, mailboxResult.Item2);
					_resetEvent.Reset();
					_resetEvent.Wait(_mailboxAuthenticationTimer);

					// IsSet tells a Set apart from a timeout. After a Set, GetParent is called
					// once more, without retries.
					if (_resetEvent.IsSet)
					{
						try
						{
							mailboxResult = _mailboxModule.GetParent(sourceFileInfoBasic, request.RequestId);
						}
						catch (Exception ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex, "GetParent process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
							return new Tuple<MidaNorObject, MidaNorException>(null, new MidaNorException(MidaNorExceptionType.Generic, ex.Message, GetMailboxInfo().Id));
						}

						// If a Uri comes back again after authentication, the object is dropped
						// and only the module's error is returned.
						if (mailboxResult.Item2 != null)
						{
							returnValue = new Tuple<MidaNorObject, MidaNorException>(null, mailboxResult.Item3);
						}
						else
						{
							returnValue = new Tuple<MidaNorObject, MidaNorException>(mailboxResult.Item1, mailboxResult.Item3);
						}
					}
					else
					{
						// The wait ran out without FinishAuthentication being called.
						returnValue = new Tuple<MidaNorObject, MidaNorException>(null, new MidaNorException(MidaNorExceptionType.Timeout, string.Empty, GetMailboxInfo().Id));
					}
				}
				else
				{
					returnValue = new Tuple<MidaNorObject, MidaNorException>(mailboxResult.Item1, mailboxResult.Item3);
				}
				// The authenticated flag follows whether the returned error is null, and it is
				// saved only when it changes.
				SaveAuthenticatedStatus(returnValue.Item2 == null);

				return returnValue;
			}
		}

		/// <summary>
		/// Follows the same pattern as DoGetParentAsync over a seven-item result, where Item3 is
		/// the Uri and Item4 the error; the caller gets the other six items. An
		/// InvalidOperationException maps to PathNotFound, and any other exception maps to Generic.
		/// </summary>
		private async Task<Tuple<bool, string, MidaNorException, string, string, int>> DoTestPathAsync(Guid clientId, MidaNorRequest request)
		{
			Tuple<bool, string, MidaNorException, string, string, int> returnValue = null;

			Tuple<bool, string, Uri, MidaNorException, string, string, int> mailboxResult = null;
			Exception exceptionOut = null;
			bool exceptionOccurred = false;
			int retryCounter = 0x0a;
			while (retryCounter-- > 0x00)
			{
				try
				{
					exceptionOut = null;
					mailboxResult = _mailboxModule.TestPath(request);
					if (mailboxResult.Item4 == null)
					{
						break;
					}

					exceptionOccurred = true;
					await Task.Delay(1000);
				}
				catch (InvalidOperationException ioe)
				{
					exceptionOut = ioe;
					exceptionOccurred = true;
					LantavoTracer.TraceExceptionMessageAndType(ioe, "TestPath process for the Mailbox '{1}' with the Id {0} ended with an invalid operation exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
					await Task.Delay(1000);
				}
				catch (Exception ex)
				{
					exceptionOut = ex;
					exceptionOccurred = true;
					LantavoTracer.TraceExceptionMessageAndType(ex, "TestPath process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
					await Task.Delay(1000);
				}
			}

			if (exceptionOut != null)
			{
				// Only the final attempt's exception reaches here, and its type picks the error
				// kind.
				if (exceptionOut is InvalidOperationException)
				{
					return new Tuple<bool, string, MidaNorException, string, string, int>(false, string.Empty, new MidaNorException(MidaNorExceptionType.PathNotFound, exceptionOut.Message, GetMailboxInfo().Id), string.Empty, string.Empty, 0);
				}
				return new Tuple<bool, string, MidaNorException, string, string, int>(false, string.Empty, new MidaNorException(MidaNorExceptionType.Generic, exceptionOut.Message, GetMailboxInfo().Id), string.Empty, string.Empty, 0);
			}
			if (exceptionOccurred)
			{
				LantavoTracer.TraceInfo("calling DoTestPathAsync() succeeded");
			}

			if (mailboxResult.Item3 != null)
			{
				_authenticationNeededAction.Invoke(clientId, request, mailboxResult.Item3);
				_resetEvent.Reset();
				_resetEvent.Wait(_mailboxAuthenticationTimer);

				if (_resetEvent.IsSet)
				{
					try
					{
						mailboxResult = _mailboxModule.TestPath(request);
					}
					catch (InvalidOperationException ioe)
					{
						// An InvalidOperationException on the second call is returned as
						// PathNotFound without a trace, unlike other exceptions.
						return new Tuple<bool, string, MidaNorException, string, string, int>(false, string.Empty, new MidaNorException(MidaNorExceptionType.PathNotFound, ioe.Message, GetMailboxInfo().Id), string.Empty, string.Empty, 0);
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceExceptionMessageAndType(ex, "TestPath process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
						return new Tuple<bool, string, MidaNorException, string, string, int>(false, string.Empty, new MidaNorException(MidaNorExceptionType.Generic, ex.Message, GetMailboxInfo().Id), string.Empty, string.Empty, 0);
					}

					if (mailboxResult.Item3 != null)
					{
						returnValue = new Tuple<bool, string, MidaNorException, string, string, int>(false, String.Empty, mailboxResult.Item4, string.Empty, string.Empty, 0);
					}
					else
					{
						returnValue = new Tuple<bool, string, MidaNorException, string, string, int>(mailboxResult.Item1, mailboxResult.Item2, mailboxResult.Item4, mailboxResult.Item5, mailboxResult.Item6, mailboxResult.Item7);
					}
				}
				else
				{
					returnValue = new Tuple<bool, string, MidaNorException, string, string, int>(false, string.Empty, new MidaNorException(MidaNorExceptionType.Timeout, string.Empty, GetMailboxInfo().Id), string.Empty, string.Empty, 0);
				}
			}
			else
			{
				returnValue = new Tuple<bool, string, MidaNorException, string, string, int>(mailboxResult.Item1, mailboxResult.Item2, mailboxResult.Item4, mailboxResult.Item5, mailboxResult.Item6, mailboxResult.Item7);
			}
			// The status is taken from the module's last error slot, not from returnValue, so the
			// Timeout branch uses the first call's error.
			SaveAuthenticatedStatus(mailboxResult.Item4 == null);
			return returnValue;
		}

		/// <summary>
		/// Retries like the other helpers, but SslFailure, Unauthorized and TimeOut errors end the
		/// loop at once, so only other error types are retried. For example, a first call that
		/// returns Unauthorized makes just one attempt and returns that error.
		/// </summary>
		private async Task<Tuple<bool, MidaNorException>> DoTestTestConnectionAsync(Guid clientId, MidaNorRequest request)
		{
			Tuple<bool, MidaNorException> returnValue = null;

			Tuple<bool, Uri, MidaNorException> mailboxResult = null;

			Exception exceptionOut = null;

			bool exceptionOccurred = false;
			int retryCounter = 0x0a;
			while (retryCounter-- > 0x00)
			{
				try
				{
					exceptionOut = null;
					mailboxResult = _mailboxModule.TestConnection(request);
					if ((mailboxResult.Item3 == null) ||
						(mailboxResult.Item3.ExceptionType == MidaNorExceptionType.SslFailure) ||
						(mailboxResult.Item3.ExceptionType == MidaNorExceptionType.Unauthorized) ||
						(mailboxResult.Item3.ExceptionType == MidaNorExceptionType.TimeOut))
					{
						break;
					}

					exceptionOccurred = true;

					await Task.Delay(1000);
				}
				catch (Exception ex)
				{
					exceptionOut = ex;
					exceptionOccurred = true;
					LantavoTracer.TraceExceptionMessageAndType(ex, "TestConnection process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
					await Task.Delay(1000);
				}
			}

			if (exceptionOut != null)
			{
				return new Tuple<bool, MidaNorException>(false, new MidaNorException(MidaNorExceptionType.Generic, exceptionOut.Message, GetMailboxInfo().Id));
			}
			else
			{
				if (exceptionOccurred)
				{
					LantavoTracer.TraceInfo("calling DoTestTestConnectionAsync() succeeded");
				}

				if (mailboxResult.Item2 != null)
				{
					_authenticationNeededAction.Invoke(clientId, request, mailboxResult.Item2);
					_resetEvent.Reset();
					_resetEvent.Wait(_mailboxAuthenticationTimer);

					if (_resetEvent.IsSet)
					{
						try
						{
							mailboxResult = _mailboxModule.TestConnection(request);
						}
						catch (Exception ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex, "TestConnection process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
							return new Tuple<bool, MidaNorException>(false, new MidaNorException(MidaNorExceptionType.Generic, ex.Message, GetMailboxInfo().Id));
						}

						if (mailboxResult.Item2 != null)
						{
							returnValue = new Tuple<bool, MidaNorException>(false, mailboxResult.Item3);
						}
						else
						{
							returnValue = new Tuple<bool, MidaNorException>(mailboxResult.Item1, mailboxResult.Item3);
						}
					}
					else
					{
						returnValue = new Tuple<bool, MidaNorException>(false, new MidaNorException(MidaNorExceptionType.Timeout, string.Empty, GetMailboxInfo().Id));
					}
				}
				else
				{
					returnValue = new Tuple<bool, MidaNorException>(mailboxResult.Item1, mailboxResult.Item3);
				}
				// Here the status follows the returned success flag rather than the error slot.
				SaveAuthenticatedStatus(returnValue.Item1);

				return returnValue;
			}
		}

		/// <summary>
		/// Follows the same pattern as DoGetParentAsync, returning a sequence of objects instead of
		/// one.
		/// </summary>
		private async Task<Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>> DoGetChildrenAsync(ILantavoFileInfoBasic sourceFileInfoBasic, Guid clientId, MidaNorRequest request)
		{
			Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException> returnValue = null;

			Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, Uri, MidaNorException> mailboxResult = null;

			Exception exceptionOut = null;

			bool exceptionOccurred = false;
			int retryCounter = 0x0a;
			while (retryCounter-- > 0x00)
			{
				try
				{
					exceptionOut = null;
					mailboxResult = _mailboxModule.GetChildren(sourceFileInfoBasic, request.RequestId);
					if (mailboxResult.Item3 == null)
					{
						break;
					}

					exceptionOccurred = true;

					await Task.Delay(1000);
				}
				catch (Exception ex)
				{
					exceptionOut = ex;
					exceptionOccurred = true;
					LantavoTracer.TraceExceptionMessageAndType(ex, "GetChildren process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
					await Task.Delay(1000);
				}
			}

			if (exceptionOut != null)
			{
				return new Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>(null, new MidaNorException(MidaNorExceptionType.Generic, exceptionOut.Message, GetMailboxInfo().Id));
			}
			else
			{
				if (exceptionOccurred)
				{
					LantavoTracer.TraceInfo("calling GetChildren() succeeded");
				}

				if (mailboxResult.Item2 != null)
				{
					_authenticationNeededAction.Invoke(clientId, request, mailboxResult.Item2);
					_resetEvent.Reset();
					_resetEvent.Wait(_mailboxAuthenticationTimer);

					if (_resetEvent.IsSet)
					{
						try
						{
							mailboxResult = _mailboxModule.GetChildren(sourceFileInfoBasic, request.RequestId);
						}
						catch (Exception ex)
						{
							LantavoTracer.TraceExceptionMessageAndType(ex, "GetChildren process for the Mailbox '{1}' with the Id {0} ended with an exception.", GetMailboxInfo().Id, GetMailboxInfo().DisplayName);
							return new Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>(null, new MidaNorException(MidaNorExceptionType.Generic, ex.Message, GetMailboxInfo().Id));
						}

						// A Uri that is still present after authentication drops the children and
						// returns only the module's error.
						if (mailboxResult.Item2 != null)
						{
							returnValue = new Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>(null, mailboxResult.Item3);
						}
						else
						{
							returnValue = new Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>(mailboxResult.Item1, mailboxResult.Item3);
						}
					}
					else
					{
						returnValue = new Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>(null, new MidaNorException(MidaNorExceptionType.Timeout, string.Empty, GetMailboxInfo().Id));
					}
				}
				else
				{
					returnValue = new Tuple<System.Collections.Generic.IEnumerable<MidaNorObject>, MidaNorException>(mailboxResult.Item1, mailboxResult.Item3);
				}

				// As in the other helpers, a null returned error marks the mailbox authenticated.
				SaveAuthenticatedStatus(returnValue.Item2 == null);

				return returnValue;
			}
		}

		/// <summary>
		/// Runs queued tasks strictly one at a time, in queue order. A request blocked on
		/// authentication therefore holds up every later request for as long as
		/// _mailboxAuthenticationTimer allows.
		/// </summary>
		private void StartConsumer()
		{
			_consumerTask = Task.Factory.StartNew(() =>
			{
				if (_consumerCancellationToken != null)
				{
					try
					{
						// GetConsumingEnumerable blocks until an item arrives and throws
						// OperationCanceledException once the token is cancelled, which ends the
						// loop quietly; entries still queued are then never started.
						foreach (var task in _requestQueue.GetConsumingEnumerable(_consumerCancellationToken.Token))
						{
							task.Start();
							try
							{
								// A faulted task's AggregateException is traced and the loop
								// continues; the caller's Task keeps its fault.
								task.Wait();
							}
							catch (AggregateException ae)
							{
								LantavoTracer.TraceException(ae);
							}
						}
					}
					catch (OperationCanceledException)
					{
					}
				}
				else
				{
					LantavoTracer.TraceWarning("Cannot start consumer because cancellation token already null.");
				}
			}, TaskCreationOptions.LongRunning);
		}

		private void SaveSecretAndToken(string secret, string token)
		{
			// Changes are made on a new MidaNorInfo built from the current info, and only the
			// callback receives them.
			var mailbox = new MidaNorInfo(_mailboxModule.MailboxInfo);

			mailbox.UserName = secret;
			mailbox.Password = token;
			_updateMailboxCallback.Invoke(mailbox, true);
		}

		/// <summary>
		/// Builds the change on a new MidaNorInfo from the module's info and calls back only when
		/// HasValidAuthentication would change. For example, if the flag is already set and
		/// isAuthenticated is true, no callback happens.
		/// </summary>
		private void SaveAuthenticatedStatus(bool isAuthenticated)
		{
			var mailbox = new MidaNorInfo(_mailboxModule.MailboxInfo);

			if (isAuthenticated && !mailbox.Status.HasFlag(MidaNorStatus.HasValidAuthentication))
			{
				mailbox.Status |= MidaNorStatus.HasValidAuthentication;
				_updateMailboxCallback.Invoke(mailbox, false);
			}
			else if (!isAuthenticated && mailbox.Status.HasFlag(MidaNorStatus.HasValidAuthentication))
			{
				mailbox.Status &= ~MidaNorStatus.HasValidAuthentication;
				_updateMailboxCallback.Invoke(mailbox, false);
			}
		}

		#endregion

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;

		public const string IsBusyPropertyName = "IsBusy";

		private bool _isBusy;

		/// <summary>
		/// PropertyChanged is raised only on a real change, so setting true twice raises it once.
		/// </summary>
		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				if (_isBusy == value)
				{
					return;
				}

				_isBusy = value;
				OnPropertyChanged(IsBusyPropertyName);
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region IDisposable Implementation
		private bool _disposed = false;

		/// <summary>
		/// The token is cancelled first so the consumer leaves GetConsumingEnumerable, and then the
		/// consumer gets up to one second to end. The event and queue are disposed only if it ended. A
		/// second call does nothing, and later public calls throw ObjectDisposedException.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (_consumerCancellationToken != null)
					{
						_consumerCancellationToken.Cancel();
						_consumerCancellationToken.Dispose();
					}

					bool consumerEnded = true;
					if (_consumerTask != null)
					{
						// Cancelling does not stop an entry that is already running, so a consumer
						// blocked in an authentication wait usually misses this one-second limit,
						// and the event and queue then stay undisposed.
						consumerEnded = _consumerTask.Wait(1000);
						if (consumerEnded)
						{
							_consumerTask.Dispose();
						}
						_consumerTask = null;
					}

					if (consumerEnded && _resetEvent != null)
					{
						_resetEvent.Dispose();
					}

					if (consumerEnded && _requestQueue != null)
					{
						_requestQueue.Dispose();
					}
				}

				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
