using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace De.DorraRo.Model
{
  /// <summary>
  /// A LANTAVO authentication container holding a <see cref="LantavoUser"/> object as well as all <see cref="LantavoClaim"/>s that apply to the wrapped user.
  /// </summary>
  [DataContract]
  public class LantavoAuthenticationContainer
  {
    /// <summary>
    /// Get the wrapped <see cref="LantavoUser"/>.
    /// </summary>
    [DataMember]
    public LantavoUser User { get; private set; }

    /// <summary>
    /// Get the <see cref="LantavoClaim"/>s that apply to the wrapped <see cref="LantavoUser"/>.
    /// </summary>
    [DataMember]
    public IEnumerable<LantavoClaim> Claims { get; private set; }

    /// <summary>
    /// Get an authentication token valid as long as the provided <see cref="LantavoUser"/>
    /// keeps his identity and the available <see cref="LantavoClaim"/>s do not change after initial creation
    /// of this container.
    /// </summary>
    [DataMember]
    public Guid AuthenticationToken { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoAuthenticationContainer"/> class.
    /// </summary>
    public LantavoAuthenticationContainer(LantavoUser user, IEnumerable<LantavoClaim> claims)
    {
      // The claims are copied into a list, so later changes to the caller's sequence do not show
      // through Claims; a null claims argument throws here.
      this.Claims = claims.ToList();
      this.User = user;
      // The token is read from the caller's sequence, not from the copied list, so that sequence
      // is enumerated a second time.
      CalcAuthenticationToken(claims);
    }

    /// <summary>
    /// The token is taken only from the first authentication claim; if there is none or its
    /// Resource is not a string holding a Guid, AuthenticationToken keeps its default value of
    /// Guid.Empty.
    /// </summary>
    private void CalcAuthenticationToken(IEnumerable<LantavoClaim> claims)
    {
      Guid tempToken;
      // A null element in claims would throw here, because ClaimType is read without a null check.
      LantavoClaim tokenClaim = claims.FirstOrDefault(x => x.ClaimType == LantavoClaim.AuthenticationClaimType);
      if (tokenClaim != null && Guid.TryParse(tokenClaim.Resource as string, out tempToken))
      {
        this.AuthenticationToken = tempToken;
      }
    }
  }
}
