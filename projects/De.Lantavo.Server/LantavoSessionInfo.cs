/*
 * Holds one connected client's server-side session: its id, client type, pending change flags,
 * remote address and the authentications made during the session. The constructor reads the remote
 * host and port from the WCF operation context when one is available. Every settable property
 * raises PropertyChanged only when its value actually changes. Authentications are added, queried,
 * removed and cleared under one private lock, and each added entry is identified by the token it
 * generates.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
	[DataContract]
	public class LantavoSessionInfo : INotifyPropertyChanged
	{
		public const string ClientOperationContextPropertyName = "ClientOperationContext";
		private OperationContext _clientOperationContext = null;

		/// <summary>
		/// Excluded from data contract serialization, so a deserialized copy carries no operation
		/// context.
		/// </summary>
		[IgnoreDataMember]
		public OperationContext ClientOperationContext
		{
			get
			{
				return _clientOperationContext;
			}
			private set
			{
				// Comparing first means assigning the current value raises no PropertyChanged
				// event; every property below uses the same pattern.
				if (_clientOperationContext != value)
				{
					_clientOperationContext = value;
					OnPropertyChanged(ClientOperationContextPropertyName);
				}
			}
		}

		public const string ClientIdPropertyName = "ClientId";
		private Guid _clientId = Guid.Empty;

		[DataMember]
		public Guid ClientId
		{
			get
			{
				return _clientId;
			}
			private set
			{
				if (_clientId != value)
				{
					_clientId = value;
					OnPropertyChanged(ClientIdPropertyName);
				}
			}
		}

		public const string ClientTypePropertyName = "ClientType";
		private LantavoClientTypes _clientTypes;

		[DataMember]
		public LantavoClientTypes ClientType
		{
			get
			{
				return _clientTypes;
			}
			private set
			{
				if (_clientTypes != value)
				{
					_clientTypes = value;
					OnPropertyChanged(ClientTypePropertyName);
				}				
			}
		}

		public const string ChangesPropertyName = "Changes";
		private LantavoChanges _changes;

		[DataMember]
		public LantavoChanges Changes
		{
			get
			{
				return _changes;
			}
			set
			{
				if (_changes != value)
				{
					_changes = value;
					OnPropertyChanged(ChangesPropertyName);
				}
			}
		}

		public const string RemoteHostPropertyName = "RemoteHost";
		private string _remoteHost = string.Empty;

		[DataMember]
		public string RemoteHost
		{
			get
			{
				return _remoteHost;
			}
			private set
			{
				if (_remoteHost != value)
				{
					_remoteHost = value;
					OnPropertyChanged(RemoteHostPropertyName);
				}
			}
		}

		public const string RemotePortPropertyName = "RemotePort";
		private int _remotePort = 0;

		[DataMember]
		public int RemotePort
		{
			get
			{
				return _remotePort;
			}
			private set
			{
				if (_remotePort != value)
				{
					_remotePort = value;
					OnPropertyChanged(RemotePortPropertyName);
				}
			}
		}

		/// <summary>
		/// Guards _authentications in AddAuthentication, GetAuthentications, RemoveAuthentication
		/// and ClearAuthentications.
		/// </summary>
		private object _authenticationsLock = new object();

		public LantavoObservableCollection<LantavoSessionAuthenticationInfo> Authentications
		{
			get
			{
				return _authentications; 
			}
		}

		private LantavoObservableCollection<LantavoSessionAuthenticationInfo> _authentications = null;

		public LantavoSessionInfo(Guid clientId, LantavoClientTypes clientType, OperationContext operationContext)
		{
			ClientOperationContext = operationContext;
			ClientId = clientId;
			ClientType = clientType;
			Changes = (LantavoChanges)0;
			_authentications = new LantavoObservableCollection<LantavoSessionAuthenticationInfo>();

			// Without a context, RemoteHost stays an empty string and RemotePort stays 0.
			if (ClientOperationContext != null)
			{
				try
				{
					// Only some bindings add a RemoteEndpointMessageProperty, so its presence is
					// checked before it is read.
					if (ClientOperationContext.IncomingMessageProperties.ContainsKey(RemoteEndpointMessageProperty.Name))
					{
						var prop = ClientOperationContext.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
						RemoteHost = prop.Address;
						RemotePort = prop.Port;
					}
					else
					{
						LantavoTracer.TraceInfo("Not reading the client details as it is most likely a Pipes connection.");
					}
				}
				catch (Exception ex)
				{
					// Any exception here is traced as a warning instead of being rethrown, so
					// construction still succeeds with whatever endpoint values were set before
					// the failure.
					LantavoTracer.TraceWarning("Warning: Error during read of client remote info ({0})", ex.MessageAndType());
				}
			}
			else
			{
				LantavoTracer.TraceWarning("Warning: No client operation context available");
			}
		}

		public LantavoChanges RetrieveAndResetChanges()
		{
			// Returns the accumulated flags and clears them, so a second call with no changes in
			// between returns 0.
			LantavoChanges retVal = Changes;
			Changes = 0;
			return retVal;
		}

		/// <summary>
		/// Gives only the client id, for example in trace output.
		/// </summary>
		public override string ToString()
		{
			return ClientId.ToString();
		}

		public Guid AddAuthentication(LantavoUser user)
		{
			var auth = new LantavoSessionAuthenticationInfo(user);
			lock (_authenticationsLock)
			{
				_authentications.Add(auth);
			}
			// Callers keep this token to look up or remove the entry later.
			return auth.Token;
		}

		public List<LantavoSessionAuthenticationInfo> GetAuthentications(Guid token)
		{
			lock (_authenticationsLock)
			{
				// The matches are copied into a new list inside the lock, so callers enumerate a
				// snapshot rather than the live collection.
				return _authentications.Where(x => x.Token == token).ToList();
			}
		}

		public bool RemoveAuthentication(Guid token)
		{
			lock (_authenticationsLock)
			{
				// Matches are collected into a list first because removing items while enumerating
				// the collection itself would break the enumeration.
				List<LantavoSessionAuthenticationInfo> auths = _authentications.Where(x => x.Token == token).ToList();
				foreach (var auth in auths)
				{
					_authentications.Remove(auth);
				}

				// Each matching entry has already been removed, so duplicates are reported but not
				// kept.
				if (auths.Count > 1)
				{
					LantavoTracer.TraceWarning(
						"Session info for client id {0} contained {1} authentications with token {2}",
						this.ClientId,
						auths.Count,
						token);
				}

				// True when at least one entry was removed; an unknown token returns false.
				return auths.Count > 0;
			}
		}

		public void ClearAuthentications()
		{
			lock (_authenticationsLock)
			{
				_authentications.Clear();
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged.Raise(this, e);
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
