/*
 * Holds, for one connection, which template type and template id a new job of the given job types
 * should default to, and reports changes to data binding through PropertyChanged. Both editable
 * properties raise the event only when the assigned value differs, while JobTypes is fixed by a
 * constructor or UpdateFrom and never raises it. LantavoClientConnectionSetting copies each entry
 * through the copy constructor and compares its lists entry by entry with ValueEquals, so the
 * order of entries matters.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using De.DorraRo;
namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// Describes the template-settings including default for new jobTemplates for a connection.
  /// </summary>
  [DataContract]
  public class LantavoClientTemplateSetting : System.ComponentModel.INotifyPropertyChanged
  {
    private LantavoTemplateType _newJobTemplateType;
    private Guid _newJobTemplateId;
    #region Properties

    /// <summary>
    /// These strings must match the property names, since bindings find the changed property by the
    /// name passed to OnPropertyChanged.
    /// </summary>
    public const string NewJobTemplateTypePropertyName = "NewJobTemplateType";
    public const string NewJobTemplateIdPropertyName = "NewJobTemplateId";

    [DataMember]
    public LantavoTemplateType NewJobTemplateType
    {
      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding in Settingspage.")]
      get { return _newJobTemplateType; }
      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding.")]
      set
      {
        // Skipping equal values avoids redundant change events, so assigning the same type again
        // during UpdateFrom notifies no listener.
        if (_newJobTemplateType != value)
        {
          _newJobTemplateType = value;
          OnPropertyChanged(NewJobTemplateTypePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets the  type of jobtemplate-types this should be a default for.
    /// </summary>
    [DataMember]
    public LantavoJobTypes JobTypes { get; private set; }

    /// <summary>
    /// Like NewJobTemplateType, this is part of the serialized data contract and is compared by
    /// ValueEquals.
    /// </summary>
    [DataMember]
    public Guid NewJobTemplateId
    {
      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding in Settingspage.")]
      get { return _newJobTemplateId; }
      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding.")]
      set
      {
        if (_newJobTemplateId != value)
        {
          _newJobTemplateId = value;
          OnPropertyChanged(NewJobTemplateIdPropertyName);
        }
      }
    }

    #endregion

    #region Constructor(s)

    public LantavoClientTemplateSetting(LantavoJobTypes jobTypes, LantavoTemplateType templateType)
    {
      NewJobTemplateType = templateType;
      JobTypes = jobTypes;
    }

    /// <summary>
    /// Initializes a new empty instance of the <see cref="LantavoClientTemplateSetting"/> class.
    /// </summary>
    public LantavoClientTemplateSetting(LantavoClientTemplateSetting other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }
      // Used by LantavoClientConnectionSetting to copy each entry, so the two instances share no
      // template setting.
      NewJobTemplateType = other.NewJobTemplateType;
      NewJobTemplateId = other.NewJobTemplateId;
      JobTypes = other.JobTypes;
    }

    #endregion


    /// <summary>
    /// Throws on null instead of returning false, so a list compared entry by entry must hold no
    /// null entries; all three values must match for true.
    /// </summary>
    public bool ValueEquals(LantavoClientTemplateSetting other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      return NewJobTemplateType == other.NewJobTemplateType && NewJobTemplateId == other.NewJobTemplateId && JobTypes == other.JobTypes;
    }

    /// <summary>
    /// JobTypes is assigned without a change event, unlike the two editable properties, whose
    /// setters notify only on a real change.
    /// </summary>
    public void UpdateFrom(LantavoClientTemplateSetting other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }
      NewJobTemplateType = other.NewJobTemplateType;
      NewJobTemplateId = other.NewJobTemplateId;
      JobTypes = other.JobTypes;
    }
    #region Events

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Protected, so a derived class can raise events for its own properties through the same path.
    /// </summary>
    protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      PropertyChanged.Raise(this, e);
    }

    protected void OnPropertyChanged(string propertyName)
    {
      OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    #endregion

  }
}
