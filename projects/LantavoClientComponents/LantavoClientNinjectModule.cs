using Ninject.Modules;

namespace De.Lantavo.Client.Common
{
	/// <summary>
	/// Binds the manager of the client's offline server for a client that can work offline; the client's own module
	/// hands it (or null) to its client setting controller and communication context.
	/// </summary>
	public sealed class LantavoClientNinjectModule : NinjectModule
	{
		private readonly bool _workingOfflineSupported;

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoClientNinjectModule"/> class.
		/// </summary>
		/// <param name="workingOfflineSupported">Whether the client runs an offline server when it works offline.</param>
		public LantavoClientNinjectModule(bool workingOfflineSupported)
		{
			this._workingOfflineSupported = workingOfflineSupported;
		}

		/// <summary>
		/// Loads the bindings.
		/// </summary>
		public override void Load()
		{
			// Without offline support the manager is null: the context then neither starts an offline server nor
			// mirrors data into its database (its write methods answer null).
			this.Bind<ILantavoClientOfflineServerManager>().ToTarget(this._workingOfflineSupported, null,
				x => x.To<LantavoClientOfflineServerManager>().InSingletonScope());
		}
	}
}
