using De.DorraRo.Model;
using Infragistics.Windows.DataPresenter;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// The sort key of job files that a column of a job list stands for.
    /// </summary>
    public static class LantavoSortJobFiles
    {
        /// <summary>
        /// Gets the sort key of the column's job file property (None when the column is no file column).
        /// </summary>
        public static LantavoSortFilesBy GetSortBy(Field field)
        {
            switch (field?.Name)
            {
                case nameof(LantavoJobFile.DisplayName):
                case nameof(LantavoJobFile.OriginalFileName):
                    return LantavoSortFilesBy.Name;
                case nameof(LantavoFileDetail.FileSizeInBytes):
                    return LantavoSortFilesBy.Size;
                case nameof(LantavoFileDetail.FilePoolFileLastModified):
                    return LantavoSortFilesBy.Date;
                default:
                    return LantavoSortFilesBy.None;
            }
        }
    }
}
