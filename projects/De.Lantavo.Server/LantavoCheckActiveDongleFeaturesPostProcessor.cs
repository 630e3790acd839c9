using System.Collections.Generic;
using System.Linq;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
	/// <summary>
	/// Marks each requested feature active or inactive from the local license data.
	/// </summary>
	public class LantavoCheckActiveDongleFeaturesPostProcessor : ILantavoAuthorizationPostprocessor
	{
		/// <summary>
		/// General service layer version of <see cref="LantavoCheckActiveDongleFeaturesPostProcessor"/>. Returns a list of 
		/// <see cref="LantavoFeature"/> with <see cref="LantavoFeature.IsActive"/> set to <c>true</c>, if the corresponding license
		/// entry was found in the license file. Note that the list returned will contain <em>all</em> defined feature keys,
		/// irrespective of whether a corresponding license could be found for them.
		/// </summary>
		public IEnumerable<LantavoFeature>
			Process(IList<LantavoFeature> features)
		{
			if (features == null)
			{
				throw new System.ArgumentNullException("features");
			}

			foreach (var f in features)
			{
				//get integer license key from currently defined feature string key (in feature manager / server)
				var licenseKeyMapped = _mappingProvider.Map(f.Key);

				//note: this does NOT calculate an intersection between local license and remote ones, since remote ones
				//are always a subset of the local ones (the local license database is always the one that is most up-
				//to-date)
				f.IsActive = _licenseManager.IsFeatureLicensed(licenseKeyMapped);
			}

			// The items in the input are changed in place. The returned list is a new list holding
			// those same objects.
			return features.ToList();
		}

		public int
			Order
		{
			// Fixed position of this post-processor among the others.
			get { return 1; }
		}

		private ILantavoLicenseManager _licenseManager;
		private ILantavoMappingProvider<string, int> _mappingProvider;
		public LantavoCheckActiveDongleFeaturesPostProcessor(
			ILantavoLicenseManager licenseManager, 
			ILantavoMappingProvider<string, int> mappingProvider)
		{
			_licenseManager = licenseManager;
			_mappingProvider = mappingProvider;
		}
	}
}
