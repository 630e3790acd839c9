using De.DorraRo.Model;
using Infragistics.Windows.DataPresenter;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// The sort key of job pages that a column of a job list stands for.
    /// </summary>
    public static class LantavoSortJobPages
    {
        /// <summary>
        /// Gets the sort key of the column's job page property (None when the column is no page column).
        /// </summary>
        public static LantavoSortPagesBy GetSortBy(Field field)
        {
            switch (field?.Name)
            {
                case nameof(LantavoJobPage.DisplayName):
                    return LantavoSortPagesBy.Name;
                case nameof(LantavoJobPage.SizeInfo):
                    return LantavoSortPagesBy.Size;
                case nameof(LantavoJobPage.PageIndex):
                case nameof(LantavoJobPage.OrderIndex):
                    return LantavoSortPagesBy.Index;
                default:
                    return LantavoSortPagesBy.None;
            }
        }
    }
}
